/*
 * Converts between the fixed-layout records of the binary data layer and the Core model classes.
 * Each native record has a static ToModel extension, and the record types that are also written
 * back have a matching ToNativeStruct extension. Every method builds its result in a single object
 * initializer and copies fields one by one. The class holds no fields, so calls are independent
 * and may run in any order. When reading, most text fields are trimmed through null-conditional
 * calls, so a null stays null; when writing, null model strings become "" and a null IsCommentLine
 * becomes "N". Panel type text is the one value decoded through a shared helper, ParsePanelType.
 */
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Binary.Native;

namespace LANNENIA.DataAccess.Binary.Mapping;

/// <summary>
/// Extension methods for mapping between Native structs and Core models.
/// </summary>
public static class MappingExtensions
{
    #region Microwave Antenna Mapping

    /// <summary>
    /// Maps NativeMicrowaveAntenna to MicrowaveAntenna model.
    /// </summary>
    public static MicrowaveAntenna ToModel(this NativeMicrowaveAntenna nativeStruct)
    {
        // Numeric fields pass straight across under model names: locdistance and locazimuth become
        // LocationDistance and LocationAzimuth, and shield becomes Shielding. Type and the two
        // comment strings are trimmed, so " ABC " reaches the model as "ABC". The comment fields
        // use ?. so that a null Text or IsCommentLine stays null in the model instead of being
        // trimmed.
        return new MicrowaveAntenna
        {
            Elevation = nativeStruct.elevation,
            Azimuth = nativeStruct.azimuth,
            Size = nativeStruct.size,
            LocationDistance = nativeStruct.locdistance,
            LocationAzimuth = nativeStruct.locazimuth,
            Shielding = nativeStruct.shield,
            Type = nativeStruct.type.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps MicrowaveAntenna model to NativeMicrowaveAntenna struct.
    /// </summary>
    public static NativeMicrowaveAntenna ToNativeStruct(this MicrowaveAntenna antenna)
    {
        // The type text is cut to at most seven characters. Math.Min picks the shorter of 7 and
        // the actual length, so Substring never reads past the end: "ABCDEFGHIJ" is written as
        // "ABCDEFG", and "ABC" keeps all three characters. A model with no comment text writes "",
        // and one with no comment flag writes "N".
        return new NativeMicrowaveAntenna
        {
            elevation = antenna.Elevation,
            azimuth = antenna.Azimuth,
            size = antenna.Size,
            locdistance = antenna.LocationDistance,
            locazimuth = antenna.LocationAzimuth,
            shield = antenna.Shielding,
            type = antenna.Type.ToString().Substring(0, System.Math.Min(7, antenna.Type.ToString().Length)),
            comment = new Comment
            {
                Text = antenna.CommentText ?? "",
                IsCommentLine = antenna.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Ladder Mapping

    /// <summary>
    /// Maps NativeLadderGeometry to Ladder model.
    /// </summary>
    public static Ladder ToModel(this NativeLadderGeometry nativeStruct)
    {
        // Bottom and top placement come from separate native fields. distance and azimuth feed the
        // bottom pair, and disttop and azimtop feed the top pair. The rail, rung and safety_rail
        // values become the three material IDs. Only the comment strings are altered, by trimming;
        // every numeric value is copied unchanged.
        return new Ladder
        {
            ElevationBottom = nativeStruct.botelev,
            ElevationTop = nativeStruct.topelev,
            Width = nativeStruct.width,
            Step = nativeStruct.step,
            DistanceBottom = nativeStruct.distance,
            AzimuthBottom = nativeStruct.azimuth,
            DistanceTop = nativeStruct.disttop,
            AzimuthTop = nativeStruct.azimtop,
            Orientation = nativeStruct.orientation,
            MaterialRailID = nativeStruct.rail,
            MaterialRungID = nativeStruct.rung,
            MaterialSafetyRailID = nativeStruct.safety_rail,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps Ladder model to NativeLadderGeometry struct.
    /// </summary>
    public static NativeLadderGeometry ToNativeStruct(this Ladder ladder)
    {
        // Writes each model field back to the native field that ToModel reads it from, so a read
        // followed by a write keeps every numeric value. Only the comment can differ from the
        // original record: it was trimmed on read, and nulls are replaced here with "" for the
        // text and "N" for the flag.
        return new NativeLadderGeometry
        {
            botelev = ladder.ElevationBottom,
            topelev = ladder.ElevationTop,
            width = ladder.Width,
            step = ladder.Step,
            distance = ladder.DistanceBottom,
            azimuth = ladder.AzimuthBottom,
            disttop = ladder.DistanceTop,
            azimtop = ladder.AzimuthTop,
            orientation = ladder.Orientation,
            rail = ladder.MaterialRailID,
            rung = ladder.MaterialRungID,
            safety_rail = ladder.MaterialSafetyRailID,
            comment = new Comment
            {
                Text = ladder.CommentText ?? "",
                IsCommentLine = ladder.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region PanelGeometry Mapping

    /// <summary>
    /// Maps NativeMastGeometry to PanelGeometry model.
    /// </summary>
    public static PanelGeometry ToModel(this NativeMastGeometry nativeStruct)
    {
        // The panel type prefers the longer pltype text whenever it is non-empty and falls back to
        // the one-letter ptype otherwise. With pltype "XS" and ptype "X" the result is XS. With
        // pltype "" and ptype "V" it is V. When both are null or empty, ParsePanelType receives
        // that value and returns A. fwbot and fwtop become the bottom and top face widths, ph the
        // panel height, nleg the leg count and sub SubDivide.
        return new PanelGeometry
        {
            ElevationBottom = nativeStruct.botelev,
            ElevationTop = nativeStruct.topelev,
            FaceWidthBottom = nativeStruct.fwbot,
            FaceWidthTop = nativeStruct.fwtop,
            PanelHeight = nativeStruct.ph,
            NumberLegs = nativeStruct.nleg,
            SubDivide = nativeStruct.sub,
            Type = ParsePanelType(string.IsNullOrEmpty(nativeStruct.pltype) ? nativeStruct.ptype : nativeStruct.pltype),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps PanelGeometry model to NativeMastGeometry struct.
    /// </summary>
    public static NativeMastGeometry ToNativeStruct(this PanelGeometry panel)
    {
        // ptype holds one character, the first of the enum name, so PanelType.X writes "X"; pltype
        // holds the whole name, so PanelType.XS writes "XS" there and reloads as XS.
        return new NativeMastGeometry
        {
            botelev = panel.ElevationBottom,
            topelev = panel.ElevationTop,
            fwbot = panel.FaceWidthBottom,
            fwtop = panel.FaceWidthTop,
            ph = panel.PanelHeight,
            nleg = panel.NumberLegs,
            sub = panel.SubDivide,
            ptype = panel.Type.ToString().Substring(0, 1),
            pltype = panel.Type.ToString(),
            comment = new Comment
            {
                Text = panel.CommentText ?? "",
                IsCommentLine = panel.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region MastMaterial Mapping

    /// <summary>
    /// Maps NativePanelProperty to MastMaterial model.
    /// </summary>
    public static MastMaterial ToModel(this NativePanelProperty nativeStruct)
    {
        // Each member family has a mat_ material ID and a matching _ref value: legs, diagonals,
        // horizontals, internal bracing, sub-diagonals, sub-horizontals and gussets. Each pair is
        // copied into the model's ID and Ref properties for that family. The native ptype field is
        // not read here, so the model keeps no copy of it.
        return new MastMaterial
        {
            ElevationBottom = nativeStruct.botelev,
            ElevationTop = nativeStruct.topelev,
            MaterialLegsID = nativeStruct.mat_leg,
            MaterialDiagonalID = nativeStruct.mat_diag,
            MaterialHorizontalID = nativeStruct.mat_hor,
            MaterialInternalBracingID = nativeStruct.mat_brace,
            MaterialSubDiagonalID = nativeStruct.mat_sub_diag,
            MaterialSubHorizontalID = nativeStruct.mat_sub_hor,
            MaterialGussetID = nativeStruct.mat_gusset,
            LegsRef = nativeStruct.leg_ref,
            DiagonalRef = nativeStruct.diag_ref,
            HorizontalRef = nativeStruct.hor_ref,
            InternalBracingRef = nativeStruct.brace_ref,
            SubDiagonalRef = nativeStruct.subdiag_ref,
            SubHorizontalRef = nativeStruct.subhor_ref,
            GussetRef = nativeStruct.gusset_ref,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps MastMaterial model to NativePanelProperty struct.
    /// </summary>
    public static NativePanelProperty ToNativeStruct(this MastMaterial mast)
    {
        // ptype is set explicitly to "" because the model has no property that could supply it.
        // Left out of the initializer, a string field of a struct would keep its default of null
        // instead. All other fields are written back to the same native names that ToModel reads,
        // so the material IDs and Ref values survive a round trip unchanged.
        return new NativePanelProperty
        {
            botelev = mast.ElevationBottom,
            topelev = mast.ElevationTop,
            mat_leg = mast.MaterialLegsID,
            mat_diag = mast.MaterialDiagonalID,
            mat_hor = mast.MaterialHorizontalID,
            mat_brace = mast.MaterialInternalBracingID,
            mat_sub_diag = mast.MaterialSubDiagonalID,
            mat_sub_hor = mast.MaterialSubHorizontalID,
            mat_gusset = mast.MaterialGussetID,
            leg_ref = mast.LegsRef,
            diag_ref = mast.DiagonalRef,
            hor_ref = mast.HorizontalRef,
            brace_ref = mast.InternalBracingRef,
            subdiag_ref = mast.SubDiagonalRef,
            subhor_ref = mast.SubHorizontalRef,
            gusset_ref = mast.GussetRef,
            ptype = "",
            comment = new Comment
            {
                Text = mast.CommentText ?? "",
                IsCommentLine = mast.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Material Mapping

    /// <summary>
    /// Maps NativeG_MaterialType to Material model.
    /// </summary>
    public static Material ToModel(this NativeG_MaterialType nativeStruct)
    {
        // The material kind is decoded before the model is built, from the shape text exactly as
        // it was read. MaterialTypeCode below stores a trimmed copy of the same field, so the
        // model holds both the decoded MaterialType and the code text it came from.
        var materialType = MaterialTypeMapper.FromCode(nativeStruct.shape.ToString());

        // ec becomes NumberOfElements and orient becomes Orientation. web, flange and cornerrad
        // fill WebThickness, FlangeThickness and CornerRadius. Width and Height keep their names.
        // The shape text goes through ?.Trim, so a null code stays null in MaterialTypeCode.
        return new Material
        {
            MaterialTypeCode = nativeStruct.shape?.Trim(),
            MaterialType = materialType,
            ID = nativeStruct.id,
            NumberOfElements = nativeStruct.ec,
            Orientation = nativeStruct.orient,
            Width = nativeStruct.width,
            Height = nativeStruct.height,
            WebThickness = nativeStruct.web,
            FlangeThickness = nativeStruct.flange,
            CornerRadius = nativeStruct.cornerrad,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region MaterialProperty Mapping

    /// <summary>
    /// Maps NativeG_MaterialProperty to MaterialProperty model.
    /// </summary>
    public static MaterialProperty ToModel(this NativeG_MaterialProperty nativeStruct)
    {
        // A plain one-to-one copy with no unit change or conversion. id becomes MaterialID,
        // elastic becomes ElasticModulus, unit_weight becomes UnitWeight and temp_coef becomes
        // ThermalCoeff. fu and fy carry over as Fu and Fy. Only the comment strings are trimmed.
        return new MaterialProperty
        {
            MaterialID = nativeStruct.id,
            ElasticModulus = nativeStruct.elastic,
            UnitWeight = nativeStruct.unit_weight,
            Fu = nativeStruct.fu,
            Fy = nativeStruct.fy,
            ThermalCoeff = nativeStruct.temp_coef,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region GuyCable Mapping

    /// <summary>
    /// Maps NativeGuyCable to GuyCable model.
    /// </summary>
    public static GuyCable ToModel(this NativeGuyCable nativeStruct)
    {
        // Native names are renamed onto the guy model: azimuth becomes GuyAzimuth, hight becomes
        // GuyHeight, radius becomes AnchorRadius, and attach_radius and attazh_azimuth become
        // AttachRadius and AttachAzimuth. tension becomes InitialTension. The cable type text is
        // trimmed with ?. so that a null type stays null.
        return new GuyCable
        {
            Elevation = nativeStruct.elevation,
            GuyAzimuth = nativeStruct.azimuth,
            GuyType = nativeStruct.type?.Trim(),
            GuyDiameter = nativeStruct.diameter,
            GuyHeight = nativeStruct.hight,
            AnchorRadius = nativeStruct.radius,
            AttachRadius = nativeStruct.attach_radius,
            AttachAzimuth = nativeStruct.attazh_azimuth,
            InitialTension = nativeStruct.tension,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region TxLine Mapping

    /// <summary>
    /// Maps NativeTxLine to TxLine model.
    /// </summary>
    public static TxLine ToModel(this NativeTxLine nativeStruct)
    {
        // Count is produced by an explicit int cast of no_of_lines, while TxLineOffset.ToModel
        // further down assigns its no_of_lines without a cast. If the native field holds a
        // floating value, the cast drops the fraction toward zero, so 2.9 gives 2. The spacing
        // field becomes SpacingCC.
        return new TxLine
        {
            ElevationBottom = nativeStruct.botelev,
            ElevationTop = nativeStruct.topelev,
            Count = (int)nativeStruct.no_of_lines,
            DistanceBottom = nativeStruct.distance,
            AzimuthBottom = nativeStruct.azimuth,
            DistanceTop = nativeStruct.disttop,
            AzimuthTop = nativeStruct.azimtop,
            Orientation = nativeStruct.orientation,
            SpacingCC = nativeStruct.spacing,
            Type = nativeStruct.type?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region TxLineCluster Mapping

    /// <summary>
    /// Maps NativeTxLineCluster to TxLineCluster model.
    /// </summary>
    public static TxLineCluster ToModel(this NativeTxLineCluster nativeStruct)
    {
        // Both the circular values and the rectangular values are copied whatever Type holds. The
        // circular ones are a line count and a radius; the rectangular ones are a normal and a
        // tangential line count, each with a spacing. Nothing here checks Type against which set
        // is filled. id becomes Id, and Type is trimmed with ?. so a null stays null.
        return new TxLineCluster
        {
            Id = nativeStruct.id,
            Type = nativeStruct.type?.Trim(),
            CircularNumberOfLines = nativeStruct.cir_numoflines,
            CircularRadius = nativeStruct.cir_radius,
            RectNormNumberOfLines = nativeStruct.rec_nor_numoflines,
            RectNormSpacing = nativeStruct.rec_nor_spacing,
            RectTangentialNumberOfLines = nativeStruct.rec_tan_numoflines,
            RectTangentialSpacing = nativeStruct.rec_tan_spacing,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region DiscreteApp Mapping

    /// <summary>
    /// Maps NativeMount to DiscreteApp model.
    /// </summary>
    public static DiscreteApp ToModel(this NativeMount nativeStruct)
    {
        // GroupID comes from an explicit int cast of group_id, while DiscreteAppOffset.ToModel
        // assigns group_id directly. materialtype is kept as trimmed text in MaterialIDString
        // rather than converted to a number. The horizontal, vertical and roll orientation fields
        // map to the three Orientation properties.
        return new DiscreteApp
        {
            Elevation = nativeStruct.elevation,
            Length = nativeStruct.length,
            LocationDistance = nativeStruct.distance,
            LocationAzimuth = nativeStruct.azimuth,
            OrientationHorizontal = nativeStruct.hor_orientation,
            OrientationVertical = nativeStruct.ver_orientation,
            OrientationRoll = nativeStruct.roll_orientation,
            Ka = nativeStruct.Ka,
            GroupID = (int)nativeStruct.group_id,
            MaterialIDString = nativeStruct.materialtype?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region Antenna Mapping

    /// <summary>
    /// Maps NativeAntenna to Antenna model.
    /// </summary>
    public static Antenna ToModel(this NativeAntenna nativeStruct)
    {
        // The short native names elev, dist, azim, hor, vert and roll become the model's
        // Elevation, Distance, Azimuth and three Orientation properties. antid, mntid and
        // mntpipeid become AntennaID, MountID and MountElementID. groupid becomes GroupID, and
        // name is trimmed with ?. so a null name stays null.
        return new Antenna
        {
            Elevation = nativeStruct.elev,
            Distance = nativeStruct.dist,
            Azimuth = nativeStruct.azim,
            OrientationHorizontal = nativeStruct.hor,
            OrientationVertical = nativeStruct.vert,
            OrientationRoll = nativeStruct.roll,
            GroupID = nativeStruct.groupid,
            Ka = nativeStruct.Ka,
            AntennaID = nativeStruct.antid,
            MountID = nativeStruct.mntid,
            MountElementID = nativeStruct.mntpipeid,
            Name = nativeStruct.name?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps Antenna model to NativeAntenna struct.
    /// </summary>
    public static NativeAntenna ToNativeStruct(this Antenna antenna)
    {
        // Writes each property back to the native field ToModel reads it from, so the IDs and
        // position values round-trip unchanged. A null Name is written as "", a null comment text
        // as "", and a missing comment flag as "N".
        return new NativeAntenna
        {
            elev = antenna.Elevation,
            dist = antenna.Distance,
            azim = antenna.Azimuth,
            hor = antenna.OrientationHorizontal,
            vert = antenna.OrientationVertical,
            roll = antenna.OrientationRoll,
            groupid = antenna.GroupID,
            Ka = antenna.Ka,
            antid = antenna.AntennaID,
            mntid = antenna.MountID,
            mntpipeid = antenna.MountElementID,
            name = antenna.Name ?? "",
            comment = new Comment
            {
                Text = antenna.CommentText ?? "",
                IsCommentLine = antenna.IsCommentLine ?? "N"
            }
        };
    }

    /// <summary>
    /// Maps NativeAntennaMount to AntennaMount model.
    /// </summary>
    public static AntennaMount ToModel(this NativeAntennaMount nativeStruct)
    {
        // Same layout as the Antenna reader except for the group field. Here the native dagroupid
        // fills DAGroupID, where NativeAntenna uses groupid and GroupID. A change to the shared
        // fields of one reader likely needs the same change in the other.
        return new AntennaMount
        {
            Elevation = nativeStruct.elev,
            Distance = nativeStruct.dist,
            Azimuth = nativeStruct.azim,
            OrientationHorizontal = nativeStruct.hor,
            OrientationVertical = nativeStruct.vert,
            OrientationRoll = nativeStruct.roll,
            DAGroupID = nativeStruct.dagroupid,
            Ka = nativeStruct.Ka,
            AntennaID = nativeStruct.antid,
            MountID = nativeStruct.mntid,
            MountElementID = nativeStruct.mntpipeid,
            Name = nativeStruct.name?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps AntennaMount model to NativeAntennaMount struct.
    /// </summary>
    public static NativeAntennaMount ToNativeStruct(this AntennaMount mount)
    {
        // Mirrors the mount reader field for field, with DAGroupID written back to dagroupid. Null
        // Name and comment text are written as "", and a null comment flag as "N".
        return new NativeAntennaMount
        {
            elev = mount.Elevation,
            dist = mount.Distance,
            azim = mount.Azimuth,
            hor = mount.OrientationHorizontal,
            vert = mount.OrientationVertical,
            roll = mount.OrientationRoll,
            dagroupid = mount.DAGroupID,
            Ka = mount.Ka,
            antid = mount.AntennaID,
            mntid = mount.MountID,
            mntpipeid = mount.MountElementID,
            name = mount.Name ?? "",
            comment = new Comment
            {
                Text = mount.CommentText ?? "",
                IsCommentLine = mount.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region PoleSection Mapping

    /// <summary>
    /// Maps NativePoleSection to PoleSection model.
    /// </summary>
    public static PoleSection ToModel(this NativePoleSection nativeStruct)
    {
        // csides becomes CrossSides, ftypebot and ftypetop become the flange types, and fwtypebot
        // and fwtypetop become the flange weld types. The native thickness field fills BendRadius,
        // and ToNativeStruct writes BendRadius back into thickness, so the value returns to the
        // same slot on a round trip. Both id and polesectionId are kept as separate properties.
        return new PoleSection
        {
            CrossSides = nativeStruct.csides,
            Length = nativeStruct.length,
            DiameterBottom = nativeStruct.diambot,
            DiameterTop = nativeStruct.diamtop,
            BendRadius = nativeStruct.thickness,
            ID = nativeStruct.id,
            FlangeTypeBottom = nativeStruct.ftypebot,
            FlangeTypeTop = nativeStruct.ftypetop,
            FlangeWeldTypeBottom = nativeStruct.fwtypebot,
            FlangeWeldTypeTop = nativeStruct.fwtypetop,
            PoleSectionId = nativeStruct.polesectionId,
            SectionName = nativeStruct.sectionname?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps PoleSection model to NativePoleSection struct.
    /// </summary>
    public static NativePoleSection ToNativeStruct(this PoleSection section)
    {
        // Every property returns to the native field ToModel took it from, BendRadius included,
        // which goes back to thickness. Only the section name and the comment strings are changed:
        // a null becomes "", and a null comment flag becomes "N".
        return new NativePoleSection
        {
            csides = section.CrossSides,
            length = section.Length,
            diambot = section.DiameterBottom,
            diamtop = section.DiameterTop,
            thickness = section.BendRadius,
            id = section.ID,
            ftypebot = section.FlangeTypeBottom,
            ftypetop = section.FlangeTypeTop,
            fwtypebot = section.FlangeWeldTypeBottom,
            fwtypetop = section.FlangeWeldTypeTop,
            polesectionId = section.PoleSectionId,
            sectionname = section.SectionName ?? "",
            comment = new Comment
            {
                Text = section.CommentText ?? "",
                IsCommentLine = section.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region PoleAssembly Mapping

    /// <summary>
    /// Maps NativePoleAssembly to PoleAssembly model.
    /// </summary>
    public static PoleAssembly ToModel(this NativePoleAssembly nativeStruct)
    {
        // Bolt data comes from boltnum, boltdiam, boltstrength, tensilearea, threads and the
        // trimmed bolttype. elvbase becomes ElevationBase, and actualtopelev and actualbotelev
        // become the actual top and bottom elevations. secname is trimmed into SectionName with ?.
        // so a null stays null, alongside the numeric PoleSectionId.
        return new PoleAssembly
        {
            ElevationBase = nativeStruct.elvbase,
            BoltNumber = nativeStruct.boltnum,
            BoltDiameter = nativeStruct.boltdiam,
            BoltStrength = nativeStruct.boltstrength,
            PoleSectionId = nativeStruct.polesectionId,
            ActualTopElevation = nativeStruct.actualtopelev,
            ActualBottomElevation = nativeStruct.actualbotelev,
            Ratio = nativeStruct.ratio,
            SlipLength = nativeStruct.sliplength,
            TensileArea = nativeStruct.tensilearea,
            Threads = nativeStruct.threads,
            BoltType = nativeStruct.bolttype?.Trim(),
            SectionName = nativeStruct.secname?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps PoleAssembly model to NativePoleAssembly struct.
    /// </summary>
    public static NativePoleAssembly ToNativeStruct(this PoleAssembly assembly)
    {
        // Both text fields, bolttype and secname, are written as "" when the model holds null. The
        // comment follows the same rule, with "N" for a missing flag. All numeric fields go back
        // under the native names ToModel reads.
        return new NativePoleAssembly
        {
            elvbase = assembly.ElevationBase,
            boltnum = assembly.BoltNumber,
            boltdiam = assembly.BoltDiameter,
            boltstrength = assembly.BoltStrength,
            polesectionId = assembly.PoleSectionId,
            actualtopelev = assembly.ActualTopElevation,
            actualbotelev = assembly.ActualBottomElevation,
            ratio = assembly.Ratio,
            sliplength = assembly.SlipLength,
            tensilearea = assembly.TensileArea,
            threads = assembly.Threads,
            bolttype = assembly.BoltType ?? "",
            secname = assembly.SectionName ?? "",
            comment = new Comment
            {
                Text = assembly.CommentText ?? "",
                IsCommentLine = assembly.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region PoleFlange Mapping

    /// <summary>
    /// Maps NativePoleFlange to PoleFlange model.
    /// </summary>
    public static PoleFlange ToModel(this NativePoleFlange nativeStruct)
    {
        // outdiam and indiam become the outer and inner diameters. boltnum, holediam, radius and
        // startazim become the bolt count, hole diameter, Radius and start azimuth. gussetid,
        // gussetnum and gussetstartazim fill the three gusset properties. mattype is copied as is,
        // without trimming.
        return new PoleFlange
        {
            ID = nativeStruct.id,
            OuterDiameter = nativeStruct.outdiam,
            InnerDiameter = nativeStruct.indiam,
            Thickness = nativeStruct.thickness,
            Recess = nativeStruct.recess,
            MaterialType = nativeStruct.mattype,
            BoltNumber = nativeStruct.boltnum,
            HoleDiameter = nativeStruct.holediam,
            Radius = nativeStruct.radius,
            StartAzimuth = nativeStruct.startazim,
            GussetID = nativeStruct.gussetid,
            GussetNumber = nativeStruct.gussetnum,
            GussetStartAzimuth = nativeStruct.gussetstartazim,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps PoleFlange model to NativePoleFlange struct.
    /// </summary>
    public static NativePoleFlange ToNativeStruct(this PoleFlange flange)
    {
        // Writes the flange fields back one-to-one onto the names ToModel reads, so a read
        // followed by a write keeps every value except the comment. The comment is trimmed on read
        // and has its nulls replaced here.
        return new NativePoleFlange
        {
            id = flange.ID,
            outdiam = flange.OuterDiameter,
            indiam = flange.InnerDiameter,
            thickness = flange.Thickness,
            recess = flange.Recess,
            mattype = flange.MaterialType,
            boltnum = flange.BoltNumber,
            holediam = flange.HoleDiameter,
            radius = flange.Radius,
            startazim = flange.StartAzimuth,
            gussetid = flange.GussetID,
            gussetnum = flange.GussetNumber,
            gussetstartazim = flange.GussetStartAzimuth,
            comment = new Comment
            {
                Text = flange.CommentText ?? "",
                IsCommentLine = flange.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region FlangeGusset Mapping

    /// <summary>
    /// Maps NativeFlangeGusset to FlangeGusset model.
    /// </summary>
    public static FlangeGusset ToModel(this NativeFlangeGusset nativeStruct)
    {
        // gasset_id fills GussetID. The four cope values, top and bottom each with horizontal and
        // vertical, keep their pairing in the model names. weldspole and weldsflange become
        // WeldsPole and WeldsFlange, and matertype becomes MaterialType, copied as is.
        return new FlangeGusset
        {
            GussetID = nativeStruct.gasset_id,
            CopesTopHorizontal = nativeStruct.copestophor,
            CopesTopVertical = nativeStruct.copestopver,
            CopesBottomHorizontal = nativeStruct.copesbothor,
            CopesBottomVertical = nativeStruct.copesbotver,
            WeldsPole = nativeStruct.weldspole,
            WeldsFlange = nativeStruct.weldsflange,
            MaterialType = nativeStruct.matertype,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps FlangeGusset model to NativeFlangeGusset struct.
    /// </summary>
    public static NativeFlangeGusset ToNativeStruct(this FlangeGusset gusset)
    {
        // Mirrors the gusset reader, sending GussetID back to gasset_id and MaterialType back to
        // matertype. Null comment text becomes "" and a null comment flag becomes "N".
        return new NativeFlangeGusset
        {
            gasset_id = gusset.GussetID,
            copestophor = gusset.CopesTopHorizontal,
            copestopver = gusset.CopesTopVertical,
            copesbothor = gusset.CopesBottomHorizontal,
            copesbotver = gusset.CopesBottomVertical,
            weldspole = gusset.WeldsPole,
            weldsflange = gusset.WeldsFlange,
            matertype = gusset.MaterialType,
            comment = new Comment
            {
                Text = gusset.CommentText ?? "",
                IsCommentLine = gusset.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region HoleInShell Mapping

    /// <summary>
    /// Maps NativeHoleInShell to HoleInShell model.
    /// </summary>
    public static HoleInShell ToModel(this NativeHoleInShell nativeStruct)
    {
        // Distance, azimuth, width, height, shape and radius are copied without conversion. shape
        // is copied as a raw value and is not parsed the way panel types are. The hole carries
        // both the numeric polesectionId and the trimmed secname, and the method does not check
        // that they agree.
        return new HoleInShell
        {
            Distance = nativeStruct.dist,
            Azimuth = nativeStruct.azim,
            Width = nativeStruct.width,
            Height = nativeStruct.height,
            Shape = nativeStruct.shape,
            Radius = nativeStruct.radius,
            ID = nativeStruct.id,
            PoleSectionId = nativeStruct.polesectionId,
            SectionName = nativeStruct.secname?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps HoleInShell model to NativeHoleInShell struct.
    /// </summary>
    public static NativeHoleInShell ToNativeStruct(this HoleInShell hole)
    {
        // Writes the hole back field for field. A null SectionName becomes "", and the comment
        // gets "" and "N" in place of nulls.
        return new NativeHoleInShell
        {
            dist = hole.Distance,
            azim = hole.Azimuth,
            width = hole.Width,
            height = hole.Height,
            shape = hole.Shape,
            radius = hole.Radius,
            id = hole.ID,
            polesectionId = hole.PoleSectionId,
            secname = hole.SectionName ?? "",
            comment = new Comment
            {
                Text = hole.CommentText ?? "",
                IsCommentLine = hole.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Reinforcing Mapping

    /// <summary>
    /// Maps NativeReinforcing to Reinforcing model.
    /// </summary>
    public static Reinforcing ToModel(this NativeReinforcing nativeStruct)
    {
        // Reinforcement has a vertical group and a horizontal group. Each group has a material, a
        // weld, a normal value and a tangential value, read from the v-prefixed and h-prefixed
        // native fields into matching Vertical and Horizontal properties.
        return new Reinforcing
        {
            ID = nativeStruct.id,
            VerticalMaterial = nativeStruct.vmaterial,
            VerticalWeld = nativeStruct.vweld,
            VerticalNormal = nativeStruct.vnorm,
            VerticalTangential = nativeStruct.vtang,
            HorizontalMaterial = nativeStruct.hmaterial,
            HorizontalWeld = nativeStruct.hweld,
            HorizontalNormal = nativeStruct.hnorm,
            HorizontalTangential = nativeStruct.htang,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps Reinforcing model to NativeReinforcing struct.
    /// </summary>
    public static NativeReinforcing ToNativeStruct(this Reinforcing reinforcing)
    {
        // Sends each Vertical and Horizontal property back to its v- or h-prefixed native field.
        // Null comment strings are replaced with "" and "N".
        return new NativeReinforcing
        {
            id = reinforcing.ID,
            vmaterial = reinforcing.VerticalMaterial,
            vweld = reinforcing.VerticalWeld,
            vnorm = reinforcing.VerticalNormal,
            vtang = reinforcing.VerticalTangential,
            hmaterial = reinforcing.HorizontalMaterial,
            hweld = reinforcing.HorizontalWeld,
            hnorm = reinforcing.HorizontalNormal,
            htang = reinforcing.HorizontalTangential,
            comment = new Comment
            {
                Text = reinforcing.CommentText ?? "",
                IsCommentLine = reinforcing.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region WeldLine Mapping

    /// <summary>
    /// Maps NativeG_WeldLines to WeldLine model.
    /// </summary>
    public static WeldLine ToModel(this NativeG_WeldLines nativeStruct)
    {
        // Weld line fields keep their names in the model: id, size, length, pitch and strength.
        // The type text is trimmed with ?. so a null type stays null.
        return new WeldLine
        {
            ID = nativeStruct.id,
            Size = nativeStruct.size,
            Length = nativeStruct.length,
            Pitch = nativeStruct.pitch,
            Strength = nativeStruct.strength,
            Type = nativeStruct.type?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps WeldLine model to NativeG_WeldLines struct.
    /// </summary>
    public static NativeG_WeldLines ToNativeStruct(this WeldLine weldLine)
    {
        // A null weld Type is written as "". The comment uses "" and "N" for missing values. The
        // numeric fields return unchanged to the slots ToModel reads.
        return new NativeG_WeldLines
        {
            id = weldLine.ID,
            size = weldLine.Size,
            length = weldLine.Length,
            pitch = weldLine.Pitch,
            strength = weldLine.Strength,
            type = weldLine.Type ?? "",
            comment = new Comment
            {
                Text = weldLine.CommentText ?? "",
                IsCommentLine = weldLine.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region WeldGroup Mapping

    /// <summary>
    /// Maps NativeG_WeldGroup to WeldGroup model.
    /// </summary>
    public static WeldGroup ToModel(this NativeG_WeldGroup nativeStruct)
    {
        // g_id and l_id become GroupID and LineID. gage_dist, end_dist and rotat become
        // GageDistance, EndDistance and Rotation. ns and fs become NearSide and FarSide. The br_
        // fields fill the bracket material ID and the bottom and top bracket welds.
        return new WeldGroup
        {
            GroupID = nativeStruct.g_id,
            LineID = nativeStruct.l_id,
            GageDistance = nativeStruct.gage_dist,
            EndDistance = nativeStruct.end_dist,
            Rotation = nativeStruct.rotat,
            Length = nativeStruct.length,
            NearSide = nativeStruct.ns,
            FarSide = nativeStruct.fs,
            Around = nativeStruct.around,
            BracketMaterialID = nativeStruct.br_matid,
            BracketWeldBottom = nativeStruct.br_wldbot,
            BracketWeldTop = nativeStruct.br_wldtop,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps WeldGroup model to NativeG_WeldGroup struct.
    /// </summary>
    public static NativeG_WeldGroup ToNativeStruct(this WeldGroup weldGroup)
    {
        // Reverses the weld group renaming exactly: NearSide goes to ns, FarSide to fs, and the
        // bracket properties go to the br_ fields. Null comment strings are replaced with "" and
        // "N".
        return new NativeG_WeldGroup
        {
            g_id = weldGroup.GroupID,
            l_id = weldGroup.LineID,
            gage_dist = weldGroup.GageDistance,
            end_dist = weldGroup.EndDistance,
            rotat = weldGroup.Rotation,
            length = weldGroup.Length,
            ns = weldGroup.NearSide,
            fs = weldGroup.FarSide,
            around = weldGroup.Around,
            br_matid = weldGroup.BracketMaterialID,
            br_wldbot = weldGroup.BracketWeldBottom,
            br_wldtop = weldGroup.BracketWeldTop,
            comment = new Comment
            {
                Text = weldGroup.CommentText ?? "",
                IsCommentLine = weldGroup.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Outrigger Mapping

    /// <summary>
    /// Maps NativeOutrigger to Outrigger model.
    /// </summary>
    public static Outrigger ToModel(this NativeOutrigger nativeStruct)
    {
        // guyelev becomes GuyElevation. mast_top_elev and mast_bot_elev become UpperElevation and
        // LowerElevation, and id_mat_upper and id_mat_lower become the matching material IDs. Type
        // is copied directly, without the trimming applied to most text fields here.
        return new Outrigger
        {
            GuyElevation = nativeStruct.guyelev,
            UpperElevation = nativeStruct.mast_top_elev,
            LowerElevation = nativeStruct.mast_bot_elev,
            UpperMaterialID = nativeStruct.id_mat_upper,
            LowerMaterialID = nativeStruct.id_mat_lower,
            Type = nativeStruct.type,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region Shroud Mapping

    /// <summary>
    /// Maps NativeShroud to Shroud model.
    /// </summary>
    public static Shroud ToModel(this NativeShroud nativeStruct)
    {
        // elevbot and elevtop become the bottom and top elevations, matid becomes MaterialID, and
        // nosides becomes Sides. diam, thickness, orient and dragfact fill Diameter, Thickness,
        // Orientation and DragFactor. Only the comment strings are trimmed.
        return new Shroud
        {
            ElevationBottom = nativeStruct.elevbot,
            ElevationTop = nativeStruct.elevtop,
            MaterialID = nativeStruct.matid,
            Sides = nativeStruct.nosides,
            Diameter = nativeStruct.diam,
            Thickness = nativeStruct.thickness,
            Orientation = nativeStruct.orient,
            DragFactor = nativeStruct.dragfact,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    #endregion

    #region TowerComponent Mapping

    /// <summary>
    /// Maps NativeTowerComponent to TowerComponent model.
    /// </summary>
    public static TowerComponent ToModel(this NativeTowerComponent nativeStruct)
    {
        // The flange and five ID-like text fields are each trimmed with ?. so a null stays null:
        // left end, crossover, right end, left splice and right splice. mattype, lengthoff,
        // lengthcomp and stitchspacing are copied as they are.
        return new TowerComponent
        {
            ID = nativeStruct.id,
            MaterialType = nativeStruct.mattype,
            LengthOffset = nativeStruct.lengthoff,
            LengthComp = nativeStruct.lengthcomp,
            StitchSpacing = nativeStruct.stitchspacing,
            Flange = nativeStruct.flange?.Trim(),
            LeftEndID = nativeStruct.leftendid?.Trim(),
            CrossoverID = nativeStruct.crossoverid?.Trim(),
            RightEndID = nativeStruct.rightendid?.Trim(),
            LeftSpliceID = nativeStruct.leftspliceid?.Trim(),
            RightSpliceID = nativeStruct.rightspliceid?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps TowerComponent model to NativeTowerComponent struct.
    /// </summary>
    public static NativeTowerComponent ToNativeStruct(this TowerComponent tc)
    {
        // Each of the six text fields is written as "" when the model holds null, so the record
        // gets empty text instead of a null string. The numeric fields return to the slots ToModel
        // reads, and the comment gets "" and "N" defaults.
        return new NativeTowerComponent
        {
            id = tc.ID,
            mattype = tc.MaterialType,
            lengthoff = tc.LengthOffset,
            lengthcomp = tc.LengthComp,
            stitchspacing = tc.StitchSpacing,
            flange = tc.Flange ?? "",
            leftendid = tc.LeftEndID ?? "",
            crossoverid = tc.CrossoverID ?? "",
            rightendid = tc.RightEndID ?? "",
            leftspliceid = tc.LeftSpliceID ?? "",
            rightspliceid = tc.RightSpliceID ?? "",
            comment = new Comment
            {
                Text = tc.CommentText ?? "",
                IsCommentLine = tc.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Parses the native panel type string to PanelType enum.
    /// </summary>
    private static PanelType ParsePanelType(string? typeString)
    {
        // Null or empty input gives A before any trimming happens, so Trim is not called on null.
        // ToModel passes such a value when both pltype and ptype are empty. A whitespace-only
        // string passes this check, trims to "", and reaches the default arm below, which also
        // gives A.
        if (string.IsNullOrEmpty(typeString))
            return PanelType.A;

        // The match trims and upper-cases first, so " x " and "X" both read as PanelType.X. The
        // only two-letter code is "XS", which reads as PanelType.XS. Any code not listed falls
        // back to PanelType.A instead of throwing.
        return typeString.Trim().ToUpper() switch
        {
            "A" => PanelType.A,
            "V" => PanelType.V,
            "X" => PanelType.X,
            "XS" => PanelType.XS,
            "S" => PanelType.S,
            "Z" => PanelType.Z,
            "D" => PanelType.D,
            "C" => PanelType.C,
            _ => PanelType.A
        };
    }

    #endregion

    #region Ladder Mapping

    /// <summary>
    /// Maps NativeLadderGeometryOffset to LadderOffset model.
    /// </summary>
    public static LadderOffset ToModel(this NativeLadderGeometryOffset nativeStruct)
    {
        // Unlike Ladder, which uses bottom and top distance and azimuth, an offset ladder is
        // placed by one elevation plus a face azimuth and offset and a leg azimuth and offset. It
        // also has a group number. Width, step, orientation and the three material IDs carry over
        // as in Ladder.
        return new LadderOffset
        {
            Group = nativeStruct.group,
            Elevation = nativeStruct.elev,
            Width = nativeStruct.width,
            Step = nativeStruct.step,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            Orientation = nativeStruct.orientation,
            MaterialRailID = nativeStruct.rail,
            MaterialRungID = nativeStruct.rung,
            MaterialSafetyRailID = nativeStruct.safety_rail,
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps LadderOffset model to NativeLadderGeometryOffset struct.
    /// </summary>
    public static NativeLadderGeometryOffset ToNativeStruct(this LadderOffset ladder)
    {
        // Writes every placement field back to the native name ToModel reads it from, group and
        // elev included. Null comment text becomes "" and a null flag becomes "N".
        return new NativeLadderGeometryOffset
        {
            group = ladder.Group,
            elev = ladder.Elevation,
            width = ladder.Width,
            step = ladder.Step,
            faceazim = ladder.FaceAzimuth,
            faceoffset = ladder.FaceOffset,
            legazim = ladder.LegAzimuth,
            legoffset = ladder.LegOffset,
            orientation = ladder.Orientation,
            rail = ladder.MaterialRailID,
            rung = ladder.MaterialRungID,
            safety_rail = ladder.MaterialSafetyRailID,
            comment = new Comment
            {
                Text = ladder.CommentText ?? "",
                IsCommentLine = ladder.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region TxLine Mapping

    /// <summary>
    /// Maps NativeTxLineOffset to TxLineOffset model.
    /// </summary>
    public static TxLineOffset ToModel(this NativeTxLineOffset nativeStruct)
    {
        // no_of_lines is assigned to Count directly here, with no explicit cast as in
        // TxLine.ToModel. wt becomes WeightMultiplier and spacing becomes SpacingCC. Placement
        // uses face and leg azimuths and offsets. Type is trimmed with ?. so a null stays null.
        return new TxLineOffset
        {
            Elevation = nativeStruct.elev,
            SpacingCC = nativeStruct.spacing,
            Count = nativeStruct.no_of_lines,
            WeightMultiplier = nativeStruct.wt,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            Orientation = nativeStruct.orientation,
            Group = nativeStruct.group,
            Type = nativeStruct.type?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps TxLineOffset model to NativeTxLineOffset struct.
    /// </summary>
    public static NativeTxLineOffset ToNativeStruct(this TxLineOffset txLine)
    {
        // Count returns to no_of_lines and WeightMultiplier to wt. A null Type is written as "".
        // The comment gets "" and "N" in place of nulls.
        return new NativeTxLineOffset
        {
            elev = txLine.Elevation,
            spacing = txLine.SpacingCC,
            no_of_lines = txLine.Count,
            wt = txLine.WeightMultiplier,
            faceazim = txLine.FaceAzimuth,
            faceoffset = txLine.FaceOffset,
            legazim = txLine.LegAzimuth,
            legoffset = txLine.LegOffset,
            orientation = txLine.Orientation,
            group = txLine.Group,
            type = txLine.Type ?? "",
            comment = new Comment
            {
                Text = txLine.CommentText ?? "",
                IsCommentLine = txLine.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region DiscreteApp Mapping

    /// <summary>
    /// Maps NativeDiscreteAppOffset to DiscreteAppOffset model.
    /// </summary>
    public static DiscreteAppOffset ToModel(this NativeDiscreteAppOffset nativeStruct)
    {
        // member_type and num_members fill MemberType and NumberMembers. group_id goes into
        // GroupID without the int cast that DiscreteApp.ToModel applies. materialtype is kept as
        // trimmed text, and placement uses face and leg azimuths and offsets.
        return new DiscreteAppOffset
        {
            Elevation = nativeStruct.elevation,
            MemberType = nativeStruct.member_type,
            NumberMembers = nativeStruct.num_members,
            Length = nativeStruct.length,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            OrientationHorizontal = nativeStruct.hor_orientation,
            OrientationVertical = nativeStruct.ver_orientation,
            OrientationRoll = nativeStruct.roll_orientation,
            Ka = nativeStruct.Ka,
            GroupID = nativeStruct.group_id,
            MaterialIDString = nativeStruct.materialtype?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps DiscreteAppOffset model to NativeDiscreteAppOffset struct.
    /// </summary>
    public static NativeDiscreteAppOffset ToNativeStruct(this DiscreteAppOffset app)
    {
        // Writes each property back to its native field. MaterialIDString goes to materialtype,
        // and "" replaces null. Null comment strings get "" and "N".
        return new NativeDiscreteAppOffset
        {
            elevation = app.Elevation,
            member_type = app.MemberType,
            num_members = app.NumberMembers,
            length = app.Length,
            faceazim = app.FaceAzimuth,
            faceoffset = app.FaceOffset,
            legazim = app.LegAzimuth,
            legoffset = app.LegOffset,
            hor_orientation = app.OrientationHorizontal,
            ver_orientation = app.OrientationVertical,
            roll_orientation = app.OrientationRoll,
            Ka = app.Ka,
            group_id = app.GroupID,
            materialtype = app.MaterialIDString ?? "",
            comment = new Comment
            {
                Text = app.CommentText ?? "",
                IsCommentLine = app.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region MicrowaveAntenna Mapping

    /// <summary>
    /// Maps NativeMicrowaveAntennaOffset to MicrowaveAntennaOffset model.
    /// </summary>
    public static MicrowaveAntennaOffset ToModel(this NativeMicrowaveAntennaOffset nativeStruct)
    {
        // The model's Azimuth is filled from the native orientation field, and ToNativeStruct
        // writes Azimuth back into orientation, so the pair stays linked across a round trip.
        // shielding becomes Shielding. Type is trimmed with ?. here, so a null type stays null.
        return new MicrowaveAntennaOffset
        {
            Elevation = nativeStruct.elevation,
            Azimuth = nativeStruct.orientation,
            Size = nativeStruct.size,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            Shielding = nativeStruct.shielding,
            Type = nativeStruct.type?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps MicrowaveAntennaOffset model to NativeMicrowaveAntennaOffset struct.
    /// </summary>
    public static NativeMicrowaveAntennaOffset ToNativeStruct(this MicrowaveAntennaOffset antenna)
    {
        // Unlike the non-offset microwave writer, Type is not cut to seven characters here; a null
        // Type becomes "" and any other value is copied whole. Azimuth returns to orientation,
        // matching the reader above.
        return new NativeMicrowaveAntennaOffset
        {
            elevation = antenna.Elevation,
            orientation = antenna.Azimuth,
            size = antenna.Size,
            faceazim = antenna.FaceAzimuth,
            faceoffset = antenna.FaceOffset,
            legazim = antenna.LegAzimuth,
            legoffset = antenna.LegOffset,
            shielding = antenna.Shielding,
            type = antenna.Type ?? "",
            comment = new Comment
            {
                Text = antenna.CommentText ?? "",
                IsCommentLine = antenna.IsCommentLine ?? "N"
            }
        };
    }

    #endregion

    #region Antenna Mapping

    /// <summary>
    /// Maps NativeAntennaOffset to AntennaOffset model.
    /// </summary>
    public static AntennaOffset ToModel(this NativeAntennaOffset nativeStruct)
    {
        // Placed by elevation with face and leg azimuths and offsets, instead of the distance and
        // azimuth used by Antenna. hor, vert and roll become the three orientations. antid, mntid
        // and mntpipeid become the antenna, mount and mount element IDs. No group field is read.
        return new AntennaOffset
        {
            Elevation = nativeStruct.elevation,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            OrientationHorizontal = nativeStruct.hor,
            OrientationVertical = nativeStruct.vert,
            OrientationRoll = nativeStruct.roll,
            Ka = nativeStruct.Ka,
            AntennaID = nativeStruct.antid,
            MountID = nativeStruct.mntid,
            MountElementID = nativeStruct.mntpipeid,
            Name = nativeStruct.name?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps AntennaOffset model to NativeAntennaOffset struct.
    /// </summary>
    public static NativeAntennaOffset ToNativeStruct(this AntennaOffset antenna)
    {
        // Mirrors the offset antenna reader field for field. A null Name is written as "", and the
        // comment gets "" and "N" in place of nulls.
        return new NativeAntennaOffset
        {
            elevation = antenna.Elevation,
            faceazim = antenna.FaceAzimuth,
            faceoffset = antenna.FaceOffset,
            legazim = antenna.LegAzimuth,
            legoffset = antenna.LegOffset,
            hor = antenna.OrientationHorizontal,
            vert = antenna.OrientationVertical,
            roll = antenna.OrientationRoll,
            Ka = antenna.Ka,
            antid = antenna.AntennaID,
            mntid = antenna.MountID,
            mntpipeid = antenna.MountElementID,
            name = antenna.Name ?? "",
            comment = new Comment
            {
                Text = antenna.CommentText ?? "",
                IsCommentLine = antenna.IsCommentLine ?? "N"
            }
        };
    }

    /// <summary>
    /// Maps NativeAntennaMountOffset to AntennaMountOffset model.
    /// </summary>
    public static AntennaMountOffset ToModel(this NativeAntennaMountOffset nativeStruct)
    {
        // Same fields as AntennaOffset.ToModel, from face and leg placement to the three IDs.
        // Unlike AntennaMount, no group ID is read for offset mounts. name is trimmed with ?. so a
        // null stays null.
        return new AntennaMountOffset
        {
            Elevation = nativeStruct.elevation,
            FaceAzimuth = nativeStruct.faceazim,
            FaceOffset = nativeStruct.faceoffset,
            LegAzimuth = nativeStruct.legazim,
            LegOffset = nativeStruct.legoffset,
            OrientationHorizontal = nativeStruct.hor,
            OrientationVertical = nativeStruct.vert,
            OrientationRoll = nativeStruct.roll,
            Ka = nativeStruct.Ka,
            AntennaID = nativeStruct.antid,
            MountID = nativeStruct.mntid,
            MountElementID = nativeStruct.mntpipeid,
            Name = nativeStruct.name?.Trim(),
            CommentText = nativeStruct.comment.Text?.Trim(),
            IsCommentLine = nativeStruct.comment.IsCommentLine?.Trim()
        };
    }

    /// <summary>
    /// Maps AntennaMountOffset model to NativeAntennaMountOffset struct.
    /// </summary>
    public static NativeAntennaMountOffset ToNativeStruct(this AntennaMountOffset mount)
    {
        // Writes each mount property back to the native name ToModel reads it from. Null Name and
        // comment text become "", and a missing comment flag becomes "N".
        return new NativeAntennaMountOffset
        {
            elevation = mount.Elevation,
            faceazim = mount.FaceAzimuth,
            faceoffset = mount.FaceOffset,
            legazim = mount.LegAzimuth,
            legoffset = mount.LegOffset,
            hor = mount.OrientationHorizontal,
            vert = mount.OrientationVertical,
            roll = mount.OrientationRoll,
            Ka = mount.Ka,
            antid = mount.AntennaID,
            mntid = mount.MountID,
            mntpipeid = mount.MountElementID,
            name = mount.Name ?? "",
            comment = new Comment
            {
                Text = mount.CommentText ?? "",
                IsCommentLine = mount.IsCommentLine ?? "N"
            }
        };
    }

    #endregion
}
