using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.Builders.GuyCableGeometry;
using LANNENIA.Rendering.Builders.LadderGeometry;
using LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder;
using LANNENIA.Rendering.Builders.Monopole;
using LANNENIA.Rendering.Builders.ShroudGeometry;
using LANNENIA.Rendering.Builders.TxLineGeometry;
using LANNENIA.Rendering.ViewModels;

namespace LANNENIA.Rendering.Export
{
    /// <summary>
    /// Options for the DXF export.
    /// </summary>
    public class DxfExportOptions
    {
        /// <summary>
        /// Units the model coordinates are in. Coordinates are written unscaled; the value only
        /// sets $INSUNITS and the unit system the member cross-sections are built in.
        /// </summary>
        public DxfUnits Units { get; set; } = DxfUnits.Feet;
    }

    /// <summary>
    /// Writes the 3D view's meshes to an ASCII DXF file: one layer per kind of component, every
    /// triangle as a 3DFACE (fourth corner repeats the third). Members are extruded through the
    /// same CrossSectionFactory path the 3D view uses, so the file matches what is drawn; a member
    /// that has no material or whose profile cannot be built is written as its centre LINE.
    /// </summary>
    public class DxfExportService
    {
        /// <summary>
        /// Exports all mesh data that is not null. Coordinates are X east, Y north, Z up, as in the
        /// model.
        /// </summary>
        public void Export3DMeshes(
            TowerMeshData? towerMeshData,
            List<LadderMeshData>? ladderMeshData,
            List<DiscreteAppMeshData>? discreteAppMeshData,
            List<ParabolicMeshData>? microwaveAntennaMeshData,
            List<TxLineMeshData>? txLineMeshData,
            List<DiscreteAppMeshData>? antennaMeshData,
            List<DiscreteAppMeshData>? antennaMountMeshData,
            List<GuyCableMeshData>? guyCableMeshData,
            List<DiscreteAppMeshData>? outriggerMeshData,
            List<ShroudMeshData>? shroudMeshData,
            MonopoleMeshData? monopoleMeshData,
            string filePath,
            DxfExportOptions options)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("A file path is required.", nameof(filePath));

            options ??= new DxfExportOptions();
            // Feet and inches mean an imperial model, so profiles are built in imperial units.
            var units = options.Units is DxfUnits.Meters or DxfUnits.Millimeters
                ? UnitSystem.Metric
                : UnitSystem.Imperial;

            var sections = monopoleMeshData?.Sections.Where(s => s != null).ToList();
            var flanges = sections?.SelectMany(s => new[] { s.BottomFlange, s.TopFlange }).Where(f => f != null);

            // Colours are AutoCAD colour indices.
            var layers = new List<DxfLayer>
            {
                DxfLayer.FromMembers("TOWER", 7, towerMeshData?.AllMembers, units),
                DxfLayer.FromMeshes("MONOPOLE", 8, sections?.SelectMany(s => (s.HoleInShellMeshes ?? new List<MeshGeometry3D>()).Prepend(s.ShellMesh))),
                DxfLayer.FromMeshes("MONOPOLE_FLANGE", 9,
                    flanges?.SelectMany(f => f.BoltHoleMeshes.Concat(f.GussetMeshes).Prepend(f.FlangeMesh))),
                DxfLayer.FromMembers("LADDER", 2, ladderMeshData?.Where(m => m != null).SelectMany(m => m.AllMembers), units),
                DxfLayer.FromMembers("TXLINE", 4, txLineMeshData?.Where(m => m != null).SelectMany(m => m.Lines), units),
                DxfLayer.FromMembers("DISCRETE_APP", 3, discreteAppMeshData?.Where(m => m != null).SelectMany(m => m.Members), units),
                // The microwave link member only serves hit testing and is not drawn in 3D either.
                DxfLayer.FromMeshes("MICROWAVE_ANTENNA", 1, microwaveAntennaMeshData?.Where(m => m != null).Select(m => m.Mesh)),
                DxfLayer.FromMembers("ANTENNA", 6, antennaMeshData?.Where(m => m != null).SelectMany(m => m.Members), units),
                DxfLayer.FromMembers("ANTENNA_MOUNT", 30, antennaMountMeshData?.Where(m => m != null).SelectMany(m => m.Members), units),
                DxfLayer.FromMembers("GUY_CABLE", 5, guyCableMeshData?.Where(m => m != null).Select(m => m.CableMember), units),
                DxfLayer.FromMembers("OUTRIGGER", 140, outriggerMeshData?.Where(m => m != null).SelectMany(m => m.Members), units),
                DxfLayer.FromMeshes("SHROUD", 252, shroudMeshData?.Where(m => m != null).Select(m => m.Mesh))
            };
            layers.RemoveAll(l => l.Faces.Count == 0 && l.Lines.Count == 0);

            Write(filePath, options.Units, layers);
        }

        private static void Write(string filePath, DxfUnits units, List<DxfLayer> layers)
        {
            var points = layers.SelectMany(l => l.Faces.SelectMany(f => new[] { f.A, f.B, f.C })
                .Concat(l.Lines.SelectMany(s => new[] { s.Start, s.End }))).ToList();
            var min = points.Count == 0 ? new Point3D() : new Point3D(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z));
            var max = points.Count == 0 ? new Point3D() : new Point3D(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));

            using var writer = new StreamWriter(filePath, false, System.Text.Encoding.ASCII);
            void Pair(int code, object value) =>
                writer.Write($"{code,3}\r\n{Convert.ToString(value, CultureInfo.InvariantCulture)}\r\n");
            void PairPoint(int code, Point3D p)
            {
                Pair(code, Number(p.X));
                Pair(code + 10, Number(p.Y));
                Pair(code + 20, Number(p.Z));
            }

            Pair(0, "SECTION"); Pair(2, "HEADER");
            Pair(9, "$ACADVER"); Pair(1, "AC1009");
            Pair(9, "$INSUNITS"); Pair(70, InsUnits(units));
            Pair(9, "$EXTMIN"); PairPoint(10, min);
            Pair(9, "$EXTMAX"); PairPoint(10, max);
            Pair(0, "ENDSEC");

            Pair(0, "SECTION"); Pair(2, "TABLES");
            Pair(0, "TABLE"); Pair(2, "LTYPE"); Pair(70, 1);
            Pair(0, "LTYPE"); Pair(2, "CONTINUOUS"); Pair(70, 0); Pair(3, "Solid line");
            Pair(72, 65); Pair(73, 0); Pair(40, "0.0");
            Pair(0, "ENDTAB");
            Pair(0, "TABLE"); Pair(2, "LAYER"); Pair(70, layers.Count + 1);
            foreach (var (name, color) in layers.Select(l => (l.Name, l.Color)).Prepend(("0", (short)7)))
            {
                Pair(0, "LAYER"); Pair(2, name); Pair(70, 0); Pair(62, color); Pair(6, "CONTINUOUS");
            }
            Pair(0, "ENDTAB");
            Pair(0, "ENDSEC");

            Pair(0, "SECTION"); Pair(2, "ENTITIES");
            foreach (var layer in layers)
            {
                foreach (var (a, b, c) in layer.Faces)
                {
                    Pair(0, "3DFACE"); Pair(8, layer.Name);
                    PairPoint(10, a); PairPoint(11, b); PairPoint(12, c); PairPoint(13, c);
                }
                foreach (var (start, end) in layer.Lines)
                {
                    Pair(0, "LINE"); Pair(8, layer.Name);
                    PairPoint(10, start); PairPoint(11, end);
                }
            }
            Pair(0, "ENDSEC");
            Pair(0, "EOF");
        }

        private static string Number(double value) => value.ToString("0.0#######", CultureInfo.InvariantCulture);

        /// <summary>
        /// $INSUNITS codes: 1 inches, 2 feet, 4 millimetres, 6 metres.
        /// </summary>
        private static int InsUnits(DxfUnits units) => units switch
        {
            DxfUnits.Inches => 1,
            DxfUnits.Feet => 2,
            DxfUnits.Millimeters => 4,
            DxfUnits.Meters => 6,
            _ => 0
        };

        /// <summary>
        /// Triangles and centre lines collected for one layer.
        /// </summary>
        private sealed class DxfLayer
        {
            public string Name { get; }
            public short Color { get; }
            public List<(Point3D A, Point3D B, Point3D C)> Faces { get; } = new();
            public List<(Point3D Start, Point3D End)> Lines { get; } = new();

            private DxfLayer(string name, short color)
            {
                Name = name;
                Color = color;
            }

            public static DxfLayer FromMeshes(string name, short color, IEnumerable<MeshGeometry3D>? meshes)
            {
                var layer = new DxfLayer(name, color);
                foreach (var mesh in meshes ?? Enumerable.Empty<MeshGeometry3D>())
                    layer.AddMesh(mesh);
                return layer;
            }

            public static DxfLayer FromMembers(string name, short color, IEnumerable<MemberData>? members, UnitSystem units)
            {
                var layer = new DxfLayer(name, color);
                foreach (var member in members ?? Enumerable.Empty<MemberData>())
                {
                    if (member == null) continue;
                    var mesh = CreateMemberMesh(member, units);
                    if (mesh != null && mesh.Positions.Count > 0)
                        layer.AddMesh(mesh);
                    else
                        layer.Lines.Add((member.StartPoint, member.EndPoint));
                }
                return layer;
            }

            /// <summary>
            /// The 3D view's extrusion in solid mode; null where the view falls back to a default
            /// tube.
            /// </summary>
            private static MeshGeometry3D? CreateMemberMesh(MemberData member, UnitSystem units)
            {
                if (member.Material == null) return null;
                try
                {
                    return Tower3DViewModel.CreateProfileMesh(member, units);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Indexed meshes use TriangleIndices; a mesh without indices takes its positions in
            /// threes, as WPF does.
            /// </summary>
            private void AddMesh(MeshGeometry3D? mesh)
            {
                var positions = mesh?.Positions;
                if (positions == null || positions.Count < 3) return;
                var indices = mesh.TriangleIndices;
                bool indexed = indices != null && indices.Count > 0;
                int count = indexed ? indices.Count - indices.Count % 3 : positions.Count - positions.Count % 3;
                for (int i = 0; i < count; i += 3)
                {
                    int a = indexed ? indices[i] : i;
                    int b = indexed ? indices[i + 1] : i + 1;
                    int c = indexed ? indices[i + 2] : i + 2;
                    if (a < positions.Count && b < positions.Count && c < positions.Count)
                        Faces.Add((positions[a], positions[b], positions[c]));
                }
            }
        }
    }
}
