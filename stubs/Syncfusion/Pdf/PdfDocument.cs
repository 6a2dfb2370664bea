// Stand-in for Syncfusion.Pdf's PdfDocument, PdfPage and page settings, written from LANNENIA's
// callers (Export/Pdf3DExportService.cs): a thin layer over PDFsharp (MIT). Coordinates are points
// from the top-left of the page, offset by the margins; 3D annotations are written at Save.
using System.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using PS = PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new SizeF(595f, 842f);
    }

    public class PdfMargins
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float All { set { Left = Top = Right = Bottom = value; } }
    }

    public class PdfPageSettings
    {
        public SizeF Size { get; set; } = PdfPageSize.A4;
        /// <summary>
        /// Margins default to zero here; Syncfusion's default page margins are 40 points on each
        /// side.
        /// </summary>
        public PdfMargins Margins { get; set; } = new PdfMargins();
    }

    public class PdfDocument : IDisposable
    {
        internal readonly PS.PdfDocument Inner = new PS.PdfDocument();

        public PdfDocument() => Pages = new PdfPageCollection(this);

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfPageCollection Pages { get; }

        public void Save(string path)
        {
            Inner.SetRequiredVersion(16); // 3D annotations need PDF 1.6
            foreach (var page in Pages.Items) page.Finish();
            Inner.Save(path);
        }

        public void Dispose()
        {
            foreach (var page in Pages.Items) page.Graphics.Close();
            Inner.Dispose();
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument _doc;
        internal readonly List<PdfPage> Items = new();

        internal PdfPageCollection(PdfDocument doc) => _doc = doc;

        public PdfPage Add()
        {
            var page = new PdfPage(_doc, _doc.PageSettings);
            Items.Add(page);
            return page;
        }
    }

    public class PdfPage
    {
        internal readonly PS.PdfPage Inner;
        internal readonly PdfMargins Margins;

        internal PdfPage(PdfDocument doc, PdfPageSettings settings)
        {
            Inner = doc.Inner.AddPage();
            Inner.Width = PdfSharp.Drawing.XUnit.FromPoint(settings.Size.Width);
            Inner.Height = PdfSharp.Drawing.XUnit.FromPoint(settings.Size.Height);
            Size = settings.Size;
            var m = settings.Margins ?? new PdfMargins();
            Margins = new PdfMargins { Left = m.Left, Top = m.Top, Right = m.Right, Bottom = m.Bottom };
            Graphics = new PdfGraphics(Inner, Margins.Left, Margins.Top);
        }

        public SizeF Size { get; }
        public PdfGraphics Graphics { get; }
        public PdfAnnotationCollection Annotations { get; } = new PdfAnnotationCollection();

        internal void Finish()
        {
            Graphics.Close();
            foreach (var a in Annotations.Items) a.WriteTo(this);
            Annotations.Items.Clear();
        }
    }

    public class PdfAnnotationCollection
    {
        internal readonly List<Pdf3DAnnotation> Items = new();
        public void Add(Pdf3DAnnotation annotation) => Items.Add(annotation);
    }
}
