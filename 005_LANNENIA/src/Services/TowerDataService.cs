/*
 * Builds an in-memory sample project from fixed literal values, with no file or repository access.
 * GetSampleProject wraps exactly one tower from GetSampleTower under the TIA_222_H standard. Each
 * call creates new objects, so callers can change the result freely.
 */
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Services
{
	public class TowerDataService
	{
		public Project GetSampleProject()
		{
			var project = new Project
			{
				Standard = StandardType.TIA_222_H,
				Towers = new List<Tower> { GetSampleTower() }
			};
			return project;
		}
		public Tower GetSampleTower()
		{
			return new Tower
			{
				PanelGeometries =
				[
					new PanelGeometry
					{
						// All three panel entries are identical: three legs, no subdivision,
						// elevation 0 to 20, face width narrowing from 16.125 to 15.5, panel
						// height 8.33.
						Type = Core.Models.PanelType.A,
						NumberLegs = 3,
						SubDivide = 0,
						ElevationBottom = 0f,
						ElevationTop = 20f,
						FaceWidthBottom = 16.125f,
						FaceWidthTop = 15.5f,
						PanelHeight = 8.33f
					},
					new PanelGeometry
					{
						Type = Core.Models.PanelType.A,
						NumberLegs = 3,
						SubDivide = 0,
						ElevationBottom = 0f,
						ElevationTop = 20f,
						FaceWidthBottom = 16.125f,
						FaceWidthTop = 15.5f,
						PanelHeight = 8.33f
					},
					new PanelGeometry
					{
						Type = Core.Models.PanelType.A,
						NumberLegs = 3,
						SubDivide = 0,
						ElevationBottom = 0f,
						ElevationTop = 20f,
						FaceWidthBottom = 16.125f,
						FaceWidthTop = 15.5f,
						PanelHeight = 8.33f
					}
				],
				MastMaterials =
				[
					new MastMaterial
					{
						// One mast material row spans elevation 0 to 100 and points legs and
						// diagonals at material ID 1 and horizontals at ID 2.
						ElevationBottom = 0f,
						ElevationTop = 100f,
						MaterialLegsID = 1,
						MaterialDiagonalID = 1,
						MaterialHorizontalID = 2
					}
				],
				Materials =
				[
					new Core.Models.Material
					{
						// ID 1 is the key that the mast material above and the material property
						// below use to refer to this material.
						MaterialTypeCode = "SR",
						ID = 1,
						Height = 0.25f,
						Width = 0.25f,
						WebThickness = 0f,
						FlangeThickness = 0f,
						CornerRadius = 0f
					}
				],
				MaterialProperties =
				[
					new Core.Models.MaterialProperty
					{
						// MaterialID 1 ties these elastic modulus and unit weight values to the
						// material with ID 1.
						MaterialID = 1,
						ElasticModulus = 29000f,
						UnitWeight = 25f
					}
				],
				Ladders =
				[
					new Ladder
					{
						// All three ladders start at elevation 0 and share rail, rung and safety
						// rail IDs 101, 102 and 103. From one ladder to the next, the top rises by
						// 10, width, step and orientation grow by 1, and both distances grow by 1.
						ElevationBottom = 0f,
						ElevationTop = 10f,
						Width = 12f,
						Step = 16f,
						DistanceBottom = 2f,
						AzimuthBottom = 120f,
						DistanceTop = 3f,
						AzimuthTop = 120f,
						Orientation = 90f,
						MaterialRailID = 101,
						MaterialRungID = 102,
						MaterialSafetyRailID = 103
					},
					new Ladder
					{
						ElevationBottom = 0f,
						ElevationTop = 20f,
						Width = 13f,
						Step = 17f,
						DistanceBottom = 3f,
						AzimuthBottom = 121f,
						DistanceTop = 4f,
						AzimuthTop = 125f,
						Orientation = 91f,
						MaterialRailID = 101,
						MaterialRungID = 102,
						MaterialSafetyRailID = 103
					},
					new Ladder
					{
						ElevationBottom = 0f,
						ElevationTop = 30f,
						Width = 14f,
						Step = 18f,
						DistanceBottom = 4f,
						AzimuthBottom = 122f,
						DistanceTop = 5f,
						AzimuthTop = 126f,
						Orientation = 92f,
						MaterialRailID = 101,
						MaterialRungID = 102,
						MaterialSafetyRailID = 103
					}
				],
				TowerType = 1
			};
		}
	}
}
