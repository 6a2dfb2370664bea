using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.TxLineGeometry;
using LANNENIA.Rendering.PlanView.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;
using System.Collections.Generic;
using System.Windows.Media;

namespace LANNENIA.Rendering.Builders.PlanView;

/// <summary>
/// Builds IPlanViewShape list for TxLine conductor lines projected at a cut elevation.
/// </summary>
public class TxLinePlanBuilder
{
    private readonly MemberProjector _projector;

    public TxLinePlanBuilder(UnitSystem units)
    {
        _projector = new MemberProjector(units);
    }

    /// <summary>
    /// Build TxLine plan view at a specific elevation.
    /// Projects each line member at the top or bottom of the tower section.
    /// </summary>
    public List<IPlanViewShape> Build(TxLine txLine,
        TxLineMeshData meshData, double elevation, bool isTopElevation, Color txLineColor)
    {
        var shapes = new List<IPlanViewShape>();

        // With no mesh, no shapes come back; the elevation argument does not affect which members
        // are projected.
        if (meshData == null)
            return shapes;

        foreach (var member in meshData.Lines)
        {
            // The projector decides the cut from isTopElevation, and a member it cannot project
            // comes back null and is skipped.
            var shape = _projector.ProjectMemberAtElevation(member,
                isTopElevation, txLine, Colors.Navy,
                isVertical: true);
            if (shape != null)
                shapes.Add(shape);
        }

        return shapes;
    }
}
