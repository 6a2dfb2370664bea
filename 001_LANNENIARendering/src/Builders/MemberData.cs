using System.Linq;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.Builders;

/// <summary>
/// Represents a single structural member (leg, diagonal, horizontal, etc.)
/// Contains enough information to generate 3D geometry with extrusion.
/// </summary>
public class MemberData
{
    /// <summary>
    /// Number of legs of the tower at this member; left at zero unless the builder that creates the
    /// member sets it.
    /// </summary>
    public int NumberOfLegs { get; set; }
    
    /// <summary>
    /// Member classification (Leg, Diagonal, Horizontal, etc.)
    /// </summary>
    public MemberType MemberType { get; set; }
    
    /// <summary>
    /// Start point of the centerline
    /// </summary>
    public Point3D StartPoint { get; set; }
    
    /// <summary>
    /// End point of the centerline
    /// </summary>
    public Point3D EndPoint { get; set; }

    /// <summary>
    /// Material used for this member
    /// </summary>
    public Core.Models.Material Material { get; set; }

    /// <summary>
    /// Panel face index (0, 1, 2, ...)
    /// </summary>
    public int FaceIndex { get; set; }

    /// <summary>
    /// Leg index within face (0, 1, 2, 3 for quad legs, can be higher for triangular legs)
    /// </summary>
    public int LegIndex { get; set; }
    
    /// <summary>
    /// Stored as given; none of the builders shown here read it.
    /// </summary>
    public double FacingAzimuth { get; set; }
    
    /// <summary>
    /// Transmission line builders copy the line's orientation in degrees here, except for circular
    /// clusters, which leave it at zero.
    /// </summary>
    public double Rotation {  get; set; }

    /// <summary>
    /// Defaults to zero, so members that are never assigned a group all share group 0.
    /// </summary>
    public int GroupID { get; set; } = 0;
    
    /// <summary>
    /// Length of the member
    /// </summary>
    public double Length => (EndPoint - StartPoint).Length;
    
    /// <summary>
    /// Direction vector from start to end
    /// </summary>
    public Vector3D Direction => EndPoint - StartPoint;
    
    /// <summary>
    /// Reference to the actual manifest item (Leg, Diagonal, Horizontal, etc.)
    /// </summary>
    public object? SourceObject { get; set; }
    
    /// <summary>
    /// Reference to the actual manifest sub-item (if nested)
    /// </summary>
    public object? SourceSubObject { get; set; }
}
