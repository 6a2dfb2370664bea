/*
 * Wraps one guy cable model so a property grid can show and edit it as labelled, grouped fields.
 * Each property reads from and writes straight to the wrapped cable, then raises a change
 * notification. Edits reach the model the moment a setter runs, which is why ApplyChanges has
 * nothing to do. GetOriginalObject hands back the wrapped cable so callers can reach the model
 * itself.
 */
using System.ComponentModel;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;

namespace LANNENIA.Rendering.ViewModels
{
    public class GuyCablePropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The constructor does not check for null, so a null cable fails at the first getter or
        /// setter rather than at construction.
        /// </summary>
        private readonly GuyCable _cable;

        /// <summary>
        /// The unit system only goes to the base class; values here are stored and returned as
        /// given, with no conversion.
        /// </summary>
        public GuyCablePropertyGridItem(GuyCable cable, UnitSystem units) 
            : base(units)
        {
            _cable = cable;
        }

        /// <summary>
        /// The numeric prefixes on the category names keep the groups in a fixed order (member
        /// type, attachment, anchor, cable) when names are sorted as text.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public LANNENIA.Rendering.Builders.MemberType MemberType => LANNENIA.Rendering.Builders.MemberType.GuyCable;

        [Category("1 - Attachment Point")]
        [DisplayName("Elevation")]
        [Description("Guy cable attachment elevation on tower (ft/m)")]
        public float Elevation
        {
            get => _cable.Elevation;
            set
            {
                // The model is written before the notification so that anything reacting to the
                // event reads the new value through the getter.
                _cable.Elevation = value;
                // No validation and no equality check, so assigning the same value still raises
                // the event.
                OnPropertyChanged(nameof(Elevation));
            }
        }

        [Category("1 - Attachment Point")]
        [DisplayName("Attach Radius")]
        [Description("Radial distance from tower center to attachment point (ft/mm)")]
        public float AttachRadius
        {
            get => _cable.AttachRadius;
            set
            {
                _cable.AttachRadius = value;
                OnPropertyChanged(nameof(AttachRadius));
            }
        }

        [Category("1 - Attachment Point")]
        [DisplayName("Attach Azimuth")]
        [Description("Azimuth of attachment point from North (degrees)")]
        public float AttachAzimuth
        {
            get => _cable.AttachAzimuth;
            set
            {
                _cable.AttachAzimuth = value;
                OnPropertyChanged(nameof(AttachAzimuth));
            }
        }

        [Category("2 - Anchor Point")]
        [DisplayName("Guy Azimuth")]
        [Description("Azimuth direction of guy cable anchor from North (degrees)")]
        public float GuyAzimuth
        {
            get => _cable.GuyAzimuth;
            set
            {
                _cable.GuyAzimuth = value;
                OnPropertyChanged(nameof(GuyAzimuth));
            }
        }

        [Category("2 - Anchor Point")]
        [DisplayName("Anchor Radius")]
        [Description("Horizontal distance from tower center to anchor point (ft/m)")]
        public float AnchorRadius
        {
            get => _cable.AnchorRadius;
            set
            {
                _cable.AnchorRadius = value;
                OnPropertyChanged(nameof(AnchorRadius));
            }
        }

        [Category("2 - Anchor Point")]
        [DisplayName("Guy Height")]
        [Description("Vertical distance from attachment to anchor (ft/m). If > Elevation, anchor is below ground.")]
        public float GuyHeight
        {
            get => _cable.GuyHeight;
            set
            {
                _cable.GuyHeight = value;
                OnPropertyChanged(nameof(GuyHeight));
            }
        }

        [Category("3 - Cable Properties")]
        [DisplayName("Guy Type")]
        [Description("Guy cable type designation")]
        public string GuyType
        {
            // Strings pass through unchanged, so null or empty reaches the model as is.
            get => _cable.GuyType;
            set
            {
                _cable.GuyType = value;
                OnPropertyChanged(nameof(GuyType));
            }
        }

        [Category("3 - Cable Properties")]
        [DisplayName("Guy Diameter")]
        [Description("Cable diameter (in/mm)")]
        public float GuyDiameter
        {
            get => _cable.GuyDiameter;
            set
            {
                _cable.GuyDiameter = value;
                OnPropertyChanged(nameof(GuyDiameter));
            }
        }

        [Category("3 - Cable Properties")]
        [DisplayName("Initial Tension")]
        [Description("Initial cable tension (lbs/N)")]
        public float InitialTension
        {
            get => _cable.InitialTension;
            set
            {
                _cable.InitialTension = value;
                OnPropertyChanged(nameof(InitialTension));
            }
        }

        public override object GetOriginalObject() => _cable;

        /// <summary>
        /// Nothing is staged, so there is nothing to commit or roll back; cancelling an edit cannot
        /// undo values already written through the setters.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are already applied via property setters
        }
    }
}
