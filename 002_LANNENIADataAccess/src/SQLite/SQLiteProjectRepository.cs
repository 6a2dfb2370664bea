/*
 * Persists a tower project to a single SQLite file and rebuilds it from one. Load and Save each
 * open their own connection through OpenConnection. Load reads the one Project row (ID 1) and then
 * every Tower row, and for each tower it issues seven child queries filtered by that tower's
 * database ID. Save empties the tables and reinserts the whole object graph inside one
 * transaction, then stamps ModifiedDate. Tower IDs are not carried on the model, so each Save
 * assigns fresh ones through last_insert_rowid and passes them down to the child inserts.
 * CreateNew writes the schema, and GetMetadata and IsValidProjectFile read a summary or probe a
 * file without building a Project.
 */
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using LANNENIA.DataAccess.Interfaces;
using LANNENIA.Common.Helpers;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LANNENIA.DataAccess.SQLite
{
    /// <summary>
    /// SQLite implementation of IProjectRepository
    /// Handles all project file I/O operations
    /// </summary>
    public class SQLiteProjectRepository : IProjectRepository
    {
        /// <summary>
        /// Rebuilds a Project from an existing file: the project row first, then its units, then
        /// every tower with all of its child lists. The File.Exists check matters because
        /// OpenConnection opens in ReadWriteCreate mode. Without the check, a missing path would be
        /// created as an empty database instead of being reported as missing.
        /// </summary>
        public Project Load(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"Project file not found: {filePath}");

            using (var connection = OpenConnection(filePath))
            {

                // Load project data
                var project = LoadProject(connection);
                // Units is not stored directly. It is derived from the text read from the
                // UnitsCode column, the reverse of the ToCode step in Save, so both mapper
                // directions must agree for a project to round-trip with the same units.
                project.Units = UnitSystemMapper.FromCode(project.UnitsCode);
                // Load towers
                var towers = LoadTowers(connection, project);
                project.Towers = towers;

                return project;
            }
        }

        /// <summary>
        /// Writes the whole project as a full overwrite. A missing file is first created with the
        /// schema; then, within one transaction, the tables are emptied and refilled from the
        /// object graph. If any step throws, the rollback restores the previous contents and the
        /// exception reaches the caller, so a failed save does not leave a half-written project.
        /// Save also changes project.UnitsCode as a side effect.
        /// </summary>
        public void Save(Project project, string filePath)
        {
            // Create or open database
            if (!File.Exists(filePath)) CreateNew(filePath);
            // When CreateNew ran just before, it has already closed its own connection, so this
            // opens a fresh one. An existing file is reused as it is, and its tables are expected
            // to match the column lists of the inserts below.
            using (var connection = OpenConnection(filePath))
            {
                // Everything from the deletes to the modified-date stamp runs in this one
                // transaction, so the file ends up holding either the old project or the complete
                // new one.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Clear existing data (for overwrite)
                        ClearAllData(connection);

                        // UnitsCode is refreshed from Units before the insert so that the stored
                        // code reflects the current enum value. For example, after units are
                        // switched on the model, a stale code left on the object would otherwise
                        // be written and reloaded.
                        project.UnitsCode = UnitSystemMapper.ToCode(project.Units);
                        // Save project
                        SaveProject(connection, project);

                        // Save all towers
                        foreach (var tower in project.Towers)
                        {
                            // Each tower insert yields a new row ID that SaveTower uses for all of
                            // that tower's child rows. Towers are inserted in list order into an
                            // emptied table, so their IDs rise with list position within a save.
                            SaveTower(connection, tower);
                        }

                        // Update modified date
                        UpdateModifiedDate(connection);

                        // Commit happens only after the modified date is stamped, so the timestamp
                        // is part of the same atomic write as the data.
                        transaction.Commit();
                    }
                    catch
                    {
                        // Rollback undoes the deletes as well as any partial inserts, so the file
                        // keeps its previous project. The bare throw rethrows the original
                        // exception with its stack trace intact.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Produces an empty project file that holds only the schema. Any existing file at the path
        /// is deleted first, then OpenConnection's ReadWriteCreate mode creates a new database file
        /// and the schema script runs on it. No Project row is inserted, so Load or GetMetadata on
        /// a freshly created file throws InvalidDataException until Save has written a project.
        /// </summary>
        public void CreateNew(string filePath)
        {
            // Delete if exists
            if (File.Exists(filePath)) File.Delete(filePath);

            using (var connection = OpenConnection(filePath))
            {
                // Create all tables
                using (var cmd = connection.CreateCommand())
                {
                    // The schema script may hold several statements; ExecuteNonQuery runs them in
                    // one call, the same multi-statement approach ClearAllData uses.
                    cmd.CommandText = DatabaseSchema.CreateTablesScript;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Checks only that a file exists at the path. It never opens the file, so unlike
        /// IsValidProjectFile it says nothing about whether the file is a project database.
        /// </summary>
        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Reads a summary without loading towers or their children: a single query returns the
        /// project title, standard, modified date, tower count and stored version. Throws
        /// FileNotFoundException for a missing path and InvalidDataException when the file has no
        /// Project row with ID 1.
        /// </summary>
        public ProjectMetadata GetMetadata(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"Project file not found: {filePath}");

            using (var connection = OpenConnection(filePath))
            {

                using (var cmd = connection.CreateCommand())
                {
                    // The LEFT JOINs keep the project row even when there are no towers or no
                    // Version entry. COUNT(t.ID) then gives 0 for zero towers, and GROUP BY p.ID
                    // folds the one-row-per-tower join back into a single row. With three towers,
                    // for instance, the join produces three rows that collapse into one with
                    // TowerCount 3.
                    cmd.CommandText = @"
                SELECT 
                    p.Title,
                    p.Standard,
                    p.ModifiedDate,
                    COUNT(t.ID) as TowerCount,
                    d.Value as Version
                FROM Project p
                LEFT JOIN Tower t ON t.ProjectID = p.ID
                LEFT JOIN DatabaseInfo d ON d.Key = 'Version'
                WHERE p.ID = 1
                GROUP BY p.ID";

                    using (var reader = cmd.ExecuteReader())
                    {
                        // With WHERE p.ID = 1 and GROUP BY there is at most one row. No row at all
                        // means the Project table has no row with ID 1.
                        if (reader.Read())
                        {
                            // Standard is stored as the enum's integer and turned into a display
                            // string. ModifiedDate is text without a zone, as written by
                            // datetime('now'). AssumeUniversal treats it as UTC, and because
                            // AdjustToUniversal is not given, the result is converted to local
                            // time: a stored 12:00:00 comes back as 14:00 on a machine at UTC+2. A
                            // missing version yields "Unknown", and Title keeps NULL as null.
                            return new ProjectMetadata
                            {
                                Title = reader.IsDBNull(0) ? null : reader.GetString(0),
                                Standard = GetStandardDisplayName(reader.GetInt32(1)),
                                LastModified = DateTime.Parse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal),
                                TowerCount = reader.GetInt32(3),
                                FileVersion = reader.IsDBNull(4) ? "Unknown" : reader.GetString(4)
                            };
                        }
                        // Reached when no Project row with ID 1 exists, for example in a file made
                        // by CreateNew that was never saved.
                        throw new InvalidDataException("Invalid project file structure");
                    }
                }
            }
        }

        /// <summary>
        /// A lightweight probe that returns true only when the file exists, opens as SQLite and
        /// contains a table named Project. It checks neither the other tables nor whether a Project
        /// row exists, so a file just made by CreateNew passes. Any exception during open or query,
        /// such as one from a file that is not a SQLite database, is caught and reported as false.
        /// </summary>
        public bool IsValidProjectFile(string filePath)
        {
            if (!File.Exists(filePath))
                return false;

            try
            {
                using (var connection = OpenConnection(filePath))
                {

                    // Check if required tables exist
                    using (var cmd = connection.CreateCommand())
                    {
                        // sqlite_master lists the schema objects of the database. Counting the
                        // rows of type table named Project gives 1 when that table is present and
                        // 0 otherwise.
                        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Project'";

                        var result = cmd.ExecuteScalar();
                        // SQLite returns the count as a boxed 64-bit integer, so Convert.ToInt32
                        // is used; a direct (int) cast of the boxed long would throw
                        // InvalidCastException.
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        // ============================================================
        // PRIVATE HELPER METHODS
        // ============================================================

        private SqliteConnection OpenConnection(string filePath)
        {
            // Builds a new connection on every call. ReadWriteCreate lets the same helper open
            // existing files and create new ones, which CreateNew relies on. The shared cache mode
            // lets connections to the same file in this process share one page cache. Pooling is
            // off, so disposing the connection closes the underlying file handle rather than
            // keeping it in a pool, and the file can then be deleted or replaced afterwards.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = filePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Shared,
                Pooling = false
            };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            // Enable foreign key constraints
            using (var cmd = connection.CreateCommand())
            {
                // SQLite leaves foreign-key enforcement off by default, and the setting lasts only
                // for one connection. It therefore has to be issued on every open, before any
                // other statement, for foreign keys declared in the schema to be enforced during
                // Save and ClearAllData.
                cmd.CommandText = "PRAGMA foreign_keys = ON;";
                cmd.ExecuteNonQuery();
                return connection;
            }
        }


        /// <summary>
        /// Empties all project tables so Save can reinsert from scratch. Tables holding tower-level
        /// rows are cleared first, then Material, then Tower and finally Project, so no parent is
        /// removed while rows in the listed tables still point to it under foreign-key enforcement.
        /// A new child table added to the schema needs a line here, placed before its parent.
        /// DatabaseInfo is not cleared, so the stored version survives a save.
        /// </summary>
        private void ClearAllData(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"
                DELETE FROM DiscreteApp;
                DELETE FROM Ladder;
                DELETE FROM TxLine;
                DELETE FROM MastMaterial;
                DELETE FROM MaterialProperty;
                DELETE FROM PanelGeometry;
                DELETE FROM Material;
                DELETE FROM Tower;
                DELETE FROM Project;";
                cmd.ExecuteNonQuery();
            }
        }

        // ============================================================
        // PROJECT LOAD/SAVE
        // ============================================================

        private Project LoadProject(SqliteConnection connection)
        {
            // Reads the single project row. Its ID is fixed at 1 by SaveProject, and every other
            // query in this class uses the same key.
            using (var cmd = connection.CreateCommand())
            {
                // The column order here fixes the reader ordinals used below. Adding or moving a
                // column means renumbering every GetX index that follows it.
                cmd.CommandText = @"
                SELECT Name, Title, Standard, UnitsCode, Location, Owner, 
                       Fabricator, Installer, Client, Comment
                FROM Project WHERE ID = 1";

                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Nullable text columns keep NULL as null. Standard is cast straight from
                        // its stored integer without a range check, so a number with no matching
                        // member becomes an undefined enum value rather than an error. UnitsCode
                        // is read without an IsDBNull guard, so the column is expected to hold a
                        // value.
                        return new Project
                        {
                            Name = reader.IsDBNull(0) ? null : reader.GetString(0),
                            Title = reader.IsDBNull(1) ? null : reader.GetString(1),
                            Standard = (StandardType)reader.GetInt32(2),
                            UnitsCode = reader.GetString(3),
                            Location = reader.IsDBNull(4) ? null : reader.GetString(4),
                            Owner = reader.IsDBNull(5) ? null : reader.GetString(5),
                            Fabricator = reader.IsDBNull(6) ? null : reader.GetString(6),
                            Installer = reader.IsDBNull(7) ? null : reader.GetString(7),
                            Client = reader.IsDBNull(8) ? null : reader.GetString(8),
                            Comment = reader.IsDBNull(9) ? null : reader.GetString(9)
                        };
                    }
                    // Reached when the Project table has no row with ID 1, for example in a
                    // freshly created file. Load lets this propagate to its caller.
                    throw new InvalidDataException("No project found in database");
                }
            }
        }

        /// <summary>
        /// Inserts the project as row ID 1. LoadProject, GetMetadata, UpdateModifiedDate and the
        /// ProjectID of every tower insert all depend on that fixed key. Because ClearAllData runs
        /// first within the same transaction, the insert does not collide with an earlier row.
        /// </summary>
        private void SaveProject(SqliteConnection connection, Project project)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"
                INSERT INTO Project (ID, Name, Title, Standard, UnitsCode, Location, Owner, 
                                    Fabricator, Installer, Client, Comment)
                VALUES (1, @Name, @Title, @Standard, @UnitsCode, @Location, @Owner, 
                       @Fabricator, @Installer, @Client, @Comment)";

                // Null strings are sent as DBNull.Value so the column stores SQL NULL. The
                // (object) cast lets ?? combine a string with DBNull, which have no common type
                // otherwise.
                cmd.Parameters.AddWithValue("@Name", (object)project.Name ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Title", (object)project.Title ?? DBNull.Value);
                // Standard is written as its integer value, matching the casts in LoadProject and
                // GetStandardDisplayName. StandardType members must therefore keep their numbers
                // for older files to load as the same standard.
                cmd.Parameters.AddWithValue("@Standard", (int)project.Standard);
                // Save has set UnitsCode from Units just before this call, so the written code
                // matches the project's current units.
                cmd.Parameters.AddWithValue("@UnitsCode", project.UnitsCode);
                cmd.Parameters.AddWithValue("@Location", (object)project.Location ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Owner", (object)project.Owner ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Fabricator", (object)project.Fabricator ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Installer", (object)project.Installer ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Client", (object)project.Client ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Comment", (object)project.Comment ?? DBNull.Value);

                cmd.ExecuteNonQuery();
            }
        }

        // ============================================================
        // TOWER LOAD/SAVE
        // ============================================================

        private List<Tower> LoadTowers(SqliteConnection connection, Project project)
        {
            // Collects towers in the order the reader returns them. An empty Tower table yields an
            // empty list rather than null.
            var towers = new List<Tower>();

            using (var cmd = connection.CreateCommand())
            {
                // There is no ProjectID filter. Every tower row in the file is treated as
                // belonging to the one project it holds.
                cmd.CommandText = "SELECT ID, TowerType FROM Tower";

                using (var reader = cmd.ExecuteReader())
                {
                    // For each tower row, the seven child lists are loaded with separate queries
                    // while this reader is still open on the same connection. A file with N towers
                    // therefore costs 1 + 7N queries.
                    while (reader.Read())
                    {
                        // The database ID is used only to fetch this tower's children and is not
                        // stored on the Tower object, so the next Save assigns the tower a new ID.
                        var towerId = reader.GetInt32(0);
                        var tower = new Tower
                        {
                            TowerType = reader.GetInt32(1),
                        };

                        // Load all tower components
                        tower.Materials = LoadMaterials(connection, towerId);
                        // Each child loader filters its own table by the same towerId, so the
                        // lists on one Tower never mix rows from different towers.
                        tower.MaterialProperties = LoadMaterialProperties(connection, towerId);
                        tower.PanelGeometries = LoadPanelGeometries(connection, towerId);
                        tower.MastMaterials = LoadMastMaterials(connection, towerId);
                        tower.Ladders = LoadLadders(connection, towerId);
                        tower.Txlines = LoadTxLines(connection, towerId);
                        tower.DiscreteApps = LoadDiscreteApps(connection, towerId);

                        // The tower is added only after all of its children are loaded. An
                        // exception in any child query abandons the whole Load rather than
                        // returning a partial tower.
                        towers.Add(tower);
                    }
                }
            }

            return towers;
        }

        private void SaveTower(SqliteConnection connection, Tower tower)
        {
            using (var cmd = connection.CreateCommand())
            {
                // The insert and the ID lookup run as one batch. The INSERT produces no rows, so
                // ExecuteScalar returns the value from the SELECT: the rowid just assigned to this
                // tower, read by last_insert_rowid on the same connection. ProjectID is always 1,
                // the key SaveProject uses.
                cmd.CommandText = @"
                INSERT INTO Tower (ProjectID, TowerType)
                VALUES (1, @TowerType);
                SELECT last_insert_rowid();";

                cmd.Parameters.AddWithValue("@TowerType", tower.TowerType);
                // The rowid comes back as a 64-bit integer, which is why the save helpers take a
                // long tower ID while the load helpers take an int.
                var towerId = Convert.ToInt64(cmd.ExecuteScalar());

                // Save all tower components
                SaveMaterials(connection, towerId, tower.Materials);
                // Children are inserted only after their tower row exists, so their TowerID refers
                // to a row that is already present. Materials are written before the rows that
                // carry integer material IDs.
                SaveMaterialProperties(connection, towerId, tower.MaterialProperties);
                SavePanelGeometries(connection, towerId, tower.PanelGeometries);
                SaveMastMaterials(connection, towerId, tower.MastMaterials);
                SaveLadders(connection, towerId, tower.Ladders);
                SaveTxLines(connection, towerId, tower.Txlines);
                SaveDiscreteApps(connection, towerId, tower.DiscreteApps);
            }
        }

        // ============================================================
        // MATERIAL LOAD/SAVE
        // ============================================================

        private List<Material> LoadMaterials(SqliteConnection connection, int towerId)
        {
            var materials = new List<Material>();

            using (var cmd = connection.CreateCommand())
            {
                // Unlike the other child tables, this one reads its ID column back onto the model.
                // SaveMaterials writes the same ID unchanged, so integer material references held
                // elsewhere in the tower keep matching across a load and save.
                cmd.CommandText = @"
                SELECT ID, Width, Height, Orientation, WebThickness, 
                       FlangeThickness, CornerRadius, MaterialTypeCode
                FROM Material WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Dimension columns are read with GetFloat and come back as
                        // single-precision values. The type code is kept as text and also mapped
                        // through MaterialTypeMapper; a NULL code gives a null MaterialTypeCode
                        // and the default MaterialType value.
                        materials.Add(new Material
                        {
                            ID = reader.GetInt32(0),
                            Width = reader.GetFloat(1),
                            Height = reader.GetFloat(2),
                            Orientation = reader.GetFloat(3),
                            WebThickness = reader.GetFloat(4),
                            FlangeThickness = reader.GetFloat(5),
                            CornerRadius = reader.GetFloat(6),
                            MaterialTypeCode = reader.IsDBNull(7) ? null : reader.GetString(7),
                            MaterialType = reader.IsDBNull(7) ? default : MaterialTypeMapper.FromCode(reader.GetString(7))
                        });
                    }
                }
            }

            return materials;
        }

        /// <summary>
        /// Builds a new command for each material, and all of them run inside Save's transaction.
        /// Only MaterialTypeCode is persisted, not MaterialType, so the code is the stored form and
        /// the enum is rebuilt from it on load.
        /// </summary>
        private void SaveMaterials(SqliteConnection connection, long towerId, List<Material> materials)
        {
            foreach (var material in materials)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO Material (ID, TowerID, Width, Height, Orientation, 
                                         WebThickness, FlangeThickness, CornerRadius, MaterialTypeCode)
                    VALUES (@ID, @TowerID, @Width, @Height, @Orientation, 
                           @WebThickness, @FlangeThickness, @CornerRadius, @MaterialTypeCode)";

                    // The model's ID is written explicitly rather than letting SQLite assign one,
                    // preserving the numbering that LoadMaterials read.
                    cmd.Parameters.AddWithValue("@ID", material.ID);
                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@Width", material.Width);
                    cmd.Parameters.AddWithValue("@Height", material.Height);
                    cmd.Parameters.AddWithValue("@Orientation", material.Orientation);
                    cmd.Parameters.AddWithValue("@WebThickness", material.WebThickness);
                    cmd.Parameters.AddWithValue("@FlangeThickness", material.FlangeThickness);
                    cmd.Parameters.AddWithValue("@CornerRadius", material.CornerRadius);
                    cmd.Parameters.AddWithValue("@MaterialTypeCode", (object)material.MaterialTypeCode ?? DBNull.Value);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // MATERIAL PROPERTY LOAD/SAVE
        // ============================================================

        private List<MaterialProperty> LoadMaterialProperties(SqliteConnection connection, int towerId)
        {
            var properties = new List<MaterialProperty>();

            using (var cmd = connection.CreateCommand())
            {
                // Properties are linked to a material by MaterialID. The table's own row key, if
                // it has one, is neither read nor written here.
                cmd.CommandText = @"
                SELECT MaterialID, ElasticModulus, UnitWeight, Fu, Fy, ThermalCoeff
                FROM MaterialProperty WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // All five numeric properties are read with GetFloat, so they come back at
                        // single precision regardless of how SQLite stored them.
                        properties.Add(new MaterialProperty
                        {
                            MaterialID = reader.GetInt32(0),
                            ElasticModulus = reader.GetFloat(1),
                            UnitWeight = reader.GetFloat(2),
                            Fu = reader.GetFloat(3),
                            Fy = reader.GetFloat(4),
                            ThermalCoeff = reader.GetFloat(5)
                        });
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Inserts one row per property. TowerID is the new ID from SaveTower, while MaterialID is
        /// copied unchanged, so the link to Material.ID survives the round trip.
        /// </summary>
        private void SaveMaterialProperties(SqliteConnection connection, long towerId, List<MaterialProperty> properties)
        {
            foreach (var prop in properties)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO MaterialProperty (TowerID, MaterialID, ElasticModulus, 
                                                  UnitWeight, Fu, Fy, ThermalCoeff)
                    VALUES (@TowerID, @MaterialID, @ElasticModulus, 
                           @UnitWeight, @Fu, @Fy, @ThermalCoeff)";

                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@MaterialID", prop.MaterialID);
                    cmd.Parameters.AddWithValue("@ElasticModulus", prop.ElasticModulus);
                    cmd.Parameters.AddWithValue("@UnitWeight", prop.UnitWeight);
                    cmd.Parameters.AddWithValue("@Fu", prop.Fu);
                    cmd.Parameters.AddWithValue("@Fy", prop.Fy);
                    cmd.Parameters.AddWithValue("@ThermalCoeff", prop.ThermalCoeff);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // PANEL GEOMETRY LOAD/SAVE
        // ============================================================

        private List<PanelGeometry> LoadPanelGeometries(SqliteConnection connection, int towerId)
        {
            var panels = new List<PanelGeometry>();

            using (var cmd = connection.CreateCommand())
            {
                // Reads the panel rows for one tower, with the column order fixing the reader
                // ordinals below.
                cmd.CommandText = @"
                SELECT Type, NumberLegs, SubDivide, ElevationBottom, ElevationTop, 
                       FaceWidthBottom, FaceWidthTop, PanelHeight
                FROM PanelGeometry WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Type is stored as the enum member's name and parsed back with
                        // Enum.Parse, which is case-sensitive. An unrecognized name throws
                        // ArgumentException and fails the whole Load, so renaming a PanelType
                        // member makes files that hold the old name unreadable.
                        panels.Add(new PanelGeometry
                        {
                            Type = Enum.Parse<PanelType>(reader.GetString(0)),
                            NumberLegs = reader.GetInt32(1),
                            SubDivide = reader.GetInt32(2),
                            ElevationBottom = reader.GetFloat(3),
                            ElevationTop = reader.GetFloat(4),
                            FaceWidthBottom = reader.GetFloat(5),
                            FaceWidthTop = reader.GetFloat(6),
                            PanelHeight = reader.GetFloat(7)
                        });
                    }
                }
            }

            return panels;
        }

        private void SavePanelGeometries(SqliteConnection connection, long towerId, List<PanelGeometry> panels)
        {
            foreach (var panel in panels)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO PanelGeometry (TowerID, Type, NumberLegs, SubDivide, 
                                              ElevationBottom, ElevationTop, FaceWidthBottom, 
                                              FaceWidthTop, PanelHeight)
                    VALUES (@TowerID, @Type, @NumberLegs, @SubDivide, 
                           @ElevationBottom, @ElevationTop, @FaceWidthBottom, 
                           @FaceWidthTop, @PanelHeight)";

                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    // The type is written as the member name via ToString(), the counterpart of
                    // Enum.Parse in LoadPanelGeometries. Unlike Standard, this survives
                    // renumbering of the enum but not renaming of a member.
                    cmd.Parameters.AddWithValue("@Type", panel.Type.ToString());
                    cmd.Parameters.AddWithValue("@NumberLegs", panel.NumberLegs);
                    cmd.Parameters.AddWithValue("@SubDivide", panel.SubDivide);
                    cmd.Parameters.AddWithValue("@ElevationBottom", panel.ElevationBottom);
                    cmd.Parameters.AddWithValue("@ElevationTop", panel.ElevationTop);
                    cmd.Parameters.AddWithValue("@FaceWidthBottom", panel.FaceWidthBottom);
                    cmd.Parameters.AddWithValue("@FaceWidthTop", panel.FaceWidthTop);
                    cmd.Parameters.AddWithValue("@PanelHeight", panel.PanelHeight);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // MAST MATERIAL LOAD/SAVE
        // ============================================================

        private List<MastMaterial> LoadMastMaterials(SqliteConnection connection, int towerId)
        {
            var mastMaterials = new List<MastMaterial>();

            using (var cmd = connection.CreateCommand())
            {
                // Each row covers an elevation band and names seven materials by integer ID. None
                // of them has an IsDBNull guard, so every ID column is expected to hold a value.
                cmd.CommandText = @"
                SELECT ElevationBottom, ElevationTop, MaterialLegsID, MaterialDiagonalID,
                       MaterialHorizontalID, MaterialInternalBracingID, MaterialSubDiagonalID,
                       MaterialSubHorizontalID, MaterialGussetID
                FROM MastMaterial WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        mastMaterials.Add(new MastMaterial
                        {
                            ElevationBottom = reader.GetFloat(0),
                            ElevationTop = reader.GetFloat(1),
                            MaterialLegsID = reader.GetInt32(2),
                            MaterialDiagonalID = reader.GetInt32(3),
                            MaterialHorizontalID = reader.GetInt32(4),
                            MaterialInternalBracingID = reader.GetInt32(5),
                            MaterialSubDiagonalID = reader.GetInt32(6),
                            MaterialSubHorizontalID = reader.GetInt32(7),
                            MaterialGussetID = reader.GetInt32(8)
                        });
                    }
                }
            }

            return mastMaterials;
        }

        private void SaveMastMaterials(SqliteConnection connection, long towerId, List<MastMaterial> mastMaterials)
        {
            foreach (var mm in mastMaterials)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO MastMaterial (TowerID, ElevationBottom, ElevationTop, 
                                             MaterialLegsID, MaterialDiagonalID, MaterialHorizontalID,
                                             MaterialInternalBracingID, MaterialSubDiagonalID,
                                             MaterialSubHorizontalID, MaterialGussetID)
                    VALUES (@TowerID, @ElevationBottom, @ElevationTop, 
                           @MaterialLegsID, @MaterialDiagonalID, @MaterialHorizontalID,
                           @MaterialInternalBracingID, @MaterialSubDiagonalID,
                           @MaterialSubHorizontalID, @MaterialGussetID)";

                    // Each row gets the current save's tower ID. The material ID columns are
                    // copied as they are and line up with the Material IDs that SaveMaterials
                    // wrote just before.
                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@ElevationBottom", mm.ElevationBottom);
                    cmd.Parameters.AddWithValue("@ElevationTop", mm.ElevationTop);
                    cmd.Parameters.AddWithValue("@MaterialLegsID", mm.MaterialLegsID);
                    cmd.Parameters.AddWithValue("@MaterialDiagonalID", mm.MaterialDiagonalID);
                    cmd.Parameters.AddWithValue("@MaterialHorizontalID", mm.MaterialHorizontalID);
                    cmd.Parameters.AddWithValue("@MaterialInternalBracingID", mm.MaterialInternalBracingID);
                    cmd.Parameters.AddWithValue("@MaterialSubDiagonalID", mm.MaterialSubDiagonalID);
                    cmd.Parameters.AddWithValue("@MaterialSubHorizontalID", mm.MaterialSubHorizontalID);
                    cmd.Parameters.AddWithValue("@MaterialGussetID", mm.MaterialGussetID);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // LADDER LOAD/SAVE
        // ============================================================

        private List<Ladder> LoadLadders(SqliteConnection connection, int towerId)
        {
            var ladders = new List<Ladder>();

            using (var cmd = connection.CreateCommand())
            {
                // Ladder rows hold nine float geometry columns followed by three material IDs.
                cmd.CommandText = @"
                SELECT ElevationBottom, ElevationTop, Width, Step, DistanceBottom,
                       AzimuthBottom, DistanceTop, AzimuthTop, Orientation,
                       MaterialRungID, MaterialRailID, MaterialSafetyRailID
                FROM Ladder WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Values are read by position. Ordinals 0 to 8 are the float columns and 9
                        // to 11 the material IDs, exactly in the SELECT order.
                        ladders.Add(new Ladder
                        {
                            ElevationBottom = reader.GetFloat(0),
                            ElevationTop = reader.GetFloat(1),
                            Width = reader.GetFloat(2),
                            Step = reader.GetFloat(3),
                            DistanceBottom = reader.GetFloat(4),
                            AzimuthBottom = reader.GetFloat(5),
                            DistanceTop = reader.GetFloat(6),
                            AzimuthTop = reader.GetFloat(7),
                            Orientation = reader.GetFloat(8),
                            MaterialRungID = reader.GetInt32(9),
                            MaterialRailID = reader.GetInt32(10),
                            MaterialSafetyRailID = reader.GetInt32(11)
                        });
                    }
                }
            }

            return ladders;
        }

        private void SaveLadders(SqliteConnection connection, long towerId, List<Ladder> ladders)
        {
            foreach (var ladder in ladders)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO Ladder (TowerID, ElevationBottom, ElevationTop, Width, Step,
                                       DistanceBottom, AzimuthBottom, DistanceTop, AzimuthTop,
                                       Orientation, MaterialRungID, MaterialRailID, MaterialSafetyRailID)
                    VALUES (@TowerID, @ElevationBottom, @ElevationTop, @Width, @Step,
                           @DistanceBottom, @AzimuthBottom, @DistanceTop, @AzimuthTop,
                           @Orientation, @MaterialRungID, @MaterialRailID, @MaterialSafetyRailID)";

                    // Every ladder row is tied to the tower ID assigned in this save. Its material
                    // IDs are written unchanged, like those in MastMaterial.
                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@ElevationBottom", ladder.ElevationBottom);
                    cmd.Parameters.AddWithValue("@ElevationTop", ladder.ElevationTop);
                    cmd.Parameters.AddWithValue("@Width", ladder.Width);
                    cmd.Parameters.AddWithValue("@Step", ladder.Step);
                    cmd.Parameters.AddWithValue("@DistanceBottom", ladder.DistanceBottom);
                    cmd.Parameters.AddWithValue("@AzimuthBottom", ladder.AzimuthBottom);
                    cmd.Parameters.AddWithValue("@DistanceTop", ladder.DistanceTop);
                    cmd.Parameters.AddWithValue("@AzimuthTop", ladder.AzimuthTop);
                    cmd.Parameters.AddWithValue("@Orientation", ladder.Orientation);
                    cmd.Parameters.AddWithValue("@MaterialRungID", ladder.MaterialRungID);
                    cmd.Parameters.AddWithValue("@MaterialRailID", ladder.MaterialRailID);
                    cmd.Parameters.AddWithValue("@MaterialSafetyRailID", ladder.MaterialSafetyRailID);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // TXLINE LOAD/SAVE
        // ============================================================

        private List<TxLine> LoadTxLines(SqliteConnection connection, int towerId)
        {
            var txlines = new List<TxLine>();

            using (var cmd = connection.CreateCommand())
            {
                // Type is read without a NULL check, unlike the nullable text columns in other
                // tables, so every TxLine row is expected to carry a type string. Count is the
                // only integer column here.
                cmd.CommandText = @"
                SELECT  Type, ElevationBottom, ElevationTop,Count, DistanceBottom,
                       AzimuthBottom, DistanceTop, AzimuthTop, Orientation,
                       SpacingCC
                FROM TxLine WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The ordinals follow the SELECT list: 0 is Type, 3 is Count, and the rest
                        // are floats read at single precision.
                        txlines.Add(new TxLine
                        {
                            Type = reader.GetString(0),
                            ElevationBottom = reader.GetFloat(1),
                            ElevationTop = reader.GetFloat(2),
                            Count = reader.GetInt32(3),
                            DistanceBottom = reader.GetFloat(4),
                            AzimuthBottom = reader.GetFloat(5),
                            DistanceTop = reader.GetFloat(6),
                            AzimuthTop = reader.GetFloat(7),
                            Orientation = reader.GetFloat(8),
                            SpacingCC = reader.GetFloat(9)
                        });
                    }
                }
            }

            return txlines;
        }

        private void SaveTxLines(SqliteConnection connection, long towerId, List<TxLine> txlines)
        {
            foreach (var txline in txlines)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                    INSERT INTO TxLine (TowerID, Type, ElevationBottom, ElevationTop,Count, DistanceBottom,
                                        AzimuthBottom, DistanceTop, AzimuthTop, Orientation,
                                        SpacingCC)
                    VALUES (@TowerID, @Type, @ElevationBottom, @ElevationTop, @Count,
                           @DistanceBottom, @AzimuthBottom, @DistanceTop, @AzimuthTop,
                           @Orientation, @SpacingCC)";

                    // The TowerID comes from this save's tower insert, so TxLine rows written
                    // earlier under old tower IDs are already gone after ClearAllData.
                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@Type", txline.Type);
                    cmd.Parameters.AddWithValue("@ElevationBottom", txline.ElevationBottom);
                    cmd.Parameters.AddWithValue("@ElevationTop", txline.ElevationTop);
                    cmd.Parameters.AddWithValue("@Count", txline.Count);
                    cmd.Parameters.AddWithValue("@DistanceBottom", txline.DistanceBottom);
                    cmd.Parameters.AddWithValue("@AzimuthBottom", txline.AzimuthBottom);
                    cmd.Parameters.AddWithValue("@DistanceTop", txline.DistanceTop);
                    cmd.Parameters.AddWithValue("@AzimuthTop", txline.AzimuthTop);
                    cmd.Parameters.AddWithValue("@Orientation", txline.Orientation);
                    cmd.Parameters.AddWithValue("@SpacingCC", txline.SpacingCC);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // DISCRETEAPP LOAD/SAVE
        // ============================================================

        private List<DiscreteApp> LoadDiscreteApps(SqliteConnection connection, int towerId)
        {
            var apps = new List<DiscreteApp>();

            using (var cmd = connection.CreateCommand())
            {
                // MaterialIDString holds material references as text rather than as an integer
                // column. It is the only column in this table read with a NULL check.
                cmd.CommandText = @"
            SELECT Elevation, Length, LocationAzimuth, LocationDistance,
                   OrientationHorizontal, OrientationVertical, OrientationRoll,
                   Ka, GroupID, MaterialIDString
            FROM DiscreteApp WHERE TowerID = @TowerID";
                cmd.Parameters.AddWithValue("@TowerID", towerId);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GroupID is read as an integer and the other numeric columns as floats,
                        // in SELECT order.
                        apps.Add(new DiscreteApp
                        {
                            Elevation = reader.GetFloat(0),
                            Length = reader.GetFloat(1),
                            LocationAzimuth = reader.GetFloat(2),
                            LocationDistance = reader.GetFloat(3),
                            OrientationHorizontal = reader.GetFloat(4),
                            OrientationVertical = reader.GetFloat(5),
                            OrientationRoll = reader.GetFloat(6),
                            Ka = reader.GetFloat(7),
                            GroupID = reader.GetInt32(8),
                            MaterialIDString = reader.IsDBNull(9) ? null : reader.GetString(9)
                        });
                    }
                }
            }

            return apps;
        }

        private void SaveDiscreteApps(SqliteConnection connection, long towerId, List<DiscreteApp> apps)
        {
            foreach (var app in apps)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"
                INSERT INTO DiscreteApp (TowerID, Elevation, Length, LocationAzimuth,
                                        LocationDistance, OrientationHorizontal, OrientationVertical,
                                        OrientationRoll, Ka, GroupID, MaterialIDString)
                VALUES (@TowerID, @Elevation, @Length, @LocationAzimuth,
                       @LocationDistance, @OrientationHorizontal, @OrientationVertical,
                       @OrientationRoll, @Ka, @GroupID, @MaterialIDString)";

                    // Each discrete item is written with this save's tower ID. The column list
                    // mirrors LoadDiscreteApps so that a save followed by a load gives back the
                    // same values.
                    cmd.Parameters.AddWithValue("@TowerID", towerId);
                    cmd.Parameters.AddWithValue("@Elevation", app.Elevation);
                    cmd.Parameters.AddWithValue("@Length", app.Length);
                    cmd.Parameters.AddWithValue("@LocationAzimuth", app.LocationAzimuth);
                    cmd.Parameters.AddWithValue("@LocationDistance", app.LocationDistance);
                    cmd.Parameters.AddWithValue("@OrientationHorizontal", app.OrientationHorizontal);
                    cmd.Parameters.AddWithValue("@OrientationVertical", app.OrientationVertical);
                    cmd.Parameters.AddWithValue("@OrientationRoll", app.OrientationRoll);
                    cmd.Parameters.AddWithValue("@Ka", app.Ka);
                    cmd.Parameters.AddWithValue("@GroupID", app.GroupID);
                    // A null MaterialIDString is stored as SQL NULL, which LoadDiscreteApps turns
                    // back into null.
                    cmd.Parameters.AddWithValue("@MaterialIDString", (object)app.MaterialIDString ?? DBNull.Value);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ============================================================
        // UPDATE METADATA
        // ============================================================

        private void UpdateModifiedDate(SqliteConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                // SQLite evaluates datetime('now') in UTC and stores the result as text without a
                // zone, which is why GetMetadata parses it with AssumeUniversal. This runs after
                // SaveProject, so row 1 exists; run earlier, the UPDATE would match no row and
                // leave the date unset.
                cmd.CommandText = "UPDATE Project SET ModifiedDate = datetime('now') WHERE ID = 1";
                cmd.ExecuteNonQuery();
            }
        }

        private string GetStandardDisplayName(int standard)
        {
            // Casts the stored integer to StandardType and uses the member name with underscores
            // replaced by hyphens, so a member named X_Y displays as X-Y. An integer with no
            // matching member prints as its digits.
            return ((LANNENIA.Core.Enums.StandardType)standard).ToString().Replace("_", "-");
        }
    }
}
