/*
 * Holds everything that defines one tower: header codes and one list per kind of record, covering
 * panels, materials, appurtenances, their offset-placed variants, and pole, weld, guy and shroud
 * data. Records in different lists are tied together only by the matching ID fields they carry,
 * and the class itself does no lookup or checking.
 */
using System.Collections.Generic;

namespace LANNENIA.Core.Models
{
    public class Tower
    {
        /// <summary>
        /// Every list property is created empty here, so records can be added at once without null
        /// checks; the public setters can still replace a list with null or with a list shared
        /// elsewhere.
        /// </summary>
        public Tower()
        {
            PanelGeometries = new List<PanelGeometry>();
            Materials = new List<Material>();
            MastMaterials = new List<MastMaterial>();
            MaterialProperties = new List<MaterialProperty>();
            TowerComponents = new List<TowerComponent>();
            DiscreteApps = new List<DiscreteApp>();
            Ladders = new List<Ladder>();
            Txlines = new List<TxLine>();
            TxLinesCluster = new List<TxLineCluster>();
            Antennas = new List<Antenna>();
            AntennaMounts = new List<AntennaMount>();
            MicrowaveAntennas = new List<MicrowaveAntenna>();
            
            // The offset-placed lists are kept apart from the plain ones, so a record put in one
            // does not appear in the other.
            DiscreteAppsOffset = new List<DiscreteAppOffset>();
            LaddersOffset = new List<LadderOffset>();
            TxLinesOffset = new List<TxLineOffset>();
            AntennasOffset = new List<AntennaOffset>();
            AntennaMountsOffset = new List<AntennaMountOffset>();
            MicrowaveAntennasOffset = new List<MicrowaveAntennaOffset>();

            PoleSections = new List<PoleSection>();
            PoleAssemblies = new List<PoleAssembly>();
            PoleFlanges = new List<PoleFlange>();
            FlangeGussets = new List<FlangeGusset>();
            HolesInShell = new List<HoleInShell>();
            Reinforcings = new List<Reinforcing>();
            WeldLines = new List<WeldLine>();
            WeldGroups = new List<WeldGroup>();
            GuyCables = new List<GuyCable>();
            Outriggers = new List<Outrigger>();
            Shrouds = new List<Shroud>();
        }

        // Header
        public int TowerType { get; set; }
        /// <summary>
        /// DiscreteAppurtenanceFormat and AppurtenanceLocationFormat are plain ints with no range
        /// check, and this class does not use them to choose between the plain and offset lists.
        /// </summary>
        public int DiscreteAppurtenanceFormat { get; set; }
        public int AppurtenanceLocationFormat { get; set; }

        // Main Collections
        public List<PanelGeometry> PanelGeometries { get; set; }
        public List<MastMaterial> MastMaterials { get; set; }
        public List<Material> Materials { get; set; }
        public List<MaterialProperty> MaterialProperties { get; set; }
        public List<TowerComponent> TowerComponents { get; set; }
        public List<DiscreteApp> DiscreteApps { get; set; }
        public List<Ladder> Ladders { get; set; }
        /// <summary>
        /// This property is spelled Txlines while the others are TxLinesCluster and TxLinesOffset,
        /// so a search by name needs both spellings.
        /// </summary>
        public List<TxLine> Txlines { get; set; }
        public List<TxLineCluster> TxLinesCluster { get; set; }
        public List<MicrowaveAntenna> MicrowaveAntennas { get; set; }
        public List<Antenna> Antennas { get; set; }
        public List<AntennaMount> AntennaMounts { get; set; }

        // Offset Structures
        public List<LadderOffset> LaddersOffset { get; set; }
        public List<TxLineOffset> TxLinesOffset { get; set; }
        public List<DiscreteAppOffset> DiscreteAppsOffset { get; set; }
        public List<MicrowaveAntennaOffset> MicrowaveAntennasOffset { get; set; }
        public List<AntennaOffset> AntennasOffset { get; set; }
        public List<AntennaMountOffset> AntennaMountsOffset { get; set; }
        
        // Pole / Other Structures
        public List<PoleSection> PoleSections { get; set; }
        public List<PoleAssembly> PoleAssemblies { get; set; }
        public List<PoleFlange> PoleFlanges { get; set; }
        public List<FlangeGusset> FlangeGussets { get; set; }
        public List<HoleInShell> HolesInShell { get; set; }
        public List<Reinforcing> Reinforcings { get; set; }
        /// <summary>
        /// WeldGroup records carry a LineID and WeldLine records an ID, but the two lists are
        /// stored separately and are not matched here.
        /// </summary>
        public List<WeldLine> WeldLines { get; set; }
        public List<WeldGroup> WeldGroups { get; set; }
        public List<GuyCable> GuyCables { get; set; }
        public List<Outrigger> Outriggers { get; set; }
        public List<Shroud> Shrouds { get; set; }
    }
}
