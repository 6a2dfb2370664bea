using System.Collections.Generic;
using System.Linq;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.Builders;

/// <summary>
/// Stores geometric data for a bracing element
/// </summary>
public class BracingData
{
    /// <summary>
    /// Bracing members grouped by role, so a bracing element keeps its diagonals apart from its
    /// secondary members.
    /// </summary>
    public List<MemberData> Diagonals { get; } = new List<MemberData>();
    public List<MemberData> SubDiagonals { get; } = new List<MemberData>();
    public List<MemberData> SubHorizontals { get; } = new List<MemberData>();
}

/// <summary>
/// Stores all projected mesh data for rendering a single tower panel
/// Contains both wireframe lines and extruded solid members
/// </summary>
public class PanelMeshData
{
    /// <summary>
    /// Panel geometric information
    /// </summary>
    public PanelGeometry PanelGeometry { get; set; }
    
    /// <summary>
    /// Section index (which logical section this panel belongs to)
    /// </summary>
    public int SectionIndex { get; set; }
    
    // ========================================================================
    // 3D MEMBER DATA (for PolyLine3D rendering with extrusion)
    // ========================================================================
    
    /// <summary>
    /// Leg members (main vertical/taper members)
    /// </summary>
    public List<MemberData> Legs { get; } = new List<MemberData>();
    
    /// <summary>
    /// Horizontal members
    /// </summary>
    public List<MemberData> Horizontals { get; } = new List<MemberData>();
    
    /// <summary>
    /// Diagonal braces
    /// </summary>
    public List<MemberData> Diagonals { get; } = new List<MemberData>();
    
    /// <summary>
    /// Sub-horizontal members (secondary structure)
    /// </summary>
    public List<MemberData> SubHorizontals { get; } = new List<MemberData>();
    
    /// <summary>
    /// Sub-diagonal members (secondary structure)
    /// </summary>
    public List<MemberData> SubDiagonals { get; } = new List<MemberData>();
    
    /// <summary>
    /// Internal Bracing
    /// </summary>
    public List<MemberData> InternalBracing { get; } = new List<MemberData>();
    
    /// <summary>
    /// Get all member data (legs + horizontals + diagonals + sub members)
    /// </summary>
    public IEnumerable<MemberData> AllMembers =>
        Legs.Concat(Horizontals)
            .Concat(Diagonals)
            .Concat(SubHorizontals)
            .Concat(SubDiagonals)
            .Concat(InternalBracing);
};

/// <summary>
/// Contains mesh data for an entire tower with all panels
/// </summary>
public class TowerMeshData
{
    /// <summary>
    /// All panel MeshData in the structure
    /// </summary>
    public List<PanelMeshData> Panels { get; } = new List<PanelMeshData>();
    
    /// <summary>
    /// Get all members of a specific type across all panels
    /// </summary>
    public IEnumerable<MemberData> GetMembersByType(MemberType type)
    {
        // Filters lazily over AllMembers, so each enumeration walks every panel again.
        return AllMembers.Where(m => m.MemberType == type);
    }

    /// <summary>
    /// All members flattened
    /// </summary>
    public IEnumerable<MemberData> AllMembers 
    { 
        // Recomputed on every access; panels added later are included, and nothing is cached.
        get
        {
            // Order is panel order, then within a panel legs, horizontals, diagonals,
            // sub-horizontals, sub-diagonals and internal bracing.
            return Panels.SelectMany(p => p.AllMembers);
        }
    }
}
