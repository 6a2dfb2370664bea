// Stand-in for Syncfusion.Pdf.Graphics (PdfGraphics, colours, brushes, pens, standard fonts),
// written from LANNENIA's callers (Export/Pdf3DExportService.cs): drawing goes to PDFsharp's
// XGraphics with top-left coordinates. PDFsharp needs a font resolver for its fonts on every OS;
// StandardFontResolver supplies a sans face (Arial, Liberation Sans or DejaVu Sans) for Helvetica.
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PS = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    public struct PdfColor
    {
        public PdfColor(byte r, byte g, byte b) { R = r; G = g; B = b; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        internal XColor ToX() => XColor.FromArgb(R, G, B);
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToX();
    }

    public class PdfSolidBrush : PdfBrush
    {
        private readonly PdfColor _color;
        public PdfSolidBrush(PdfColor color) => _color = color;
        internal override XBrush ToX() => new XSolidBrush(_color.ToX());
    }

    public class PdfPen
    {
        private readonly PdfColor _color;
        private readonly float _width;
        public PdfPen(PdfColor color, float width) { _color = color; _width = width; }
        internal XPen ToX() => new XPen(_color.ToX(), _width);
    }

    public enum PdfFontFamily { Helvetica }

    [Flags]
    public enum PdfFontStyle { Regular = 0, Bold = 1, Italic = 2 }

    public abstract class PdfFont
    {
        internal abstract XFont ToX();

        public SizeF MeasureString(string text)
        {
            XSize s = Measure.Value.MeasureString(text ?? "", ToX());
            return new SizeF((float)s.Width, (float)s.Height);
        }

        private static readonly Lazy<XGraphics> Measure = new(() =>
            XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards));
    }

    public class PdfStandardFont : PdfFont
    {
        private readonly XFont _font;

        public PdfStandardFont(PdfFontFamily family, float size) : this(family, size, PdfFontStyle.Regular) { }

        /// <summary>
        /// Syncfusion's standard fonts are the PDF base-14 fonts, which need no font file on the
        /// machine. This stub instead loads a sans TrueType face from the machine's font folders,
        /// and it throws when it finds none.
        /// </summary>
        public PdfStandardFont(PdfFontFamily family, float size, PdfFontStyle style)
        {
            StandardFontResolver.EnsureInstalled();
            var x = XFontStyleEx.Regular;
            if (style.HasFlag(PdfFontStyle.Bold)) x |= XFontStyleEx.Bold;
            if (style.HasFlag(PdfFontStyle.Italic)) x |= XFontStyleEx.Italic;
            _font = new XFont(family.ToString(), size, x);
        }

        internal override XFont ToX() => _font;
    }

    public class PdfGraphics
    {
        private readonly PS.PdfPage _page;
        private readonly double _dx, _dy;
        private XGraphics _gfx;

        internal PdfGraphics(PS.PdfPage page, double dx, double dy) { _page = page; _dx = dx; _dy = dy; }

        // Opened on first use; closed (content written) when the document is saved.
        private XGraphics G => _gfx ??= XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append);

        public void DrawRectangle(PdfBrush brush, float x, float y, float width, float height) =>
            G.DrawRectangle(brush.ToX(), x + _dx, y + _dy, width, height);

        public void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2) =>
            G.DrawLine(pen.ToX(), x1 + _dx, y1 + _dy, x2 + _dx, y2 + _dy);

        public void DrawString(string s, PdfFont font, PdfBrush brush, float x, float y) =>
            G.DrawString(s ?? "", font.ToX(), brush.ToX(), x + _dx, y + _dy, XStringFormats.TopLeft);

        internal void Close()
        {
            _gfx?.Dispose();
            _gfx = null;
        }
    }

    /// <summary>Maps every family to one sans face found on the machine (bold/italic simulated if missing).</summary>
    internal sealed class StandardFontResolver : IFontResolver
    {
        private static readonly string[][] Families =
        {
            new[] { "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf" },
            new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf" },
            new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" },
        };
        private static readonly object Gate = new();
        private readonly string[] _files = new string[4]; // regular, bold, italic, bold italic

        internal static void EnsureInstalled()
        {
            lock (Gate)
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new StandardFontResolver();
        }

        private StandardFontResolver()
        {
            var dirs = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
            var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var dir in dirs.Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d)))
                foreach (var f in Directory.EnumerateFiles(dir, "*.ttf", SearchOption.AllDirectories))
                    found.TryAdd(Path.GetFileName(f), f);
            var family = Families.FirstOrDefault(names => found.ContainsKey(names[0]))
                ?? throw new InvalidOperationException("No sans TrueType font (Arial, Liberation Sans or DejaVu Sans) found for PDF text.");
            for (int i = 0; i < 4; i++) _files[i] = found.GetValueOrDefault(family[i]);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            int style = (isBold ? 1 : 0) | (isItalic ? 2 : 0);
            if (_files[style] != null) return new FontResolverInfo("sans" + style);
            if (style == 3 && _files[1] != null) return new FontResolverInfo("sans1", false, true);
            return new FontResolverInfo("sans0", isBold, isItalic);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(_files[faceName[^1] - '0']);
    }
}
