/*
 * Turns a ladder's mesh data into plan-view shapes. Each rail, one selected rung and each safety
 * rail are passed to a shared MemberProjector in navy, with rails and safety rails flagged as
 * vertical and the rung as not vertical. Any projection that comes back null is dropped.
 */
using System.Collections.Generic;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders.LadderGeometry;
using LANNENIA.Rendering.PlanView.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;

namespace LANNENIA.Rendering.Builders.PlanView;

public class LadderPlanBuilder
{
    private readonly MemberProjector _projector;

    public LadderPlanBuilder(UnitSystem units)
    {
        _projector = new MemberProjector(units);
    }

    public List<IPlanViewShape> Build(
        Core.Models.Ladder ladder,
        LadderMeshData meshData,
        double elevation,
        bool isTopElevation,
        Color ladderColor)
    {
        var shapes = new List<IPlanViewShape>();
        if (meshData == null) return shapes;

        foreach (var rail in meshData.Rails)
        {
            var shape = _projector.ProjectMemberAtElevation(rail, isTopElevation, ladder, Colors.Navy, isVertical: true);
            if (shape != null) shapes.Add(shape);
        }

        if (meshData.Rungs != null && meshData.Rungs.Count > 0)
        {
            // Only one rung is projected. By default it is the first in the list; when
            // isTopElevation is set it is the last (index ^1). With a single rung both choices
            // give the same member.
            var rungToRender = meshData.Rungs[0];
            if (isTopElevation)
            {
                // Body rung
                rungToRender = meshData.Rungs[^1];
            }
            var shape = _projector.ProjectMemberAtElevation(rungToRender, isTopElevation, ladder, Colors.Navy, isVertical: false);
            if (shape != null) shapes.Add(shape);
        }

        foreach (var rail in meshData.SafetyRails)
        {
            var shape = _projector.ProjectMemberAtElevation(rail, isTopElevation, ladder, Colors.Navy, isVertical: true);
            if (shape != null) shapes.Add(shape);
        }

        return shapes;
    }
}
