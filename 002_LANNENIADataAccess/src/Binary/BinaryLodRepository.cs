/*
 * Reads and writes tower projects through the LodRWNative interop calls. Those calls take no
 * handle, so every one of them acts on the object set up by the most recent createCLodRW. Load and
 * GetMetadata open a file in input mode and call ReadLod, then pull header values and record
 * collections by index; MappingExtensions.ToModel turns each native struct into a model. Save
 * opens the target in output mode, writes project metadata, then writes the first tower's records.
 * It picks panel or pole collections by tower type, and Cartesian or offset appurtenances by the
 * tower's location format. Load, Save and GetMetadata call DeleteObj in a finally block, and
 * native calls that return a status treat a negative int as failure.
 */
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.DataAccess.Binary.Mapping;
using LANNENIA.DataAccess.Binary.Native;
using LANNENIA.DataAccess.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using LANNENIA.Common.Helpers;

namespace LANNENIA.DataAccess.Binary
{
    /// <summary>
    /// Binary LOD file repository implementing IProjectRepository using native C++ LodRW library
    /// </summary>
    public class BinaryLodRepository : IProjectRepository
    {
        /// <summary>
        /// Loads a project from a LOD file
        /// </summary>
        public Project Load(string filePath)
        {
            // Checked before the try block, so a missing file throws FileNotFoundException without
            // creating the native object and without reaching the DeleteObj in finally.
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"MIN file not found: {filePath}");

            // The try/finally makes DeleteObj run after createCLodRW whether reading succeeds or
            // throws. The open uses mode "I" and the fixed flag values below, the same values
            // GetMetadata passes, so both read a file under identical settings.
            try
            {
                // Initialize LodRW object
                int result = LodRWNative.createCLodRW(
                    filePath,
                    WindowsEnvironmentPath.GetProgramDataCalbezoPath(),
                    LanneniaPaths.Instance.TxLineDbPath + @"\",
                    LanneniaPaths.Instance.GuyDbPath + @"\",
                    WindowsEnvironmentPath.GetAppPath(),
                    "I", // Input mode
                    true, // UseAttachLength
                    1, // SectionGROUTColor
                    1, // CassetteFormat
                    true, // VerticalAxisCassette
                    "I", // TaperOptionalMount
                    false, // IsPanelTower
                    true); // MastSaveColumnNumber

                // createCLodRW reports failure with a negative code, while zero or positive lets
                // reading continue. The code goes into the message so the native reason reaches
                // the caller.
                if (result < 0)
                    throw new InvalidOperationException($"Failed to open LOD file. Error code: {result}");

                // Read all data from file
                result = LodRWNative.ReadLod();
                // ReadLod must succeed before any Read*, *Size or *At call below, because those
                // calls read from what it loaded. That is why LoadProject and LoadTower run only
                // after this check.
                if (result < 0)
                    throw new InvalidOperationException($"Failed to read LOD data. Error code: {result}");

                // LoadProject uses the path only to derive Name from the file name without
                // extension; a path ending in site1.lod gives the name site1.
                var project = LoadProject(filePath);
                // Units is not stored by LoadProject. It is derived here from the units code text
                // that LoadProject read, and Save performs the reverse mapping with ToCode before
                // writing.
                project.Units = UnitSystemMapper.FromCode(project.UnitsCode);

                // LoadTower reads the same open native data again, including a second ReadStdTT,
                // so it must finish before the finally block calls DeleteObj.
                var tower = LoadTower();
                // A file yields one tower, so after Load the tower list always has exactly one
                // entry; Save in turn writes only Towers[0].
                project.Towers = new System.Collections.Generic.List<Tower> { tower };

                return project;
            }
            finally
            {
                // Runs on success and on every exception thrown inside the try, including a failed
                // createCLodRW or ReadLod, so DeleteObj follows every createCLodRW attempt here.
                LodRWNative.DeleteObj();
            }
        }

        /// <summary>
        /// Saves a project to a LOD file
        /// </summary>
        public void Save(Project project, string filePath)
        {
            // Validation happens before the try block, so a null project or an empty tower list
            // throws without touching the file system or creating a native object.
            if (project == null) throw new ArgumentNullException(nameof(project));
            // Any() is reached only when Towers is non-null, because || short-circuits. A list
            // with one or more towers passes, though only the first one is written.
            if (project.Towers == null || !project.Towers.Any())
                throw new InvalidOperationException("Project must have at least one tower");

            try
            {
                // Ensure directory exists
                var dir = Path.GetDirectoryName(filePath);
                // GetDirectoryName gives null or empty for a bare file name; then nothing is
                // created and the path goes to the native layer unchanged.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // UnitsCode is refreshed from Units before createCLodRW because that code is one
                // of its arguments, passed twice; without this step a stale code on the model
                // would be passed. Standard and the first tower's TowerType are narrowed to short
                // for the same call.
                project.UnitsCode = UnitSystemMapper.ToCode(project.Units);

                // Create new LOD file in output mode
                int result = LodRWNative.createCLodRW(
                    filePath,
                    WindowsEnvironmentPath.GetProgramDataCalbezoPath(),
                    LanneniaPaths.Instance.TxLineDbPath + @"\",
                    LanneniaPaths.Instance.GuyDbPath + @"\",
                    WindowsEnvironmentPath.GetAppPath(),
                    project.UnitsCode,
                    false, // input
                    (short)project.Standard,
                    (short)project.Towers[0].TowerType,
                    true, // VerticalAxisCassette
                    project.UnitsCode,
                    false,
                    true);

                // A negative code means the output object could not be created. No record has been
                // written yet at this point, and finally still calls DeleteObj.
                if (result < 0)
                    throw new InvalidOperationException($"Failed to create LOD file. Error code: {result}");

                // SaveProjectMetadata begins with SetDataValidate(true), so that setting is in
                // place before SaveTower writes any tower record.
                SaveProjectMetadata(project);

                // Only the first tower is passed, so later towers in the list are not written. A
                // record write inside SaveTower that returns a negative code throws there, leaving
                // the records after it unwritten.
                SaveTower(project.Towers[0]);
            }
            finally
            {
                // Called on every path after validation, including a failing directory creation, a
                // failing createCLodRW or a throwing record write.
                LodRWNative.DeleteObj();
            }
        }

        /// <summary>
        /// Creates a new LOD file with default structure
        /// </summary>
        public void CreateNew(string filePath)
        {
            // Only deletes a file that already exists at the path; when none exists the call does
            // nothing.
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Checks if a file exists at the specified path
        /// </summary>
        public bool Exists(string filePath)
        {
            // Checks presence on disk only. The content is not opened, unlike IsValidProjectFile,
            // which also asks the native layer to accept the file.
            return File.Exists(filePath);
        }

        /// <summary>
        /// Gets project metadata without loading the full tower data
        /// </summary>
        public ProjectMetadata GetMetadata(string filePath)
        {
            // Runs the same open-and-read sequence as Load, but fetches only header values and
            // loads no record collections.
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"LOD file not found: {filePath}");

            try
            {
                // Opened with the same mode and flag values as Load, so a file that Load can open
                // is opened the same way here.
                int result = LodRWNative.createCLodRW(
                    filePath,
                    WindowsEnvironmentPath.GetProgramDataCalbezoPath(),
                    LanneniaPaths.Instance.TxLineDbPath + @"\",
                    LanneniaPaths.Instance.GuyDbPath + @"\",
                    WindowsEnvironmentPath.GetAppPath(),
                    "I",
                    true, // UseAttachLength
                    1, // SectionGROUTColor
                    1, // CassetteFormat
                    true, // VerticalAxisCassette
                    "I", // TaperOptionalMount
                    false, // IsPanelTower
                    true); // MastSaveColumnNumber

                // A negative code from createCLodRW ends here, and the finally block still calls
                // DeleteObj.
                if (result < 0)
                    throw new InvalidOperationException("Failed to read LOD file");

                // ReadLod must come before the header reads below, just as in Load.
                result = LodRWNative.ReadLod();
                if (result < 0)
                    throw new InvalidOperationException($"Failed to read LOD data. Error code: {result}");

                // Read header info
                short standard = 0, towerType = 0;
                // Standard and tower type come back as shorts through ref parameters. If the
                // native call leaves them untouched they stay 0, and they are later cast to
                // StandardType and TowerType for their display names.
                LodRWNative.ReadStdTT(ref standard, ref towerType);

                float latitude = 0f, longitude = 0f;
                // Latitude and longitude are read as floats and copied into the metadata
                // unchanged.
                LodRWNative.ReadlatitLongit(ref latitude, ref longitude);

                // For a StringBuilder passed through P/Invoke, its capacity sets the size of the
                // buffer the native side writes into, here 80 characters for the title.
                var title = new System.Text.StringBuilder(80);
                LodRWNative.ReadProjectTitle(title);

                // A buffer of capacity 2 for the units code, filled the same way as the title
                // buffer.
                var unitsCode = new System.Text.StringBuilder(2);
                LodRWNative.ReadUnits(unitsCode);

                // Read file version
                int fileVersion = 0;
                // The version is read as an int and returned as its decimal text, so 7 becomes
                // "7".
                LodRWNative.ReadFileVersion(ref fileVersion);

                // LastModified comes from the file system's last write time, not from data stored
                // inside the file, and Standard and TowerType are display names rather than codes.
                return new ProjectMetadata
                {
                    Title = title.ToString(),
                    Standard = StandardHelper.GetDisplayName((StandardType)standard),
                    LastModified = File.GetLastWriteTime(filePath),
                    TowerCount = 1, // One tower per project
                    TowerType = TowerTypeHelper.GetDisplayName((TowerType)towerType),
                    Longitude = longitude,
                    Latitude = latitude,
                    FileVersion = fileVersion.ToString()
                };
            }
            finally
            {
                // Reached after the header reads and after any exception thrown by createCLodRW,
                // ReadLod or the check messages.
                LodRWNative.DeleteObj();
            }
        }

        /// <summary>
        /// Checks if a file is a valid project file
        /// </summary>
        public bool IsValidProjectFile(string filePath)
        {
            // A missing file returns false at once, so the native layer is never invoked for it.
            if (!File.Exists(filePath))
                return false;

            try
            {
                // Validity here means only that createCLodRW accepts the file; ReadLod is not
                // called, so the records themselves are not read. This call passes
                // GetProgramDataPath and true for IsPanelTower, where Load and GetMetadata pass
                // GetProgramDataCalbezoPath and false.
                int result = LodRWNative.createCLodRW(
                    filePath,
                    WindowsEnvironmentPath.GetProgramDataPath(),
                    LanneniaPaths.Instance.TxLineDbPath + @"\",
                    LanneniaPaths.Instance.GuyDbPath + @"\",
                    WindowsEnvironmentPath.GetAppPath(),
                    "I",
                    true, // UseAttachLength
                    1, // SectionGROUTColor
                    1, // CassetteFormat
                    true, // VerticalAxisCassette
                    "I", // TaperOptionalMount
                    true, // IsPanelTower
                    true); // MastSaveColumnNumber

                // Any non-negative code counts as valid: 0 gives true and -1 gives false.
                bool isValid = result >= 0;
                // DeleteObj is called whenever createCLodRW returned normally, whatever code it
                // produced, and before the result is returned.
                LodRWNative.DeleteObj();
                return isValid;
            }
            catch
            {
                // Any exception inside the try, from the path helpers, createCLodRW or DeleteObj,
                // becomes false instead of propagating. If the throw comes before the DeleteObj
                // above, that call is skipped.
                return false;
            }
        }

        #region Private Load Methods

        /// <summary>
        /// Loads project metadata from already-open LOD file (file must already be opened via ReadLod)
        /// </summary>
        private Project LoadProject(string filePath)
        {
            // Needs createCLodRW and ReadLod to have run, as Load does. Only the standard from
            // this read is used; the tower type is read again by LoadTower.
            short standardShort = 0, towerType = 0;
            LodRWNative.ReadStdTT(ref standardShort, ref towerType);

            var title = new System.Text.StringBuilder(80);
            LodRWNative.ReadProjectTitle(title);

            var unitsCode = new System.Text.StringBuilder(2);
            LodRWNative.ReadUnits(unitsCode);

            float towerAzimuth = 0f;
            // The tower azimuth is stored on the Project, not on the Tower, and
            // SaveProjectMetadata writes it back from there.
            LodRWNative.ReadTrueTowerAzim(ref towerAzimuth);

            var metaData = new MetaData();
            // MetaData is filled through a ref struct. The ?. on each of its fields below means a
            // null field gives a null property instead of an exception.
            LodRWNative.ReadMetaData(ref metaData);

            float latitude = 0f, longitude = 0f;
            LodRWNative.ReadlatitLongit(ref latitude, ref longitude);

            // Trim strips surrounding whitespace from each metadata text, so "  North site  "
            // becomes "North site". Units is not set in this initializer; Load fills it from
            // UnitsCode.
            return new Project
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                Title = title.ToString(),
                Standard = (StandardType)standardShort,
                UnitsCode = unitsCode.ToString(),
                TowerAzimuth = towerAzimuth,
                Location = metaData.location?.Trim(),
                Owner = metaData.owner?.Trim(),
                Fabricator = metaData.fabricator?.Trim(),
                Installer = metaData.installer?.Trim(),
                Client = metaData.client?.Trim(),
                Latitude = latitude,
                Longitude = longitude,
                Comment = metaData.comment?.Trim()
            };
        }

        /// <summary>
        /// Loads tower from already-open LOD file (file must already be opened via ReadLod)
        /// </summary>
        private Tower LoadTower()
        {
            // Every record collection is read regardless of tower type, so a loaded tower carries
            // both panel and pole lists, possibly empty. SaveTower later writes only the lists
            // that match the type.
            var tower = new Tower();

            // Read standard and tower type
            short standardShort = 0, towerType = 0;
            // The tower type comes from this second ReadStdTT and is stored as an int. SaveTower
            // compares it with 1 and 2 to choose between panel and pole output.
            LodRWNative.ReadStdTT(ref standardShort, ref towerType);
            tower.TowerType = (int)towerType;

            // Read appurtenance location format (Discrete App)
            int appLocationFormat = 0;
            // The format read here is stored as an int and written back by SaveTower through
            // WriteOtherMountingFormat after narrowing to short.
            LodRWNative.ReadOtherMountingFormat(ref appLocationFormat);
            tower.DiscreteAppurtenanceFormat = appLocationFormat;

            // Each Load* helper returns a new list built from one native collection, so a
            // collection whose size is zero leaves an empty list rather than null.
            tower.PanelGeometries = LoadPanelGeometries();
            tower.MastMaterials = LoadMastMaterials();
            // LoadMaterials and LoadMaterialProperties both take their loop bound from
            // G_MaterialSize.
            tower.Materials = LoadMaterials();
            tower.MaterialProperties = LoadMaterialProperties();
            tower.TowerComponents = LoadTowerComponents();

            // The Cartesian appurtenance lists are loaded even when the file uses the offset
            // format; LoadOffsetAppurtenances fills the offset lists on its own.
            tower.Ladders = LoadLadders();
            tower.Txlines = LoadTxLines();
            tower.TxLinesCluster = LoadTxLinesCluster();
            tower.DiscreteApps = LoadDiscreteApps();
            tower.MicrowaveAntennas = LoadMicrowaveAntennas();
            tower.Antennas = LoadAntennas();
            tower.AntennaMounts = LoadAntennaMounts();
            tower.PoleSections = LoadPoleSections();
            tower.PoleAssemblies = LoadPoleAssemblies();
            tower.PoleFlanges = LoadPoleFlanges();
            tower.FlangeGussets = LoadFlangeGussets();
            tower.HolesInShell = LoadHolesInShell();
            tower.Reinforcings = LoadReinforcings();
            tower.WeldLines = LoadWeldLines();
            tower.WeldGroups = LoadWeldGroups();
            tower.GuyCables = LoadGuyCables();
            tower.Outriggers = LoadOutriggers();
            tower.Shrouds = LoadShrouds();

            // Read offset format appurtenances if available
            LoadOffsetAppurtenances(tower);

            // By this point AppurtenanceLocationFormat is 0 or 1 and every offset list is
            // non-null, as set by LoadOffsetAppurtenances.
            return tower;
        }

        /// <summary>
        /// Reads ladder records by index from 0 to LaddersSize()-1. An index whose LaddersAt call
        /// returns a negative code is skipped silently, so the list can be shorter than the count,
        /// and a count of zero or less gives an empty list. The loaders below follow this same
        /// size-then-index pattern.
        /// </summary>
        private System.Collections.Generic.List<Ladder> LoadLadders()
        {
            var ladders = new System.Collections.Generic.List<Ladder>();
            int count = LodRWNative.LaddersSize();

            for (int i = 0; i < count; i++)
            {
                // A new struct for each index is passed by ref for the native side to fill, so no
                // field values carry over from the previous record.
                var nativeLadder = new NativeLadderGeometry();
                int result = LodRWNative.LaddersAt(i, ref nativeLadder);
                if (result >= 0)
                {
                    // MappingExtensions.ToModel has an overload for each native struct type, and
                    // the argument's type picks the one that builds a Ladder.
                    ladders.Add(MappingExtensions.ToModel(nativeLadder));
                }
            }

            return ladders;
        }

        /// <summary>
        /// Same pattern over the microwave antenna collection; indices that fail to read are
        /// dropped.
        /// </summary>
        private System.Collections.Generic.List<MicrowaveAntenna> LoadMicrowaveAntennas()
        {
            var microwaveAntennas = new System.Collections.Generic.List<MicrowaveAntenna>();
            int count = LodRWNative.MicrowaveAntennasSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMicrowaveAntenna = new NativeMicrowaveAntenna();
                int result = LodRWNative.MicrowaveAntennasAt(i, ref nativeMicrowaveAntenna);
                if (result >= 0)
                {
                    microwaveAntennas.Add(MappingExtensions.ToModel(nativeMicrowaveAntenna));
                }
            }

            return microwaveAntennas;
        }

        /// <summary>
        /// Panel geometries come from the native mast geometry collection through MastGeometrySize
        /// and MastGeometryAt.
        /// </summary>
        private System.Collections.Generic.List<PanelGeometry> LoadPanelGeometries()
        {
            var panels = new System.Collections.Generic.List<PanelGeometry>();
            int count = LodRWNative.MastGeometrySize();

            for (int i = 0; i < count; i++)
            {
                var nativePanel = new NativeMastGeometry();
                int result = LodRWNative.MastGeometryAt(i, ref nativePanel);
                if (result >= 0)
                {
                    panels.Add(MappingExtensions.ToModel(nativePanel));
                }
            }

            return panels;
        }

        /// <summary>
        /// MastMaterial models are built from NativePanelProperty records, so the native struct
        /// name and the model name differ here.
        /// </summary>
        private System.Collections.Generic.List<MastMaterial> LoadMastMaterials()
        {
            var panelProperties = new System.Collections.Generic.List<MastMaterial>();
            int count = LodRWNative.MastMaterialsSize();

            for (int i = 0; i < count; i++)
            {
                var nativeProperty = new NativePanelProperty();
                int result = LodRWNative.MastMaterialsAt(i, ref nativeProperty);
                if (result >= 0)
                {
                    panelProperties.Add(MappingExtensions.ToModel(nativeProperty));
                }
            }

            return panelProperties;
        }

        /// <summary>
        /// Reads one NativeG_MaterialType for each index below G_MaterialSize.
        /// </summary>
        private System.Collections.Generic.List<Material> LoadMaterials()
        {
            var materials = new System.Collections.Generic.List<Material>();
            int count = LodRWNative.G_MaterialSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMaterial = new NativeG_MaterialType();
                int result = LodRWNative.G_MaterialTypeAt(i, ref nativeMaterial);
                if (result >= 0)
                {
                    materials.Add(MappingExtensions.ToModel(nativeMaterial));
                }
            }

            return materials;
        }

        /// <summary>
        /// The loop bound is G_MaterialSize, the same count LoadMaterials uses; with a count of 3,
        /// properties are requested at indices 0, 1 and 2.
        /// </summary>
        private System.Collections.Generic.List<MaterialProperty> LoadMaterialProperties()
        {
            var materialProperties = new System.Collections.Generic.List<MaterialProperty>();
            int count = LodRWNative.G_MaterialSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMaterialProperty = new NativeG_MaterialProperty();
                int result = LodRWNative.G_MaterialPropertyAt(i, ref nativeMaterialProperty);
                if (result >= 0)
                {
                    materialProperties.Add(MappingExtensions.ToModel(nativeMaterialProperty));
                }
            }

            return materialProperties;
        }

        /// <summary>
        /// Tower components are read by index, and entries that fail to read are left out.
        /// </summary>
        private System.Collections.Generic.List<TowerComponent> LoadTowerComponents()
        {
            var towerComponents = new System.Collections.Generic.List<TowerComponent>();
            int count = LodRWNative.TowerComponentsSize();

            for (int i = 0; i < count; i++)
            {
                var nativeTowerComponent = new NativeTowerComponent();
                int result = LodRWNative.TowerComponentsAt(i, ref nativeTowerComponent);
                if (result >= 0)
                {
                    towerComponents.Add(MappingExtensions.ToModel(nativeTowerComponent));
                }
            }

            return towerComponents;
        }

        /// <summary>
        /// Cartesian transmission lines by index; the offset form is read separately by
        /// LoadTxLinesOffset.
        /// </summary>
        private System.Collections.Generic.List<TxLine> LoadTxLines()
        {
            var txlines = new System.Collections.Generic.List<TxLine>();
            int count = LodRWNative.TxLinesSize();

            for (int i = 0; i < count; i++)
            {
                var nativeTxLine = new NativeTxLine();
                int result = LodRWNative.TxLinesAt(i, ref nativeTxLine);
                if (result >= 0)
                {
                    txlines.Add(MappingExtensions.ToModel(nativeTxLine));
                }
            }

            return txlines;
        }

        /// <summary>
        /// Transmission line clusters are loaded here and are written back in both location
        /// formats.
        /// </summary>
        private System.Collections.Generic.List<TxLineCluster> LoadTxLinesCluster()
        {
            var txlinesCluster = new System.Collections.Generic.List<TxLineCluster>();
            int count = LodRWNative.TxLinesClusterSize();

            for (int i = 0; i < count; i++)
            {
                var nativeTxLineCluster = new NativeTxLineCluster();
                int result = LodRWNative.TxLinesClusterAt(i, ref nativeTxLineCluster);
                if (result >= 0)
                {
                    txlinesCluster.Add(MappingExtensions.ToModel(nativeTxLineCluster));
                }
            }

            return txlinesCluster;
        }

        /// <summary>
        /// Discrete appurtenances are stored natively as other mountings and are read here into
        /// NativeMount structs.
        /// </summary>
        private System.Collections.Generic.List<DiscreteApp> LoadDiscreteApps()
        {
            var apps = new System.Collections.Generic.List<DiscreteApp>();
            int count = LodRWNative.OtherMountingsSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMount = new NativeMount();
                int result = LodRWNative.OtherMountingsAt(i, ref nativeMount);
                if (result >= 0)
                {
                    apps.Add(MappingExtensions.ToModel(nativeMount));
                }
            }

            return apps;
        }

        /// <summary>
        /// The Antenna list is built from the native panel antenna collection.
        /// </summary>
        private System.Collections.Generic.List<Antenna> LoadAntennas()
        {
            var antennas = new System.Collections.Generic.List<Antenna>();
            int count = LodRWNative.PanelAntennasSize();

            for (int i = 0; i < count; i++)
            {
                var nativeAntenna = new NativeAntenna();
                int result = LodRWNative.PanelAntennasAt(i, ref nativeAntenna);
                if (result >= 0)
                {
                    antennas.Add(MappingExtensions.ToModel(nativeAntenna));
                }
            }

            return antennas;
        }

        /// <summary>
        /// Antenna mounts by index, skipping any whose AntennaMountsAt call returns a negative
        /// code.
        /// </summary>
        private System.Collections.Generic.List<AntennaMount> LoadAntennaMounts()
        {
            var mounts = new System.Collections.Generic.List<AntennaMount>();
            int count = LodRWNative.AntennaMountsSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMount = new NativeAntennaMount();
                int result = LodRWNative.AntennaMountsAt(i, ref nativeMount);
                if (result >= 0)
                {
                    mounts.Add(MappingExtensions.ToModel(nativeMount));
                }
            }

            return mounts;
        }

        // Load methods for pole-specific data
        private System.Collections.Generic.List<PoleSection> LoadPoleSections()
        {
            // Pole sections are loaded for every tower type; for a panel tower the list holds
            // whatever the native section count reports.
            var sections = new System.Collections.Generic.List<PoleSection>();
            int count = LodRWNative.PoleSectionSize();

            for (int i = 0; i < count; i++)
            {
                var nativeSection = new NativePoleSection();
                int result = LodRWNative.PoleSectionAt(i, ref nativeSection);
                if (result >= 0)
                {
                    sections.Add(MappingExtensions.ToModel(nativeSection));
                }
            }

            return sections;
        }

        /// <summary>
        /// Pole assemblies by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<PoleAssembly> LoadPoleAssemblies()
        {
            var assemblies = new System.Collections.Generic.List<PoleAssembly>();
            int count = LodRWNative.PoleAssemblySize();

            for (int i = 0; i < count; i++)
            {
                var nativeAssembly = new NativePoleAssembly();
                int result = LodRWNative.PoleAssemblyAt(i, ref nativeAssembly);
                if (result >= 0)
                {
                    assemblies.Add(MappingExtensions.ToModel(nativeAssembly));
                }
            }

            return assemblies;
        }

        /// <summary>
        /// Pole flanges by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<PoleFlange> LoadPoleFlanges()
        {
            var flanges = new System.Collections.Generic.List<PoleFlange>();
            int count = LodRWNative.PoleFlangeSize();

            for (int i = 0; i < count; i++)
            {
                var nativeFlange = new NativePoleFlange();
                int result = LodRWNative.PoleFlangeAt(i, ref nativeFlange);
                if (result >= 0)
                {
                    flanges.Add(MappingExtensions.ToModel(nativeFlange));
                }
            }

            return flanges;
        }

        /// <summary>
        /// Flange gussets by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<FlangeGusset> LoadFlangeGussets()
        {
            var gussets = new System.Collections.Generic.List<FlangeGusset>();
            int count = LodRWNative.FlangeGussetSize();

            for (int i = 0; i < count; i++)
            {
                var nativeGusset = new NativeFlangeGusset();
                int result = LodRWNative.FlangeGussetAt(i, ref nativeGusset);
                if (result >= 0)
                {
                    gussets.Add(MappingExtensions.ToModel(nativeGusset));
                }
            }

            return gussets;
        }

        /// <summary>
        /// Holes in the pole shell by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<HoleInShell> LoadHolesInShell()
        {
            var holes = new System.Collections.Generic.List<HoleInShell>();
            int count = LodRWNative.HoleInShellSize();

            for (int i = 0; i < count; i++)
            {
                var nativeHole = new NativeHoleInShell();
                int result = LodRWNative.HoleInShellAt(i, ref nativeHole);
                if (result >= 0)
                {
                    holes.Add(MappingExtensions.ToModel(nativeHole));
                }
            }

            return holes;
        }

        /// <summary>
        /// Reinforcing records by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<Reinforcing> LoadReinforcings()
        {
            var reinforcings = new System.Collections.Generic.List<Reinforcing>();
            int count = LodRWNative.ReinforcingSize();

            for (int i = 0; i < count; i++)
            {
                var nativeReinforcing = new NativeReinforcing();
                int result = LodRWNative.ReinforcingAt(i, ref nativeReinforcing);
                if (result >= 0)
                {
                    reinforcings.Add(MappingExtensions.ToModel(nativeReinforcing));
                }
            }

            return reinforcings;
        }

        /// <summary>
        /// Weld lines come from the G_WeldLines collection.
        /// </summary>
        private System.Collections.Generic.List<WeldLine> LoadWeldLines()
        {
            var weldLines = new System.Collections.Generic.List<WeldLine>();
            int count = LodRWNative.G_WeldLinesSize();

            for (int i = 0; i < count; i++)
            {
                var nativeWeldLine = new NativeG_WeldLines();
                int result = LodRWNative.G_WeldLinesAt(i, ref nativeWeldLine);
                if (result >= 0)
                {
                    weldLines.Add(MappingExtensions.ToModel(nativeWeldLine));
                }
            }

            return weldLines;
        }

        /// <summary>
        /// count is declared with var and takes the return type of G_WeldGroupSize; it bounds the
        /// loop like the int counts elsewhere.
        /// </summary>
        private System.Collections.Generic.List<WeldGroup> LoadWeldGroups()
        {
            var weldGroups = new System.Collections.Generic.List<WeldGroup>();
            var count = LodRWNative.G_WeldGroupSize();

            for (int i = 0; i < count; i++)
            {
                var nativeWeldGroup = new NativeG_WeldGroup();
                int result = LodRWNative.G_WeldGroupAt(i, ref nativeWeldGroup);
                if (result >= 0)
                {
                    weldGroups.Add(MappingExtensions.ToModel(nativeWeldGroup));
                }
            }

            return weldGroups;
        }

        // Load methods for guy and outrigger data
        private System.Collections.Generic.List<GuyCable> LoadGuyCables()
        {
            // Guy cables come from the native guy geometry collection.
            var guyCables = new System.Collections.Generic.List<GuyCable>();
            int count = LodRWNative.GuyGeometrySize();

            for (int i = 0; i < count; i++)
            {
                var nativeGuyCable = new NativeGuyCable();
                int result = LodRWNative.GuyGeometryAt(i, ref nativeGuyCable);
                if (result >= 0)
                {
                    guyCables.Add(MappingExtensions.ToModel(nativeGuyCable));
                }
            }

            return guyCables;
        }

        /// <summary>
        /// Outriggers come from the DesOutrigger collection; SaveTower writes them back only for
        /// tower types 1 and 2.
        /// </summary>
        private System.Collections.Generic.List<Outrigger> LoadOutriggers()
        {
            var outriggers = new System.Collections.Generic.List<Outrigger>();
            int count = LodRWNative.DesOutriggerSize();

            for (int i = 0; i < count; i++)
            {
                var nativeOutrigger = new NativeOutrigger();
                int result = LodRWNative.DesOutriggerAt(i, ref nativeOutrigger);
                if (result >= 0)
                {
                    outriggers.Add(MappingExtensions.ToModel(nativeOutrigger));
                }
            }

            return outriggers;
        }

        /// <summary>
        /// Shrouds by index, written back for every tower type.
        /// </summary>
        private System.Collections.Generic.List<Shroud> LoadShrouds()
        {
            var shrouds = new System.Collections.Generic.List<Shroud>();
            int count = LodRWNative.ShroudsSize();

            for (int i = 0; i < count; i++)
            {
                var nativeShroud = new NativeShroud();
                int result = LodRWNative.ShroudsAt(i, ref nativeShroud);
                if (result >= 0)
                {
                    shrouds.Add(MappingExtensions.ToModel(nativeShroud));
                }
            }

            return shrouds;
        }
        #endregion

        #region Private Save Methods

        /// <summary>
        /// Writes header values into the native object created by Save. Standard, units and tower
        /// type are not written here; Save passes them to createCLodRW instead.
        /// </summary>
        private void SaveProjectMetadata(Project project)
        {
            // SetDataValidate(true) is the first native call after the object is created, so it
            // comes before every write in this save.
            LodRWNative.SetDataValidate(true);

            // Write project metadata
            LodRWNative.WriteProjectTitle(project.Title ?? "Untitled");
            // Azimuth and coordinates are written exactly as stored on the project, with no range
            // checks in this method.
            LodRWNative.WriteTrueTowerAzim(project.TowerAzimuth);
            LodRWNative.WriteLatitLongit(project.Latitude, project.Longitude);

            // Null text fields become empty strings before the native call, and site and supplier
            // are always empty. Both date arguments get the current local date as year-month-day
            // text.
            LodRWNative.WriteMetaData(
                project.Location ?? "",
                "", // site
                project.Owner ?? "",
                project.Fabricator ?? "",
                project.Installer ?? "",
                project.Client ?? "",
                "", // supplier
                DateTime.Now.ToString("yyyy-MM-dd"),
                DateTime.Now.ToString("yyyy-MM-dd"),
                project.Comment ?? "");
        }

        /// <summary>
        /// Writes in a fixed order: mounting format, materials and properties, type-specific
        /// records, appurtenances, guys, then shrouds. Helpers that check a write code throw on the
        /// first negative one, leaving the records after it unwritten.
        /// </summary>
        private void SaveTower(Tower tower)
        {
            // Save appurtenance location format (Discrete App)
            LodRWNative.WriteOtherMountingFormat((short)tower.DiscreteAppurtenanceFormat);

            // Materials and their properties are written for every tower type, before the branch
            // below.
            SaveMaterials(tower.Materials);
            SaveMaterialProperties(tower.MaterialProperties);

            // A TowerType of 1 or 2 selects the panel branch, and any other value, such as 0 or 3,
            // writes the pole records instead. Lists that belong to the branch not taken are not
            // written even if they hold data.
            if (tower.TowerType == 2 || tower.TowerType == 1) // Panel or SectH tower
            {
                SavePanelGeometries(tower.PanelGeometries);
                SaveMastMaterials(tower.MastMaterials);
                SaveTowerComponents(tower.TowerComponents);
                // Outriggers are written only for panel towers.
                SaveOutriggers(tower.Outriggers);
            }
            else // Cylindrical pole
            {
                // Save pole-specific data
                SavePoleSections(tower.PoleSections);
                // Pole records are written in this order: sections, assemblies, flanges, gussets,
                // holes, reinforcing, weld lines, weld groups.
                SavePoleAssemblies(tower.PoleAssemblies);
                SavePoleFlanges(tower.PoleFlanges);
                SaveFlangeGussets(tower.FlangeGussets);
                SaveHolesInShell(tower.HolesInShell);
                SaveReinforcings(tower.Reinforcings);
                SaveWeldLines(tower.WeldLines);
                SaveWeldGroups(tower.WeldGroups);
            }

            // Appurtenances go out in Cartesian or offset form according to
            // AppurtenanceLocationFormat; guys and shrouds follow for every tower type.
            SaveAppurtenances(tower);
            SaveGuyCables(tower.GuyCables);
            SaveShrouds(tower.Shrouds);
        }

        /// <summary>
        /// Each panel becomes one WriteMastGeometry call. The type goes in twice, as its full text
        /// and as its first character; the bottom and top face widths are repeated as the last two
        /// arguments, and the ninth argument is always 0.
        /// </summary>
        private void SavePanelGeometries(System.Collections.Generic.List<PanelGeometry> panels)
        {
            foreach (var panel in panels)
            {
                int result = LodRWNative.WriteMastGeometry(
                    panel.ElevationTop, panel.ElevationBottom,
                    panel.FaceWidthBottom, panel.FaceWidthTop, panel.PanelHeight,
                    panel.Type.ToString(),
                    panel.NumberLegs, panel.SubDivide, 0,
                    panel.Type.ToString().Substring(0, 1),
                    panel.FaceWidthBottom, panel.FaceWidthTop);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write panel geometry. Error code: {result}");

                // A record's comment is written right after that record's own write call.
                WriteCommentForRecord(panel.CommentText, panel.IsCommentLine);
            }
        }

        /// <summary>
        /// Seven material IDs are passed first, then the seven matching reference values in the
        /// same member order: legs, diagonal, horizontal, internal bracing, sub-diagonal,
        /// sub-horizontal, gusset.
        /// </summary>
        private void SaveMastMaterials(System.Collections.Generic.List<MastMaterial> mastMaterials)
        {
            foreach (var mastMaterial in mastMaterials)
            {
                int result = LodRWNative.WriteMastMaterials(
                    mastMaterial.ElevationTop, mastMaterial.ElevationBottom,
                    mastMaterial.MaterialLegsID, mastMaterial.MaterialDiagonalID, mastMaterial.MaterialHorizontalID, mastMaterial.MaterialInternalBracingID, mastMaterial.MaterialSubDiagonalID, mastMaterial.MaterialSubHorizontalID, mastMaterial.MaterialGussetID,
                    mastMaterial.LegsRef, mastMaterial.DiagonalRef, mastMaterial.HorizontalRef, mastMaterial.InternalBracingRef, mastMaterial.SubDiagonalRef, mastMaterial.SubHorizontalRef, mastMaterial.GussetRef);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write mast materials. Error code: {result}");

                WriteCommentForRecord(mastMaterial.CommentText, mastMaterial.IsCommentLine);
            }
        }

        /// <summary>
        /// A null MaterialTypeCode is written as "L" and a NumberOfElements of 0 as 1, so a record
        /// with no code and 0 elements goes out as type L with one element. The last two arguments
        /// are always 0.
        /// </summary>
        private void SaveMaterials(System.Collections.Generic.List<Material> materials)
        {
            foreach (var material in materials)
            {
                int result = LodRWNative.G_WriteMaterialType(
                    material.ID, material.MaterialTypeCode ?? "L",
                    material.NumberOfElements != 0 ? material.NumberOfElements : 1, material.Orientation,
                    material.Height, material.Width, material.WebThickness, material.FlangeThickness,
                    material.CornerRadius, 0, 0);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write material type. Error code: {result}");

                WriteCommentForRecord(material.CommentText, material.IsCommentLine);
            }
        }

        /// <summary>
        /// Property values are passed straight through, and all properties are written after every
        /// material has been written by SaveMaterials.
        /// </summary>
        private void SaveMaterialProperties(System.Collections.Generic.List<MaterialProperty> properties)
        {
            foreach (var property in properties)
            {
                int result = LodRWNative.G_WriteMaterialProperty(
                    property.MaterialID, property.ElasticModulus, property.UnitWeight, property.Fu,
                    property.Fy, property.ThermalCoeff);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write material property. Error code: {result}");

                WriteCommentForRecord(property.CommentText, property.IsCommentLine);
            }
        }

        /// <summary>
        /// The null string IDs for flange, ends, crossover and splices are written as empty
        /// strings, so the native call never receives null for them.
        /// </summary>
        private void SaveTowerComponents(System.Collections.Generic.List<TowerComponent> components)
        {
            foreach (var component in components)
            {
                int result = LodRWNative.WriteTowerComponents(
                    component.ID, component.MaterialType, component.LengthOffset, component.LengthComp,
                    component.Flange ?? "", component.LeftEndID ?? "", component.CrossoverID ?? "", component.RightEndID ?? "",
                    component.StitchSpacing, component.LeftSpliceID ?? "", component.RightSpliceID ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write tower component. Error code: {result}");

                WriteCommentForRecord(component.CommentText, component.IsCommentLine);
            }
        }

        /// <summary>
        /// Writes Cartesian ladders and is called only when AppurtenanceLocationFormat is not 1.
        /// </summary>
        private void SaveLadders(System.Collections.Generic.List<Ladder> ladders)
        {
            foreach (var ladder in ladders)
            {
                int result = LodRWNative.WriteLadder(
                    ladder.ElevationBottom, ladder.ElevationTop, ladder.Width, ladder.Step,
                    ladder.DistanceBottom, ladder.AzimuthBottom, ladder.DistanceTop, ladder.AzimuthTop,
                    ladder.Orientation, ladder.MaterialRailID, ladder.MaterialRungID,
                    ladder.MaterialSafetyRailID);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write ladder. Error code: {result}");

                WriteCommentForRecord(ladder.CommentText, ladder.IsCommentLine);
            }
        }

        /// <summary>
        /// Count is narrowed to short for the native call, a null Type becomes an empty string, and
        /// the final argument is always 1.
        /// </summary>
        private void SaveTxLines(System.Collections.Generic.List<TxLine> txlines)
        {
            foreach (var txline in txlines)
            {
                LodRWNative.WriteTxLine(
                    txline.Type ?? "", txline.ElevationBottom, txline.ElevationTop, (short)txline.Count,
                    txline.DistanceBottom, txline.AzimuthBottom, txline.DistanceTop, txline.AzimuthTop,
                    txline.Orientation, txline.SpacingCC, 1);

                WriteCommentForRecord(txline.CommentText, txline.IsCommentLine);
            }
        }

        /// <summary>
        /// Clusters are written after the appurtenances in both formats, because SaveAppurtenances
        /// calls this outside its format branch.
        /// </summary>
        private void SaveTxLinesCluster(System.Collections.Generic.List<TxLineCluster> txlinesCluster)
        {
            foreach (var cluster in txlinesCluster)
            {
                int result = LodRWNative.WriteTxLineCluster(
                    cluster.Id, cluster.Type ?? "",
                    cluster.CircularNumberOfLines, cluster.CircularRadius,
                    cluster.RectNormNumberOfLines, cluster.RectNormSpacing,
                    cluster.RectTangentialNumberOfLines, cluster.RectTangentialSpacing);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write TxLineCluster. Error code: {result}");

                WriteCommentForRecord(cluster.CommentText, cluster.IsCommentLine);
            }
        }

        /// <summary>
        /// Cartesian discrete appurtenances are written as other mountings, mirroring how
        /// LoadDiscreteApps reads them.
        /// </summary>
        private void SaveDiscreteApps(System.Collections.Generic.List<DiscreteApp> apps)
        {
            foreach (var app in apps)
            {
                // Convert MaterialIDString to number (only for Spherical and Cylindrical)
                int materialIdNumber = 0;
                // Numeric text becomes the material number, so "12" gives 12; null, empty or
                // non-numeric text such as "A5" leaves it at 0. The unparsed text is still passed
                // as the last argument.
                if (int.TryParse(app.MaterialIDString, out int parsedId))
                {
                    materialIdNumber = parsedId;
                }

                // Elevation, azimuth and distance are passed twice, the second time in the order
                // elevation, azimuth, distance. The count argument is fixed at 1, the next short
                // at 0 and the value after it at 2.
                int result = LodRWNative.WriteOtherMounting(
                    app.Elevation, materialIdNumber, 1, app.Length, app.LocationDistance, app.LocationAzimuth,
                    app.OrientationHorizontal, app.OrientationVertical, (short)app.GroupID, (short)0, 2,
                    app.Elevation, app.LocationAzimuth, app.LocationDistance, app.OrientationRoll,
                    0, 0, 0, // XC, YC, ZC
                    app.Ka, app.MaterialIDString ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write discrete app. Error code: {result}");

                WriteCommentForRecord(app.CommentText, app.IsCommentLine);
            }
        }

        private void SaveMicrowaveAntennas(System.Collections.Generic.List<MicrowaveAntenna> antennas)
        {
            foreach (var antenna in antennas)
            {
                // The type is forced to exactly six characters: "AB" becomes "AB" plus four
                // spaces, "ABCDEFGH" becomes "ABCDEF", and null becomes six spaces. Padding first
                // means Substring(0, 6) never runs past the end.
                var typePadded = (antenna.Type ?? "").PadRight(6).Substring(0, 6);

                int result = LodRWNative.WriteAntenna(
                    typePadded, antenna.Elevation, antenna.Azimuth, antenna.Size,
                    antenna.LocationDistance, antenna.LocationAzimuth, antenna.Shielding);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write Microwave Antenna. Error code: {result}");

                WriteCommentForRecord(antenna.CommentText, antenna.IsCommentLine);
            }
        }

        /// <summary>
        /// Panel antennas are passed field by field, with a null Name replaced by an empty string.
        /// </summary>
        private void SaveAntennas(System.Collections.Generic.List<Antenna> antennas)
        {
            foreach (var antenna in antennas)
            {
                int result = LodRWNative.WritePanelAntenna(
                    antenna.Elevation, antenna.Distance, antenna.Azimuth,
                    antenna.OrientationHorizontal, antenna.OrientationVertical, antenna.OrientationRoll,
                    antenna.GroupID, antenna.AntennaID, antenna.MountID, antenna.MountElementID,
                    antenna.Ka, antenna.Name ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write antenna. Error code: {result}");

                WriteCommentForRecord(antenna.CommentText, antenna.IsCommentLine);
            }
        }

        /// <summary>
        /// Uses DAGroupID in the position where SaveAntennas passes GroupID.
        /// </summary>
        private void SaveAntennaMounts(System.Collections.Generic.List<AntennaMount> mounts)
        {
            foreach (var mount in mounts)
            {
                int result = LodRWNative.WriteAntennaMount(
                    mount.Elevation, mount.Distance, mount.Azimuth, mount.OrientationHorizontal, mount.OrientationVertical,
                    mount.OrientationRoll, mount.DAGroupID, mount.AntennaID, mount.MountID, mount.MountElementID,
                    mount.Ka, mount.Name ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write antenna mount. Error code: {result}");

                WriteCommentForRecord(mount.CommentText, mount.IsCommentLine);
            }
        }

        /// <summary>
        /// The last three arguments are always 0, and a null GuyType becomes an empty string.
        /// </summary>
        private void SaveGuyCables(System.Collections.Generic.List<GuyCable> guyCables)
        {
            foreach (var guy in guyCables)
            {
                int result = LodRWNative.WriteGuy(
                    guy.Elevation, guy.GuyAzimuth, guy.GuyType ?? "", guy.GuyDiameter,
                    guy.GuyHeight, guy.AnchorRadius, guy.AttachRadius, guy.AttachAzimuth,
                    guy.InitialTension, 0, 0, 0);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write guy cable. Error code: {result}");

                WriteCommentForRecord(guy.CommentText, guy.IsCommentLine);
            }
        }

        /// <summary>
        /// Each outrigger passes its guy, upper and lower elevations, then its two material IDs and
        /// its type.
        /// </summary>
        private void SaveOutriggers(System.Collections.Generic.List<Outrigger> outriggers)
        {
            foreach (var outrigger in outriggers)
            {
                int result = LodRWNative.WriteDesOutrigger(
                    outrigger.GuyElevation, outrigger.UpperElevation, outrigger.LowerElevation,
                    outrigger.UpperMaterialID, outrigger.LowerMaterialID, outrigger.Type);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write outrigger. Error code: {result}");

                WriteCommentForRecord(outrigger.CommentText, outrigger.IsCommentLine);
            }
        }

        /// <summary>
        /// Shroud fields are passed straight through, one WriteShroud call per shroud.
        /// </summary>
        private void SaveShrouds(System.Collections.Generic.List<Shroud> shrouds)
        {
            foreach (var shroud in shrouds)
            {
                int result = LodRWNative.WriteShroud(
                    shroud.ElevationBottom, shroud.ElevationTop, shroud.MaterialID,
                    shroud.Sides, shroud.Diameter, shroud.Thickness, shroud.Orientation, shroud.DragFactor);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write shroud. Error code: {result}");

                WriteCommentForRecord(shroud.CommentText, shroud.IsCommentLine);
            }
        }

        // Save methods for pole-specific data
        private void SavePoleSections(System.Collections.Generic.List<PoleSection> sections)
        {
            // A null SectionName becomes an empty string; the other section fields pass through
            // unchanged.
            foreach (var section in sections)
            {
                int result = LodRWNative.WritePoleSection(
                    section.SectionName ?? "", section.CrossSides, section.Length,
                    section.DiameterBottom, section.DiameterTop, section.BendRadius, section.ID, section.FlangeTypeBottom,
                    section.FlangeTypeTop, section.FlangeWeldTypeBottom, section.FlangeWeldTypeTop);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write pole section. Error code: {result}");

                WriteCommentForRecord(section.CommentText, section.IsCommentLine);
            }
        }

        private void SavePoleAssemblies(System.Collections.Generic.List<PoleAssembly> assemblies)
        {
            // A null SectionName or BoltType becomes an empty string before the native write.
            foreach (var assembly in assemblies)
            {
                int result = LodRWNative.WritePoleAssembly(
                    assembly.SectionName ?? "", assembly.ElevationBase, assembly.BoltNumber,
                    assembly.BoltType ?? "", assembly.BoltDiameter, assembly.BoltStrength,
                    assembly.Threads, assembly.TensileArea);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write pole assembly. Error code: {result}");

                WriteCommentForRecord(assembly.CommentText, assembly.IsCommentLine);
            }
        }

        private void SavePoleFlanges(System.Collections.Generic.List<PoleFlange> flanges)
        {
            // Each flange passes its geometry, bolt pattern and gusset layout in a single
            // WriteFlangeGusset-free call, one per flange.
            foreach (var flange in flanges)
            {
                int result = LodRWNative.WritePoleFlange(
                    flange.ID, flange.OuterDiameter, flange.InnerDiameter,
                    flange.Thickness, flange.Recess, flange.MaterialType,
                    flange.BoltNumber, flange.HoleDiameter, flange.Radius, flange.StartAzimuth,
                    flange.GussetID, flange.GussetNumber, flange.GussetStartAzimuth);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write pole flange. Error code: {result}");

                WriteCommentForRecord(flange.CommentText, flange.IsCommentLine);
            }
        }

        private void SaveFlangeGussets(System.Collections.Generic.List<FlangeGusset> gussets)
        {
            // Gusset copes, welds and material type are passed in one call per gusset.
            foreach (var gusset in gussets)
            {
                int result = LodRWNative.WriteFlangeGusset(
                    gusset.GussetID, gusset.CopesTopHorizontal, gusset.CopesTopVertical,
                    gusset.CopesBottomHorizontal, gusset.CopesBottomVertical, gusset.WeldsPole,
                    gusset.WeldsFlange, gusset.MaterialType);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write flange gusset. Error code: {result}");

                WriteCommentForRecord(gusset.CommentText, gusset.IsCommentLine);
            }
        }

        private void SaveHolesInShell(System.Collections.Generic.List<HoleInShell> holes)
        {
            // Holes pass their section name, with null replaced by an empty string, then position,
            // size, shape, radius and ID.
            foreach (var hole in holes)
            {
                int result = LodRWNative.WriteHoleInShell(
                    hole.SectionName ?? "", hole.Distance, hole.Azimuth, hole.Width,
                    hole.Height, hole.Shape, hole.Radius, hole.ID);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write hole in shell. Error code: {result}");

                WriteCommentForRecord(hole.CommentText, hole.IsCommentLine);
            }
        }

        private void SaveReinforcings(System.Collections.Generic.List<Reinforcing> reinforcings)
        {
            // Vertical and horizontal reinforcing values are passed as two groups of material,
            // weld, normal and tangential.
            foreach (var reinforcing in reinforcings)
            {
                int result = LodRWNative.WriteReinforcing(
                    reinforcing.ID, reinforcing.VerticalMaterial, reinforcing.VerticalWeld,
                    reinforcing.VerticalNormal, reinforcing.VerticalTangential, reinforcing.HorizontalMaterial,
                    reinforcing.HorizontalWeld, reinforcing.HorizontalNormal, reinforcing.HorizontalTangential);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write reinforcing. Error code: {result}");

                WriteCommentForRecord(reinforcing.CommentText, reinforcing.IsCommentLine);
            }
        }

        private void SaveWeldLines(System.Collections.Generic.List<WeldLine> weldLines)
        {
            // A null weld line Type becomes an empty string before the write.
            foreach (var weldLine in weldLines)
            {
                int result = LodRWNative.G_WriteWeldLines(
                    weldLine.ID, weldLine.Type ?? "", weldLine.Size, weldLine.Length,
                    weldLine.Pitch, weldLine.Strength);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write weld line. Error code: {result}");

                WriteCommentForRecord(weldLine.CommentText, weldLine.IsCommentLine);
            }
        }

        private void SaveWeldGroups(System.Collections.Generic.List<WeldGroup> weldGroups)
        {
            // Each weld group is written with its group and line IDs, placement, weld sides and
            // bracket values.
            foreach (var weldGroup in weldGroups)
            {
                int result = LodRWNative.G_WriteWeldGroup(
                    weldGroup.GroupID, weldGroup.LineID, weldGroup.GageDistance, weldGroup.EndDistance,
                    weldGroup.Rotation, weldGroup.Length, weldGroup.NearSide, weldGroup.FarSide,
                    weldGroup.Around, weldGroup.BracketMaterialID, weldGroup.BracketWeldBottom,
                    weldGroup.BracketWeldTop);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write weld group. Error code: {result}");

                WriteCommentForRecord(weldGroup.CommentText, weldGroup.IsCommentLine);
            }
        }

        /// <summary>
        /// Helper method to write comment before a record:
        /// 1. Always write WriteComment() with comment text (empty if no comment)
        /// 2. If IsCommentLine = "Y", call WriteRecordComment()
        /// </summary>
        private void WriteCommentForRecord(string commentText, string isCommentLine)
        {
            // WriteComment runs for every record, with an empty string when there is no comment
            // text, so each record is followed by exactly one comment write.
            LodRWNative.WriteComment(commentText ?? "");
            // The comparison is exact and case-sensitive: only "Y" triggers WriteRecordComment,
            // while "y", "N", empty or null do not.
            if (isCommentLine == "Y")
            {
                LodRWNative.WriteRecordComment();
            }
        }

        /// <summary>
        /// Turns the enum member name into text by swapping underscores for hyphens, so a member
        /// named A_B becomes "A-B". A value with no named member gives its number as text.
        /// </summary>
        private string GetStandardDisplayName(int standard)
        {
            // Convert numeric standard code to display name
            return ((StandardType)standard).ToString().Replace("_", "-");
        }

        /// <summary>
        /// Checks if offset format data is present in the loaded LOD file
        /// </summary>
        private bool HasOffsetData()
        {
            // True as soon as any of the six offset collections reports a positive size. Because
            // || stops at the first positive size, later size calls may be skipped. ReadLod must
            // already have run.
            return LodRWNative.LaddersOffSize() > 0 ||
                   LodRWNative.TxLinesOffSize() > 0 ||
                   LodRWNative.OtherMountingsOffSize() > 0 ||
                   LodRWNative.MicrowaveAntennasOffSize() > 0 ||
                   LodRWNative.PanelAntennasOffSize() > 0 ||
                   LodRWNative.AntennaMountsOffSize() > 0;
        }

        /// <summary>
        /// Loads offset format appurtenances if present in the file
        /// </summary>
        private void LoadOffsetAppurtenances(Tower tower)
        {
            // The format is decided from the file's content: any offset record sets 1 and none
            // sets 0. SaveAppurtenances later uses this value to choose which lists to write.
            if (HasOffsetData())
            {
                // Only the offset lists are loaded here; LoadTower has already filled the
                // Cartesian lists.
                tower.AppurtenanceLocationFormat = 1; // Offset Format

                // Load offset format appurtenances from the file
                tower.LaddersOffset = LoadLaddersOffset();
                tower.TxLinesOffset = LoadTxLinesOffset();
                tower.DiscreteAppsOffset = LoadDiscreteAppsOffset();
                tower.MicrowaveAntennasOffset = LoadMicrowaveAntennasOffset();
                tower.AntennasOffset = LoadAntennasOffset();
                tower.AntennaMountsOffset = LoadAntennaMountsOffset();
            }
            else
            {
                // Empty lists rather than null let SaveAppurtenances iterate the offset lists
                // without null checks if the format is later set to 1.
                tower.AppurtenanceLocationFormat = 0; // Cartesian Format
                tower.LaddersOffset = new System.Collections.Generic.List<LadderOffset>();
                tower.TxLinesOffset = new System.Collections.Generic.List<TxLineOffset>();
                tower.DiscreteAppsOffset = new System.Collections.Generic.List<DiscreteAppOffset>();
                tower.MicrowaveAntennasOffset = new System.Collections.Generic.List<MicrowaveAntennaOffset>();
                tower.AntennasOffset = new System.Collections.Generic.List<AntennaOffset>();
                tower.AntennaMountsOffset = new System.Collections.Generic.List<AntennaMountOffset>();
            }
        }

        /// <summary>
        /// Saves appurtenances based on current format setting
        /// </summary>
        private void SaveAppurtenances(Tower tower)
        {
            // Exactly 1 selects the offset writers, and 0 or any other value writes the Cartesian
            // lists.
            if (tower.AppurtenanceLocationFormat == 1) // Offset Format
            {
                SaveLaddersOffset(tower.LaddersOffset);
                SaveTxLinesOffset(tower.TxLinesOffset);
                SaveDiscreteAppsOffset(tower.DiscreteAppsOffset);
                SaveMicrowaveAntennasOffset(tower.MicrowaveAntennasOffset);
                SaveAntennasOffset(tower.AntennasOffset);
                SaveAntennaMountsOffset(tower.AntennaMountsOffset);
            }
            else // Cartesian Format (Default)
            {
                // The Cartesian writers run in this order: ladders, tx lines, discrete apps,
                // microwave antennas, antennas, mounts.
                SaveLadders(tower.Ladders);
                SaveTxLines(tower.Txlines);
                SaveDiscreteApps(tower.DiscreteApps);
                SaveMicrowaveAntennas(tower.MicrowaveAntennas);
                SaveAntennas(tower.Antennas);
                SaveAntennaMounts(tower.AntennaMounts);
            }
            // Tx line clusters have only one form, so they are written in both formats.
            SaveTxLinesCluster(tower.TxLinesCluster);
        }

        /// <summary>
        /// Same size-then-index pattern as the Cartesian loaders, using LaddersOffSize and
        /// LaddersOffAt; failed indices are skipped.
        /// </summary>
        private System.Collections.Generic.List<LadderOffset> LoadLaddersOffset()
        {
            var ladders = new System.Collections.Generic.List<LadderOffset>();
            int count = LodRWNative.LaddersOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeLadder = new NativeLadderGeometryOffset();
                int result = LodRWNative.LaddersOffAt(i, ref nativeLadder);
                if (result >= 0)
                    ladders.Add(MappingExtensions.ToModel(nativeLadder));
            }
            return ladders;
        }

        /// <summary>
        /// Offset tx lines by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<TxLineOffset> LoadTxLinesOffset()
        {
            var txlines = new System.Collections.Generic.List<TxLineOffset>();
            int count = LodRWNative.TxLinesOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeTxLine = new NativeTxLineOffset();
                int result = LodRWNative.TxLinesOffAt(i, ref nativeTxLine);
                if (result >= 0)
                    txlines.Add(MappingExtensions.ToModel(nativeTxLine));
            }
            return txlines;
        }

        /// <summary>
        /// Offset discrete apps are read from the OtherMountingsOff collection.
        /// </summary>
        private System.Collections.Generic.List<DiscreteAppOffset> LoadDiscreteAppsOffset()
        {
            var apps = new System.Collections.Generic.List<DiscreteAppOffset>();
            int count = LodRWNative.OtherMountingsOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeApp = new NativeDiscreteAppOffset();
                int result = LodRWNative.OtherMountingsOffAt(i, ref nativeApp);
                if (result >= 0)
                    apps.Add(MappingExtensions.ToModel(nativeApp));
            }
            return apps;
        }

        /// <summary>
        /// Offset microwave antennas by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<MicrowaveAntennaOffset> LoadMicrowaveAntennasOffset()
        {
            var antennas = new System.Collections.Generic.List<MicrowaveAntennaOffset>();
            int count = LodRWNative.MicrowaveAntennasOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeAntenna = new NativeMicrowaveAntennaOffset();
                int result = LodRWNative.MicrowaveAntennasOffAt(i, ref nativeAntenna);
                if (result >= 0)
                    antennas.Add(MappingExtensions.ToModel(nativeAntenna));
            }
            return antennas;
        }

        /// <summary>
        /// Offset antennas come from the PanelAntennasOff collection.
        /// </summary>
        private System.Collections.Generic.List<AntennaOffset> LoadAntennasOffset()
        {
            var antennas = new System.Collections.Generic.List<AntennaOffset>();
            int count = LodRWNative.PanelAntennasOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeAntenna = new NativeAntennaOffset();
                int result = LodRWNative.PanelAntennasOffAt(i, ref nativeAntenna);
                if (result >= 0)
                    antennas.Add(MappingExtensions.ToModel(nativeAntenna));
            }
            return antennas;
        }

        /// <summary>
        /// Offset antenna mounts by index, with failed reads skipped.
        /// </summary>
        private System.Collections.Generic.List<AntennaMountOffset> LoadAntennaMountsOffset()
        {
            var mounts = new System.Collections.Generic.List<AntennaMountOffset>();
            int count = LodRWNative.AntennaMountsOffSize();

            for (int i = 0; i < count; i++)
            {
                var nativeMount = new NativeAntennaMountOffset();
                int result = LodRWNative.AntennaMountsOffAt(i, ref nativeMount);
                if (result >= 0)
                    mounts.Add(MappingExtensions.ToModel(nativeMount));
            }
            return mounts;
        }

        // Save methods for offset format appurtenances
        private void SaveLaddersOffset(System.Collections.Generic.List<LadderOffset> ladders)
        {
            // Offset ladders carry a group, a single elevation and face and leg azimuth-offset
            // pairs instead of bottom and top distance and azimuth.
            foreach (var ladder in ladders)
            {
                int result = LodRWNative.WriteLadderOffset(
                    ladder.Group, ladder.Elevation, ladder.Width, ladder.Step,
                    ladder.FaceAzimuth, ladder.FaceOffset, ladder.LegAzimuth, ladder.LegOffset,
                    ladder.Orientation, ladder.MaterialRailID, ladder.MaterialRungID, ladder.MaterialSafetyRailID);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write ladder offset. Error code: {result}");

                WriteCommentForRecord(ladder.CommentText, ladder.IsCommentLine);
            }
        }

        private void SaveTxLinesOffset(System.Collections.Generic.List<TxLineOffset> txlines)
        {
            // Count is passed without conversion here, unlike SaveTxLines, which narrows it to
            // short; a weight multiplier and group are also passed.
            foreach (var txline in txlines)
            {
                int result = LodRWNative.WriteTxLineOffset(
                    txline.Type ?? "", txline.Elevation, txline.SpacingCC, txline.Count,
                    txline.WeightMultiplier, txline.FaceAzimuth, txline.FaceOffset,
                    txline.LegAzimuth, txline.LegOffset, txline.Orientation, txline.Group);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write TxLine offset. Error code: {result}");

                WriteCommentForRecord(txline.CommentText, txline.IsCommentLine);
            }
        }

        private void SaveDiscreteAppsOffset(System.Collections.Generic.List<DiscreteAppOffset> apps)
        {
            // Member type and number of members are passed as stored, unlike SaveDiscreteApps,
            // which derives a number from MaterialIDString and fixes the count at 1.
            foreach (var app in apps)
            {
                int result = LodRWNative.WriteDiscreAppOffset(
                    app.Elevation, app.MemberType, app.NumberMembers, app.Length,
                    app.FaceAzimuth, app.FaceOffset, app.LegAzimuth, app.LegOffset,
                    app.OrientationHorizontal, app.OrientationVertical, app.GroupID, app.OrientationRoll,
                    app.Ka, app.MaterialIDString ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write discrete app offset. Error code: {result}");

                WriteCommentForRecord(app.CommentText, app.IsCommentLine);
            }
        }

        private void SaveMicrowaveAntennasOffset(System.Collections.Generic.List<MicrowaveAntennaOffset> antennas)
        {
            // Type is passed as is, with only null replaced by an empty string; unlike
            // SaveMicrowaveAntennas it is not padded or cut to six characters.
            foreach (var antenna in antennas)
            {
                int result = LodRWNative.WriteMicrowaveAntennaOffset(
                    antenna.Type ?? "", antenna.Elevation, antenna.Azimuth, antenna.Size,
                    antenna.FaceAzimuth, antenna.FaceOffset, antenna.LegAzimuth, antenna.LegOffset,
                    antenna.Shielding);

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write microwave antenna offset. Error code: {result}");

                WriteCommentForRecord(antenna.CommentText, antenna.IsCommentLine);
            }
        }

        private void SaveAntennasOffset(System.Collections.Generic.List<AntennaOffset> antennas)
        {
            // No group ID is passed here, unlike SaveAntennas.
            foreach (var antenna in antennas)
            {
                int result = LodRWNative.WritePanelAntennaOffset(
                    antenna.Elevation, antenna.FaceAzimuth, antenna.FaceOffset, antenna.LegAzimuth,
                    antenna.LegOffset, antenna.OrientationHorizontal, antenna.OrientationVertical, antenna.OrientationRoll,
                    antenna.AntennaID, antenna.MountID, antenna.MountElementID,
                    antenna.Ka, antenna.Name ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write antenna offset. Error code: {result}");

                WriteCommentForRecord(antenna.CommentText, antenna.IsCommentLine);
            }
        }

        private void SaveAntennaMountsOffset(System.Collections.Generic.List<AntennaMountOffset> mounts)
        {
            // Offset mounts pass face and leg offsets in place of the Cartesian distance and
            // azimuth and carry no group ID, unlike SaveAntennaMounts.
            foreach (var mount in mounts)
            {
                int result = LodRWNative.WriteAntennaMountOffset(
                    mount.Elevation, mount.FaceAzimuth, mount.FaceOffset, mount.LegAzimuth, mount.LegOffset,
                    mount.OrientationHorizontal, mount.OrientationVertical, mount.OrientationRoll,
                    mount.AntennaID, mount.MountID, mount.MountElementID,
                    mount.Ka, mount.Name ?? "");

                if (result < 0)
                    throw new InvalidOperationException($"Failed to write antenna mount offset. Error code: {result}");

                WriteCommentForRecord(mount.CommentText, mount.IsCommentLine);
            }
        }
        #endregion
    }
}
