using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.PlanView.Helpers;
using LANNENIA.Rendering.PlanView.Shapes;

namespace LANNENIA.Rendering.Builders.PlanView;

/// <summary>
/// Builds IPlanViewShape lists for solid projection plan views (DiscreteApps, Antennas, Mounts).
/// Uses TrueProjector to project member outlines.
/// </summary>
public class ProjectionPlanBuilder
{
    private readonly TrueProjector _projector;

    public ProjectionPlanBuilder(UnitSystem units)
    {
        _projector = new TrueProjector(units);
    }

    /// <summary>
    /// Project selected DiscreteApp members with annotations.
    /// </summary>
    public List<IPlanViewShape> BuildDiscrete(DiscreteAppMeshData meshData,
        List<DiscreteApp> selectedApps, Color color)
    {
        // Returns an empty list for null data or an empty selection, rather than projecting every
        // member.
        if (meshData == null || selectedApps == null || selectedApps.Count == 0)
            return new List<IPlanViewShape>();

        // Filter to only members belonging to selected DiscreteApp instances
        var filteredMembers = meshData.Members.Where(m =>
            m.SourceObject is DiscreteApp app && selectedApps.Contains(app));

        // The color passed in is not used; all projections draw in Navy.
        return _projector.ProjectMembers(filteredMembers, Colors.Navy);
    }

    /// <summary>
    /// Project Antenna members with annotations.
    /// </summary>
    public List<IPlanViewShape> BuildAntenna(DiscreteAppMeshData meshData,
        Core.Models.Antenna antenna, Color color)
    {
        if (meshData == null || antenna == null)
            return new List<IPlanViewShape>();

        // Members are matched to the antenna by reference.
        var members = meshData.Members.Where(m => m.SourceObject == antenna);
        return _projector.ProjectMembers(members, Colors.Navy);
    }

    /// <summary>
    /// Project AntennaMount members with annotations.
    /// </summary>
    public List<IPlanViewShape> BuildMount(DiscreteAppMeshData meshData,
        AntennaMount mount, Color color)
    {
        if (meshData == null || mount == null)
            return new List<IPlanViewShape>();

        // Mount members are matched by reference, so a mount equal in value but a different object
        // gets no shapes.
        var members = meshData.Members.Where(m => m.SourceObject == mount);
        return _projector.ProjectMembers(members, Colors.Navy);
    }
}
