using LANNENIA.Core.Enums;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace LANNENIA.Rendering.Builders
{
    /// <summary>
    ///     Reference used when measuring a tower face width
    /// </summary>
    public enum FaceWidthReference
    {
        CenterToCenter,
        TipToTip
    }

    /// <summary>
    ///     Represents the type of structural member
    /// </summary>
    public enum MemberType
    {
        Leg,
        Horizontal,
        Diagonal,
        SubHorizontal,
        SubDiagonal,
        InternalBracing,
        Gusset,
        Ladder,
        LadderRail,
        LadderRung,
        LadderSafetyRail,
        DiscreteApp,
        Antenna,
        Mount,
        MicrowaveAntenna,
        TransmissionLine,
        GuyCable
    }
}
