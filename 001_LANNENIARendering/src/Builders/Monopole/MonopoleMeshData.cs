/*
 * Plain data holders for monopole rendering output. A MonopoleMeshData holds a list of pole
 * sections, and each section carries its shell mesh, hole meshes and bottom and top flange data.
 * Each flange in turn carries its own mesh, bolt-hole meshes and gusset meshes.
 */
using LANNENIA.Core.Models;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace LANNENIA.Rendering.Builders.Monopole
{
    public class MonopoleMeshData
    {
        /// <summary>
        /// Get-only list created empty; AllSections returns this same list.
        /// </summary>
        public List<PoleSectionMeshData> Sections { get; } = new List<PoleSectionMeshData>();
        
        public IEnumerable<PoleSectionMeshData> AllSections => Sections;
    }

    public class PoleSectionMeshData
    {
        public PoleSection PoleSection { get; set; }
        public PoleAssembly PoleAssembly { get; set; }
        public double ActualBottomElevation { get; set; }
        public double ActualTopElevation { get; set; }
        public double SlipLength { get; set; }
        public bool IsSlipConnection { get; set; }
        public MeshGeometry3D ShellMesh { get; set; }
        /// <summary>
        /// Hole meshes and their HoleInShell records are two separate settable lists; nothing here
        /// ties their counts or order together.
        /// </summary>
        public List<MeshGeometry3D> HoleInShellMeshes { get; set; } = new List<MeshGeometry3D>();
        public List<HoleInShell> HolesInShell { get; set; } = new List<HoleInShell>();

        public FlangeMeshData BottomFlange { get; set; }
        public FlangeMeshData TopFlange { get; set; }
    }

    public class FlangeMeshData
    {
        public PoleFlange PoleFlange { get; set; }
        public double Elevation { get; set; }
        public MeshGeometry3D FlangeMesh { get; set; }
        public List<MeshGeometry3D> BoltHoleMeshes { get; } = new List<MeshGeometry3D>();
        public List<MeshGeometry3D> GussetMeshes { get; } = new List<MeshGeometry3D>();
        public FlangeGusset GussetData { get; set; }
    }
}
