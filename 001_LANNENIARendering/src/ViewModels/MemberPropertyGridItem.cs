/*
 * Wraps one structural member, together with the panel it belongs to, for display in a property
 * grid. The member's material is offered as a nested, expandable MaterialPropertyGridItem that is
 * built on demand from the member. The panel values appear only as read-only context and read as
 * null when no panel is given. Edits go straight into the member, so ApplyChanges has nothing to
 * commit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;

namespace LANNENIA.Rendering.ViewModels
{
    public class MemberPropertyGridItem : PropertyGridItemBase
    {
        private readonly MemberData _member;
        /// <summary>
        /// May be null; every panel property below reads it through ?. and then yields null.
        /// </summary>
        private readonly PanelGeometry _panel;
        private readonly List<Material> _availableMaterials;
        private readonly UnitSystem _units;

        public MemberPropertyGridItem(
            MemberData member,
            PanelGeometry panel,
            List<Material> materials, UnitSystem units) : base(units)
        {
            _member = member;
            _panel = panel;
            _availableMaterials = materials;
            // Kept so that each nested material wrapper is created with the same unit system.
            _units = units;
        }

        // ========================================
        // MEMBER PROPERTIES
        // ========================================

        [Category("Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public MemberType MemberType => _member.MemberType;

        /// <summary>
        /// ExpandableObjectConverter lets the grid unfold the nested wrapper and show its own
        /// properties beneath this row.
        /// </summary>
        [Category("Material")]
        [DisplayName("Material")]
        [Description("Member material properties")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public MaterialPropertyGridItem Material
        {
            // Builds a new wrapper on every read, so two reads return different objects over the
            // same Material. A member with no material shows as null.
            get => _member.Material != null
                ? new MaterialPropertyGridItem(_member.Material, _availableMaterials, _units)
                : null;
            set
            {
                // A null value is ignored, so the material cannot be cleared through this
                // property. Otherwise, the wrapper's GetOriginalObject result must be a Material,
                // or the cast throws InvalidCastException.
                if (value != null)
                {
                    _member.Material = (Material)value.GetOriginalObject();
                    OnPropertyChanged(nameof(Material));
                }
            }
        }

        // ========================================
        // PANEL INFO (Read-only context)
        // ========================================

        [Category("Panel Info")]
        [DisplayName("Panel Type")]
        [Description("Type of panel this member belongs to")]
        [ReadOnly(true)]
        public PanelType? PanelType => _panel?.Type;

        [Category("Panel Info")]
        [DisplayName("Number of Legs")]
        [Description("Number of legs in this panel")]
        [ReadOnly(true)]
        public int? NumberOfLegs => _panel?.NumberLegs;

        [Category("Panel Info")]
        [DisplayName("Elevation Bottom")]
        [Description("Bottom elevation of panel")]
        [ReadOnly(true)]
        public float? PanelElevationBottom => _panel?.ElevationBottom;

        [Category("Panel Info")]
        [DisplayName("Elevation Top")]
        [Description("Top elevation of panel")]
        [ReadOnly(true)]
        public float? PanelElevationTop => _panel?.ElevationTop;

        [Category("Panel Info")]
        [DisplayName("Face Width Bottom")]
        [Description("Face width at bottom of panel")]
        [ReadOnly(true)]
        public float? PanelFaceWidthBottom => _panel?.FaceWidthBottom;

        [Category("Panel Info")]
        [DisplayName("Face Width Top")]
        [Description("Face width at top of panel")]
        [ReadOnly(true)]
        public float? PanelFaceWidthTop => _panel?.FaceWidthTop;

        // ========================================
        // INTERFACE IMPLEMENTATION
        // ========================================

        public override object GetOriginalObject() => _member;

        /// <summary>
        /// Leaving this uncalled discards nothing, because the member already holds the new
        /// material.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly through the wrapper properties
        }
    }
}
