/*
 * Presents a Ladder model in a property grid, with each property reading from and writing straight
 * into the wrapped ladder. Sizes and positions are stored as given. The three material properties
 * take an integer ID and also look up the matching Material object in the list supplied at
 * construction, so the model's ID and its material reference change together. Every change is
 * reported by name through the base OnPropertyChanged, and because edits reach the model at once,
 * ApplyChanges does no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using System.ComponentModel;

namespace LANNENIA.Rendering.ViewModels
{
    public class LadderPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// Every property below reads and writes this object directly.
        /// </summary>
        private readonly Ladder _ladder;
        /// <summary>
        /// Lookup source for the material setters; a null list makes their FirstOrDefault calls
        /// throw ArgumentNullException.
        /// </summary>
        private readonly List<Material> _availableMaterials;
        private readonly UnitSystem _units;

        /// <summary>
        /// Neither argument is checked, and only units is passed on to the base class.
        /// </summary>
        public LadderPropertyGridItem(
            Ladder ladder,
            List<Material> materials, UnitSystem units) : base(units)
        {
            _ladder = ladder;
            _availableMaterials = materials;
        }

        // Basic Properties
        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural appurtenance")]
        [ReadOnly(true)]
        public MemberType MemberType => MemberType.Ladder;

        // Elevation
        [Category("2 - Elevation Range")]
        [DisplayName("Elevation Bottom")]
        [Description("Starting elevation (ft/m)")]
        public float ElevationBottom
        {
            get => _ladder.ElevationBottom;
            // The size and position setters write without comparing to the old value, so entering
            // the same number again still notifies.
            set
            {
                _ladder.ElevationBottom = value;
                OnPropertyChanged("ElevationBottom");
            }
        }

        [Category("2 - Elevation Range")]
        [DisplayName("Elevation Top")]
        [Description("Ending elevation (ft/m)")]
        public float ElevationTop
        {
            get => _ladder.ElevationTop;
            set
            {
                _ladder.ElevationTop = value;
                OnPropertyChanged("ElevationTop");
            }
        }

        // Dimensions
        [Category("3 - Dimensions")]
        [DisplayName("Width")]
        [Description("Ladder width (in/mm)")]
        public float Width
        {
            get => _ladder.Width;
            set
            {
                _ladder.Width = value;
                OnPropertyChanged("Width");
            }
        }

        [Category("3 - Dimensions")]
        [DisplayName("Step")]
        [Description("Rung spacing (in/mm)")]
        public float Step
        {
            get => _ladder.Step;
            set
            {
                _ladder.Step = value;
                OnPropertyChanged("Step");
            }
        }

        // Bottom Position
        [Category("4 - Bottom Position")]
        [DisplayName("Distance Bottom")]
        [Description("Distance from tower center at bottom")]
        public float DistanceBottom
        {
            get => _ladder.DistanceBottom;
            set
            {
                _ladder.DistanceBottom = value;
                OnPropertyChanged("DistanceBottom");
            }
        }

        /// <summary>
        /// Bottom and top each have their own distance and azimuth, so the two ends of the ladder
        /// are placed independently.
        /// </summary>
        [Category("4 - Bottom Position")]
        [DisplayName("Azimuth Bottom")]
        [Description("Direction at bottom (degrees)")]
        public float AzimuthBottom
        {
            get => _ladder.AzimuthBottom;
            set
            {
                _ladder.AzimuthBottom = value;
                OnPropertyChanged("AzimuthBottom");
            }
        }

        // Top Position
        [Category("5 - Top Position")]
        [DisplayName("Distance Top")]
        [Description("Distance from tower center at top")]
        public float DistanceTop
        {
            get => _ladder.DistanceTop;
            set
            {
                _ladder.DistanceTop = value;
                OnPropertyChanged("DistanceTop");
            }
        }

        [Category("5 - Top Position")]
        [DisplayName("Azimuth Top")]
        [Description("Direction at top (degrees)")]
        public float AzimuthTop
        {
            get => _ladder.AzimuthTop;
            set
            {
                _ladder.AzimuthTop = value;
                OnPropertyChanged("AzimuthTop");
            }
        }

        // Orientation
        [Category("6 - Orientation")]
        [DisplayName("Orientation")]
        [Description("Ladder orientation angle")]
        public float Orientation
        {
            get => _ladder.Orientation;
            set
            {
                _ladder.Orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>
        /// Returns the constructor's list itself, so items added to it later also become choices
        /// that the ID setters can resolve.
        /// </summary>
        public override List<Material> GetAvailableMaterials() => _availableMaterials;

        // Materials
        [Category("7 - Materials")]
        [DisplayName("Rung Material")]
        [Description("Material for ladder rungs")]
        public int MaterialRungID
        {
            get => _ladder.MaterialRungID;
            set
            {
                // The equality check skips both the lookup and the notification when the ID is
                // unchanged.
                if (_ladder.MaterialRungID != value)
                {
                    _ladder.MaterialRungID = value;
                    // Resolves the ID against the available list. With materials 3 and 5 in the
                    // list, setting 5 links material 5, while setting 9 stores ID 9 but leaves
                    // MaterialRung null. If two entries share an ID, the first in list order wins.
                    _ladder.MaterialRung = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialRungID");
                }
            }
        }

        [Category("7 - Materials")]
        [DisplayName("Rail Material")]
        [Description("Material for ladder rails")]
        public int MaterialRailID
        {
            get => _ladder.MaterialRailID;
            set
            {
                // Same order as the rung material: store the ID first, then the matching object or
                // null.
                if (_ladder.MaterialRailID != value)
                {
                    _ladder.MaterialRailID = value;
                    _ladder.MaterialRail = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialRailID");
                }
            }
        }

        [Category("7 - Materials")]
        [DisplayName("Safety Rail Material")]
        [Description("Material for safety rails)")]
        public int MaterialSafetyRailID
        {
            get => _ladder.MaterialSafetyRailID;
            set
            {
                if (_ladder.MaterialSafetyRailID != value)
                {
                    _ladder.MaterialSafetyRailID = value;
                    _ladder.MaterialSafetyRail = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialSafetyRailID");
                }
            }
        }

        // Interface Implementation
        public override object GetOriginalObject() => _ladder;

        /// <summary>
        /// Skipping this call undoes nothing, because the ladder already holds every edit.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly through the wrapper properties
        }
    }
}
