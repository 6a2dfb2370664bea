/*
 * Holds the SQL that builds one project's database file. It creates a key/value version table, a
 * single project row, towers under that project, and per-tower tables for materials, panels, mast
 * materials, ladders, transmission lines and discrete appurtenances. Each of these per-tower
 * tables links back to its tower with cascading deletes. The schema version lives both in a C#
 * constant and as a literal inside the script.
 */
namespace LANNENIA.DataAccess.SQLite
{
    /// <summary>
    /// Has no state or setup: both members are fixed values that can be read at any time.
    /// </summary>
    public static class DatabaseSchema
    {
        /// <summary>
        /// Meant to match the 'Version' row the script writes into DatabaseInfo. The script carries
        /// its own '1.0.0' literal rather than reading this constant, so a version bump must edit
        /// both places.
        /// </summary>
        public const string CurrentVersion = "1.0.0";

        /// <summary>
        /// Expression-bodied, so each read yields the same verbatim string, which holds many
        /// semicolon-separated statements that must be run as one batch. Every table and index uses
        /// IF NOT EXISTS, so rerunning it on an existing file keeps the data. The two INSERT OR
        /// REPLACE rows are rewritten on each run, so CreatedDate takes the latest run's time.
        /// Project accepts only ID 1, and Tower.ProjectID defaults to 1, so towers attach without
        /// naming it. SQLite applies the cascades only when foreign_keys is on for the connection.
        /// The columns that name a material carry no foreign key, so the database does not check
        /// them.
        /// </summary>
        public static string CreateTablesScript => @"
-- Metadata table for version tracking
CREATE TABLE IF NOT EXISTS DatabaseInfo (
    Key TEXT PRIMARY KEY,
    Value TEXT NOT NULL
);

INSERT OR REPLACE INTO DatabaseInfo (Key, Value) VALUES ('Version', '1.0.0');
INSERT OR REPLACE INTO DatabaseInfo (Key, Value) VALUES ('CreatedDate', datetime('now'));

-- Project table (always single row since one file = one project)
CREATE TABLE IF NOT EXISTS Project (
    ID INTEGER PRIMARY KEY CHECK (ID = 1), -- Enforce single row
    Name TEXT,
    Title TEXT,
    Standard INTEGER NOT NULL,
    UnitsCode TEXT NOT NULL DEFAULT 'I',
    Location TEXT,
    Owner TEXT,
    Fabricator TEXT,
    Installer TEXT,
    Client TEXT,
    Comment TEXT,
    CreatedDate TEXT DEFAULT (datetime('now')),
    ModifiedDate TEXT DEFAULT (datetime('now'))
);

-- Tower table
CREATE TABLE IF NOT EXISTS Tower (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectID INTEGER NOT NULL DEFAULT 1,
    TowerType INTEGER NOT NULL,
    FOREIGN KEY (ProjectID) REFERENCES Project(ID) ON DELETE CASCADE
);

-- Material table
CREATE TABLE IF NOT EXISTS Material (
    ID INTEGER PRIMARY KEY,
    TowerID INTEGER NOT NULL,
    Width REAL NOT NULL,
    Height REAL NOT NULL,
    Orientation REAL NOT NULL,
    WebThickness REAL NOT NULL,
    FlangeThickness REAL NOT NULL,
    CornerRadius REAL NOT NULL,
    MaterialTypeCode TEXT,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- MaterialProperty table
CREATE TABLE IF NOT EXISTS MaterialProperty (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    MaterialID INTEGER NOT NULL,
    ElasticModulus REAL NOT NULL,
    UnitWeight REAL NOT NULL,
    Fu REAL NOT NULL,
    Fy REAL NOT NULL,
    ThermalCoeff REAL NOT NULL,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- PanelGeometry table
CREATE TABLE IF NOT EXISTS PanelGeometry (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    Type TEXT NOT NULL,
    NumberLegs INTEGER NOT NULL,
    SubDivide INTEGER NOT NULL,
    ElevationBottom REAL NOT NULL,
    ElevationTop REAL NOT NULL,
    FaceWidthBottom REAL NOT NULL,
    FaceWidthTop REAL NOT NULL,
    PanelHeight REAL NOT NULL,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- MastMaterial table
CREATE TABLE IF NOT EXISTS MastMaterial (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    ElevationBottom REAL NOT NULL,
    ElevationTop REAL NOT NULL,
    MaterialLegsID INTEGER NOT NULL,
    MaterialDiagonalID INTEGER NOT NULL,
    MaterialHorizontalID INTEGER NOT NULL,
    MaterialInternalBracingID INTEGER NOT NULL,
    MaterialSubDiagonalID INTEGER NOT NULL,
    MaterialSubHorizontalID INTEGER NOT NULL,
    MaterialGussetID INTEGER NOT NULL,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- Ladder table
CREATE TABLE IF NOT EXISTS Ladder (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    ElevationBottom REAL NOT NULL,
    ElevationTop REAL NOT NULL,
    Width REAL NOT NULL,
    Step REAL NOT NULL,
    DistanceBottom REAL NOT NULL,
    AzimuthBottom REAL NOT NULL,
    DistanceTop REAL NOT NULL,
    AzimuthTop REAL NOT NULL,
    Orientation REAL NOT NULL,
    MaterialRungID INTEGER NOT NULL,
    MaterialRailID INTEGER NOT NULL,
    MaterialSafetyRailID INTEGER NOT NULL,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- Transmission Line table
CREATE TABLE IF NOT EXISTS TxLine (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    Type TEXT NOT NULL,
    ElevationBottom REAL NOT NULL,
    ElevationTop REAL NOT NULL,
    Count INTEGER NOT NULL,
    DistanceBottom REAL NOT NULL,
    AzimuthBottom REAL NOT NULL,
    DistanceTop REAL NOT NULL,
    AzimuthTop REAL NOT NULL,
    Orientation REAL NOT NULL,
    SpacingCC REAL NOT NULL,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- DiscreteApp table
CREATE TABLE IF NOT EXISTS DiscreteApp (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TowerID INTEGER NOT NULL,
    Elevation REAL NOT NULL,
    Length REAL NOT NULL,
    LocationAzimuth REAL NOT NULL,
    LocationDistance REAL NOT NULL,
    OrientationHorizontal REAL NOT NULL,
    OrientationVertical REAL NOT NULL,
    OrientationRoll REAL NOT NULL,
    Ka REAL NOT NULL,
    GroupID REAL NOT NULL,
    MaterialIDString TEXT,
    FOREIGN KEY (TowerID) REFERENCES Tower(ID) ON DELETE CASCADE
);

-- Indexes for performance
CREATE INDEX IF NOT EXISTS idx_tower_project ON Tower(ProjectID);
CREATE INDEX IF NOT EXISTS idx_material_tower ON Material(TowerID);
CREATE INDEX IF NOT EXISTS idx_materialprop_tower ON MaterialProperty(TowerID);
CREATE INDEX IF NOT EXISTS idx_panel_tower ON PanelGeometry(TowerID);
CREATE INDEX IF NOT EXISTS idx_mast_tower ON MastMaterial(TowerID);
CREATE INDEX IF NOT EXISTS idx_ladder_tower ON Ladder(TowerID);
CREATE INDEX IF NOT EXISTS idx_txline_tower ON TxLine(TowerID);
CREATE INDEX IF NOT EXISTS idx_discrete_tower ON DiscreteApp(TowerID);
";
    }
}
