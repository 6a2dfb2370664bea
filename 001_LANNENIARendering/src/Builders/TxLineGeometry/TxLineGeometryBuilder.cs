/*
 * Builds centerline MemberData for transmission lines on a tower from a TxLine record, a material
 * catalog and optional clusters. BuildTxLine dispatches on the Type string: "#C" plus a number
 * selects a cluster, which is built either as a ring or as a grid; any other Type builds a
 * side-by-side group. Materials come from the catalog by ID for "#" plus a number, or from the
 * metric or imperial database chosen by Units. Every layout converts bottom and top polar
 * placements to plan coordinates. When DistanceBottom is negative and DistanceTop is zero, it
 * derives the top distance from the tower callbacks. Units and the callbacks are properties set
 * after construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using LANNENIA.Common.Helpers.TxLineDB;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Common;

namespace LANNENIA.Rendering.Builders.TxLineGeometry;

public class TxLineGeometryBuilder
{
    /// <summary>
    /// Type databases: GetCurrentDatabase returns the second collection when Units is Metric, and
    /// the first for any other unit system.
    /// </summary>
    private ObservableCollection<TxLineDBModel> _txLinesDBI;
    private ObservableCollection<TxLineDBModel> _txLinesDBM;

    public UnitSystem Units { get; set; }

    public Func<double, double> GetTowerRadiusAtElevation { get; set; }

    /// <summary>
    /// These callbacks take an elevation. When they are unset, the taper branches fall back to a
    /// face width of 0 and a leg count of 0 through their ?? operators.
    /// </summary>
    public Func<double, double> GetTowerFaceWidth { get; set; }

    public Func<double, int> GetTowerNumberOfLegs { get; set; }

    public TxLineGeometryBuilder(
        ObservableCollection<TxLineDBModel> txLinesDBI,
        ObservableCollection<TxLineDBModel> txLinesDBM)
    {
        // Null arguments are replaced with empty collections, so a lookup then finds nothing
        // instead of reading a null collection.
        _txLinesDBI = txLinesDBI ?? new ObservableCollection<TxLineDBModel>();
        _txLinesDBM = txLinesDBM ?? new ObservableCollection<TxLineDBModel>();
    }
    private IEnumerable<TxLineDBModel> GetCurrentDatabase()
    {
        return Units == UnitSystem.Metric ? _txLinesDBM : _txLinesDBI;
    }

    public TxLineMeshData BuildTxLine(Core.Models.TxLine txLine,
        List<Core.Models.Material> materials, List<Core.Models.TxLineCluster> clusters = null)
    {
        // The result always carries the TxLine. Its Lines list stays empty when the material, type
        // or cluster cannot be resolved.
        var result = new TxLineMeshData { TxLine = txLine };

        // Handle cluster reference (Type = "#C1", "#C2", etc.)
        if (txLine.Type?.StartsWith("#C") == true && int.TryParse(txLine.Type.Substring(2), out int clusterId))
        {
            // Render cluster instead of simple group
            if (clusters != null)
            {
                var cluster = clusters.FirstOrDefault(c => c.Id == clusterId);
                if (cluster != null)
                {
                    // For example, Type "#C2" gives Substring(2) = "2", so clusterId is 2. A "#C"
                    // type whose suffix does not parse falls through to BuildTxLineGroup instead.
                    BuildCluster(txLine, cluster, result, materials);
                }
            }
            // A cluster reference returns here even when no cluster matches, so it never falls
            // back to the simple group layout.
            return result;
        }

        // Handle simple tx line group
        BuildTxLineGroup(txLine, result, materials);

        return result;
    }

    private void BuildTxLineGroup(Core.Models.TxLine txLine, TxLineMeshData result, List<Core.Models.Material> materials)
    {
        // Get material (either from Materials catalog or TxLineDBModel)
        Core.Models.Material? material = null;

        // For "#12", matId is 12 and the material is taken from the catalog. An ID of zero or
        // less, or an ID with no catalog entry, ends the build with no lines. Any other Type is
        // looked up by name in the current database.
        if (txLine.Type?.StartsWith("#") == true && int.TryParse(txLine.Type.Substring(1), out int matId))
        {
            if (matId <= 0) { return; }
            // Use existing material from catalog
            material = materials.FirstOrDefault(m => m.ID == matId);
            if (material == null) { return; }
        }
        else
        {
            // Find TxLineType in database and create material
            var txLineType = FindTxLineType(txLine.Type);
            if (txLineType == null) { return; }
            material = CreateMaterialFromTxLineType(txLineType);
        }

        // A negative DistanceBottom marks a tapered line; its magnitude is still used as the
        // bottom distance.
        bool hasTaper = txLine.DistanceBottom < 0;
        // Calculate positions
        Point3D bottomCenter = GetTxLinePosition(
            txLine.ElevationBottom,
            Math.Abs(txLine.DistanceBottom),
            txLine.AzimuthBottom,
            hasTaper
        );

        double distanceTop = txLine.DistanceTop;
        double azimuthTop = txLine.AzimuthTop;
        // With taper and no top distance, the line keeps its bottom offset from the tower outline.
        // The offset is |DistanceBottom| minus the polygon distance at the bottom face width, and
        // it is added to the polygon distance at the top face width. For example, 1.5 − 1.2 gives
        // 0.3, and a top polygon distance of 0.9 then gives distanceTop = 1.2. The leg count is
        // read at the bottom elevation and used at both ends, and a 45° polygon rotation is passed
        // only for four legs.
        if (distanceTop == 0 && hasTaper)
        {
            // Keep the bottom offset from the tower face at the top
            int panelLegs = GetTowerNumberOfLegs?.Invoke(txLine.ElevationBottom) ?? 0;
            double distanceFromCenterToLegBottom = CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationBottom) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0);
            double diffUVLineBottom = Math.Abs(txLine.DistanceBottom) - distanceFromCenterToLegBottom;
            distanceTop = (CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationTop) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0) + diffUVLineBottom);
            azimuthTop = txLine.AzimuthBottom;
        }

        Point3D topCenter = GetTxLinePosition(
            txLine.ElevationTop,
            distanceTop,
            azimuthTop,
            hasTaper
        );

        // Calculate orientation vector
        double orientationRad = txLine.Orientation * Math.PI / 180.0;
        // Orientation follows the same convention as azimuth, measured clockwise from +Y: 0° gives
        // (0,1) and 90° gives (1,0). The vector is already unit length.
        var orientationVector = new Vector3D(
            Math.Sin(orientationRad),
            Math.Cos(orientationRad),
            0
        );
        orientationVector.Normalize();

        // Create lines based on spacing
        double totalWidth = ToModelUnits(txLine.SpacingCC);
        // Lines are centered on the group position. Count 3 with spacing 0.5 gives offsets −0.5, 0
        // and 0.5, and Count 2 gives −0.25 and 0.25. A Count of zero or less produces no lines.
        int numLines = txLine.Count;

        for (int i = 0; i < numLines; i++)
        {
            // Calculate offset for this line
            double offset = (i - (numLines - 1) / 2.0) * totalWidth;

            // Apply orientation to offset
            var offsetVector = orientationVector * offset;

            // Create actual line positions
            Point3D lineBottom = new Point3D(
                bottomCenter.X + offsetVector.X,
                bottomCenter.Y + offsetVector.Y,
                txLine.ElevationBottom
            );

            // Both ends reuse the same offset vector, so every line in the group runs parallel to
            // the group's centerline.
            Point3D lineTop = new Point3D(
                topCenter.X + offsetVector.X,
                topCenter.Y + offsetVector.Y,
                txLine.ElevationTop
            );

            // Create member data
            var member = new MemberData
            {
                MemberType = MemberType.TransmissionLine,
                StartPoint = lineBottom,
                EndPoint = lineTop,
                Material = material,
                Rotation = txLine.Orientation,
                SourceObject = txLine
            };

            result.Lines.Add(member);
        }
    }

    private void BuildCluster(
       Core.Models.TxLine txLine,
       Core.Models.TxLineCluster cluster,
       TxLineMeshData result,
       List<Core.Models.Material> materials)
    {
        // A cluster with at least one circular line is always built as circular, whatever its type
        // lookup returns.
        bool isCircularOrPolygonal = cluster.CircularNumberOfLines > 0;
        var txLineType = FindTxLineType(cluster.Type);
        if (txLineType == null && !isCircularOrPolygonal)
        {
            // Assume circular
            isCircularOrPolygonal = cluster.CircularNumberOfLines > 0;
        }
        // When the cluster type is not in the database and there are no circular lines, a cluster
        // with zero lines in both rectangular directions is still routed to the circular builder.
        // Otherwise it goes to the rectangular builder.
        if (txLineType == null && !isCircularOrPolygonal)
        {
            // Assume rectangular
            isCircularOrPolygonal = cluster.RectNormNumberOfLines == 0 && cluster.RectTangentialNumberOfLines == 0;
        }

        if (isCircularOrPolygonal)
        {
            BuildCircularCluster(txLine, cluster, result, materials);
        }
        else
        {
            BuildRectangularCluster(txLine, cluster, result, materials);
        }
    }

    private void BuildCircularCluster(
        Core.Models.TxLine txLine,
        Core.Models.TxLineCluster cluster,
        TxLineMeshData result,
        List<Core.Models.Material> materials)
    {
        // Get material
        Core.Models.Material? material = null;

        // For a cluster reference such as "#C1", Type starts with "#" but "C1" does not parse as
        // an integer. The material therefore comes from the database through cluster.Type.
        if (txLine.Type?.StartsWith("#") == true && int.TryParse(txLine.Type.Substring(1), out int matId))
        {
            if (matId <= 0) { return; }
            material = materials.FirstOrDefault(m => m.ID == matId);
            if (material == null) { return; }
        }
        else
        {
            var txLineType = FindTxLineType(cluster.Type);
            if (txLineType == null) { return; }
            material = CreateMaterialFromTxLineType(txLineType);
        }

        // Calculate positions
        bool hasTaper = txLine.DistanceBottom < 0;
        // The circular radius is converted with ToModelUnits, but the elevations and distances are
        // used as given.
        double circularRadius = ToModelUnits(cluster.CircularRadius);
        int numLines = cluster.CircularNumberOfLines;


        Point3D bottomCenter = GetTxLinePosition(
            txLine.ElevationBottom,
            Math.Abs(txLine.DistanceBottom),
            txLine.AzimuthBottom,
            hasTaper
        );

        double distanceTop = txLine.DistanceTop;
        double azimuthTop = txLine.AzimuthTop;
        if (distanceTop == 0 && hasTaper)
        {
            // Keep the bottom offset from the tower face at the top
            int panelLegs = GetTowerNumberOfLegs?.Invoke(txLine.ElevationBottom) ?? 0;
            double distanceFromCenterToLegBottom = CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationBottom) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0);
            double diffUVLineBottom = Math.Abs(txLine.DistanceBottom) - distanceFromCenterToLegBottom;
            distanceTop = (CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationTop) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0) + diffUVLineBottom);
            azimuthTop = txLine.AzimuthBottom;
        }

        Point3D topCenter = GetTxLinePosition(
            txLine.ElevationTop,
            distanceTop,
            azimuthTop,
            hasTaper
        );

        // Create individual lines in circular pattern
        for (int i = 0; i < numLines; i++)
        {
            // Angle for this line
            double angle = 2 * Math.PI * i / numLines;

            // Position on circle
            double offsetX = circularRadius * Math.Cos(angle);
            // The ring starts on +X and runs counterclockwise (cos on X), unlike azimuth
            // placement, and txLine.Orientation is not applied. For example, four lines at radius
            // r sit at (r,0), (0,r), (−r,0) and (0,−r). These members leave Rotation at its
            // default.
            double offsetY = circularRadius * Math.Sin(angle);

            Point3D lineBottom = new Point3D(
                bottomCenter.X + offsetX,
                bottomCenter.Y + offsetY,
                txLine.ElevationBottom
            );

            Point3D lineTop = new Point3D(
                topCenter.X + offsetX,
                topCenter.Y + offsetY,
                txLine.ElevationTop
            );

            var member = new MemberData
            {
                MemberType = MemberType.TransmissionLine,
                StartPoint = lineBottom,
                EndPoint = lineTop,
                Material = material,
                SourceObject = txLine
            };

            result.Lines.Add(member);
        }
    }

    private void BuildRectangularCluster(
        Core.Models.TxLine txLine,
        Core.Models.TxLineCluster cluster,
        TxLineMeshData result,
        List<Core.Models.Material> materials)
    {
        // Get material
        Core.Models.Material? material = null;

        if (txLine.Type?.StartsWith("#") == true && int.TryParse(txLine.Type.Substring(1), out int matId))
        {
            if (matId <= 0) { return; }
            material = materials.FirstOrDefault(m => m.ID == matId);
            if (material == null) { return; }
        }
        else
        {
            var txLineType = FindTxLineType(cluster.Type);
            if (txLineType == null) { return; }
            material = CreateMaterialFromTxLineType(txLineType);
        }

        // Calculate positions
        bool hasTaper = txLine.DistanceBottom < 0;
        // The RectNorm count and spacing step along orientationVector, and the RectTangential
        // count and spacing step along perpVector.
        int numLinesX = cluster.RectNormNumberOfLines;
        int numLinesY = cluster.RectTangentialNumberOfLines;
        double spacingX = ToModelUnits(cluster.RectNormSpacing);
        double spacingY = ToModelUnits(cluster.RectTangentialSpacing);

        Point3D bottomCenter = GetTxLinePosition(
            txLine.ElevationBottom,
            Math.Abs(txLine.DistanceBottom),
            txLine.AzimuthBottom,
            hasTaper
        );

        double distanceTop = txLine.DistanceTop;
        double azimuthTop = txLine.AzimuthTop;
        if (distanceTop == 0 && hasTaper)
        {
            // Keep the bottom offset from the tower face at the top
            int panelLegs = GetTowerNumberOfLegs?.Invoke(txLine.ElevationBottom) ?? 0;
            double distanceFromCenterToLegBottom = CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationBottom) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0);
            double diffUVLineBottom = Math.Abs(txLine.DistanceBottom) - distanceFromCenterToLegBottom;
            distanceTop = (CrossSectionCalcs.DistanceToRegularPolygon(GetTowerFaceWidth?.Invoke(txLine.ElevationTop) ?? 0, panelLegs, txLine.AzimuthBottom, panelLegs == 4 ? 45 : 0) + diffUVLineBottom);
            azimuthTop = txLine.AzimuthBottom;
        }

        Point3D topCenter = GetTxLinePosition(
            txLine.ElevationTop,
            distanceTop,
            azimuthTop,
            hasTaper
        );

        // Rotation for orientation
        double orientationRad = txLine.Orientation * Math.PI / 180.0;
        var orientationVector = new Vector3D(
            Math.Sin(orientationRad),
            Math.Cos(orientationRad),
            0
        );
        // The perpendicular is orientationVector turned 90° counterclockwise. For example,
        // orientation 0° gives (0,1), so perpVector is (−1,0).
        orientationVector.Normalize();

        // Perpendicular direction for Y spacing
        var perpVector = new Vector3D(-orientationVector.Y, orientationVector.X, 0);

        // Create grid of lines
        for (int iy = 0; iy < numLinesX; iy++)
        {
            // The grid starts at the cluster position and grows only in positive steps, so it is
            // not centered. For example, a 2 × 3 grid with spacings 0.4 and 0.3 gives offsets of 0
            // and 0.4 along the orientation and 0, 0.3 and 0.6 across it. A zero count in either
            // direction produces no lines.
            for (int ix = 0; ix < numLinesY; ix++)
            {
                // Calculate offset in grid
                var offsetVector = (orientationVector * (iy * spacingX)) + (perpVector * (ix * spacingY));

                Point3D lineBottom = new Point3D(
                    bottomCenter.X + offsetVector.X,
                    bottomCenter.Y + offsetVector.Y,
                    txLine.ElevationBottom
                );

                Point3D lineTop = new Point3D(
                    topCenter.X + offsetVector.X,
                    topCenter.Y + offsetVector.Y,
                    txLine.ElevationTop
                );

                var member = new MemberData
                {
                    MemberType = MemberType.TransmissionLine,
                    StartPoint = lineBottom,
                    EndPoint = lineTop,
                    Material = material,
                    Rotation = txLine.Orientation,
                    SourceObject = txLine
                };

                result.Lines.Add(member);
            }
        }
    }

    /// <summary>
    /// Converts an azimuth in degrees, measured clockwise from +Y, and a distance into plan X/Y.
    /// For example, 0° gives (0,d) and 90° gives (d,0). The elevation becomes Z unchanged.
    /// </summary>
    private Point3D GetTxLinePosition(double elevation, double distance, double azimuth, bool followTaper)
    {
        // Convert polar to cartesian
        double azimuthRad = azimuth * Math.PI / 180.0;
        double xOffset = distance * Math.Sin(azimuthRad);
        double yOffset = distance * Math.Cos(azimuthRad);

        return new Point3D(
            xOffset,
            yOffset,
            elevation
        );
    }

    private double ToModelUnits(double value)
    {
        return UnitConverter.ToModelUnits(value, Units);
    }

    private Core.Models.Material CreateMaterialFromTxLineType(TxLineDBModel txLineType)
    {
        // Shape 0 maps to SolidRound with code "SR", and any other shape maps to Angle with code
        // "PL". If one of DH or DV is zero, the other value fills both Width and Height.
        return new Core.Models.Material
        {
            MaterialType = txLineType.Shape == 0 ? MaterialType.SolidRound : MaterialType.Angle,
            MaterialTypeCode = txLineType.Shape == 0 ? "SR" : "PL",
            Width = txLineType.DH == 0 ? txLineType.DV : txLineType.DH,
            Height = txLineType.DV == 0 ? txLineType.DH : txLineType.DV
        };
    }

    /// <summary>
    /// Each call copies the unit-appropriate database to a list and leaves the matching to
    /// TxLineValidation. Callers treat a null result as an unknown type.
    /// </summary>
    private TxLineDBModel FindTxLineType(string? typeName)
    {
        // Get matching database
        var txLineDB = GetCurrentDatabase().ToList();
        // Use existing validation helper
        return TxLineValidation.FindTxLineType(typeName, txLineDB);
    }
}

/// <summary>
/// AllMembers returns the Lines list itself, so both properties expose the same members.
/// </summary>
public class TxLineMeshData
{
    public LANNENIA.Core.Models.TxLine TxLine { get; set; }

    public IEnumerable<MemberData> AllMembers => this.Lines;

    public List<MemberData> Lines { get; } = new List<MemberData>();
}
