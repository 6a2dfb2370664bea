// Stand-in for Syncfusion.Pdf.Interactive's 3D annotation types, written from LANNENIA's callers
// (Export/Pdf3DExportService.cs, Pdf3DExportOptions.cs). At save time each annotation becomes a
// PDFsharp annotation dictionary: /Subtype /3D with a /3DD stream (/Subtype /U3D, the file's bytes,
// /VA views), /3DA activation and /3DV default view, as the PDF 1.6 3D annotation format defines.
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Syncfusion.Pdf.Graphics;
using PS = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Interactive
{
    public enum Pdf3DActivationMode { ExplicitActivation, PageOpen, PageVisible }

    /// <summary>Names are the PDF 3D render mode subtypes.</summary>
    public enum Pdf3DRenderStyle { Solid, SolidWireframe, Transparent, TransparentWireframe, BoundingBox, Wireframe, ShadedWireframe, HiddenWireframe, Vertices, Illustration, SolidOutline, ShadedIllustration }

    /// <summary>Names are the PDF 3D lighting scheme subtypes.</summary>
    public enum Pdf3DLightingStyle { Artwork, None, White, Day, Night, Hard, Primary, Blue, Red, Cube, CAD, Headlamp }

    public class Pdf3DActivation
    {
        public Pdf3DActivationMode ActivationMode { get; set; }
        public bool ShowToolbar { get; set; } = true;
    }

    public class Pdf3DBackground
    {
        public Pdf3DBackground(PdfColor color) => Color = color;
        public PdfColor Color { get; set; }
        public bool ApplyToEntireAnnotation { get; set; }
    }

    public class Pdf3DRendermode
    {
        public Pdf3DRendermode(Pdf3DRenderStyle style) => Style = style;
        public Pdf3DRenderStyle Style { get; set; }
    }

    public class Pdf3DLighting
    {
        public Pdf3DLightingStyle Style { get; set; }
    }

    public class Pdf3DView
    {
        /// <summary>Kept for callers; not written, so the viewer uses the artwork's own camera.</summary>
        public string ViewNodeName { get; set; }
        public string InternalName { get; set; }
        public string ExternalName { get; set; }
        public Pdf3DBackground Background { get; set; }
        public Pdf3DRendermode RenderMode { get; set; }
        public Pdf3DLighting LightingScheme { get; set; }

        /// <summary>
        /// No camera or projection entries such as /C2W or /CO are written. Syncfusion's Pdf3DView
        /// carries those as CameraToWorldMatrix and CenterOfOrbit.
        /// </summary>
        internal PdfDictionary ToDictionary()
        {
            var d = new PdfDictionary();
            d.Elements.SetName("/Type", "/3DView");
            d.Elements.SetString("/XN", ExternalName ?? "Default");
            if (InternalName != null) d.Elements.SetString("/IN", InternalName);
            if (Background != null)
            {
                var bg = new PdfDictionary();
                bg.Elements.SetName("/Type", "/3DBG");
                bg.Elements.SetName("/Subtype", "/SC");
                var c = Background.Color;
                bg.Elements["/C"] = new PdfArray(null, new PdfReal(c.R / 255.0), new PdfReal(c.G / 255.0), new PdfReal(c.B / 255.0));
                bg.Elements.SetBoolean("/EA", Background.ApplyToEntireAnnotation);
                d.Elements["/BG"] = bg;
            }
            if (RenderMode != null) d.Elements["/RM"] = Typed("/3DRenderMode", RenderMode.Style.ToString());
            if (LightingScheme != null) d.Elements["/LS"] = Typed("/3DLightingScheme", LightingScheme.Style.ToString());
            return d;
        }

        private static PdfDictionary Typed(string type, string subtype)
        {
            var d = new PdfDictionary();
            d.Elements.SetName("/Type", type);
            d.Elements.SetName("/Subtype", "/" + subtype);
            return d;
        }
    }

    public class Pdf3DAnnotation
    {
        private readonly RectangleF _bounds;
        private readonly string _u3dPath;

        public Pdf3DAnnotation(RectangleF bounds, string u3dFilePath)
        {
            _bounds = bounds;
            _u3dPath = u3dFilePath;
        }

        public Pdf3DActivation Activation { get; set; } = new Pdf3DActivation();
        public List<Pdf3DView> Views { get; } = new List<Pdf3DView>();

        internal void WriteTo(PdfPage page)
        {
            PS.PdfDocument doc = page.Inner.Owner;
            var annot = new U3DAnnotation(doc);

            // Bounds are top-left based and offset by the page margins; PDF rectangles are bottom-left based.
            double x = _bounds.X + page.Margins.Left, top = _bounds.Y + page.Margins.Top, h = page.Size.Height;
            annot.Elements["/Rect"] = new PdfRectangle(new XRect(x, h - top - _bounds.Height, _bounds.Width, _bounds.Height));
            annot.Elements.SetInteger("/F", 4); // print
            annot.Elements.SetString("/Contents", "3D model");

            var data = new PdfDictionary(doc);
            data.Elements.SetName("/Type", "/3D");
            data.Elements.SetName("/Subtype", "/U3D");
            if (Views.Count > 0)
            {
                data.Elements["/VA"] = new PdfArray(doc, Views.Select(v => (PdfItem)v.ToDictionary()).ToArray());
                data.Elements.SetInteger("/DV", 0);
                annot.Elements.SetName("/3DV", "/F");
            }
            data.CreateStream(File.ReadAllBytes(_u3dPath));
            doc.Internals.AddObject(data);
            annot.Elements.SetReference("/3DD", data);

            var act = new PdfDictionary();
            act.Elements.SetName("/A", Activation?.ActivationMode switch
            {
                Pdf3DActivationMode.PageOpen => "/PO",
                Pdf3DActivationMode.PageVisible => "/PV",
                _ => "/XA"
            });
            // The deactivation entry comes from ActivationMode here: page close for PageOpen, page
            // invisible otherwise. Syncfusion's Pdf3DActivation sets this through its own
            // DeactivationMode.
            act.Elements.SetName("/D", Activation?.ActivationMode == Pdf3DActivationMode.PageOpen ? "/PC" : "/PI");
            act.Elements.SetBoolean("/TB", Activation?.ShowToolbar ?? true);
            annot.Elements["/3DA"] = act;

            page.Inner.Annotations.Add(annot);
        }

        private sealed class U3DAnnotation : PdfSharp.Pdf.Annotations.PdfAnnotation
        {
            public U3DAnnotation(PS.PdfDocument doc) : base(doc) => Elements.SetName("/Subtype", "/3D");
        }
    }
}
