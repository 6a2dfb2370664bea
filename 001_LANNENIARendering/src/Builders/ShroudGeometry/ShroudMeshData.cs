using System.Windows.Media.Media3D;


namespace LANNENIA.Rendering.Builders.ShroudGeometry;
/// <summary>
    /// Mesh data for a single shroud annulus.
    /// Wraps the geometric mesh with the source Shroud model for reference and metadata.
    /// </summary>
    public class ShroudMeshData
    {
        /// <summary>
        /// Reference to source shroud model (for geometry, thickness, elevation, etc.)
        /// </summary>
        public Core.Models.Shroud Shroud { get; set; }

        /// <summary>
        /// Compiled 3D mesh (outer surface + inner surface + top/bottom annuli)
        /// </summary>
        public MeshGeometry3D Mesh { get; set; }
    }
