/*
 * Holds the title-page text and the 3D viewer settings that Pdf3DExportService reads when it
 * builds the PDF. Blank text fields are left off the title page. Coordinates are shown only when
 * either one is nonzero. The colour and the two styles configure the embedded 3D view.
 */
using System.Drawing;
using Syncfusion.Pdf.Interactive;

namespace LANNENIA.Rendering.Export
{
    public class Pdf3DExportOptions
    {
        public string ProjectName { get; set; }
        public string ProjectTitle { get; set; }
        public string Owner { get; set; }
        public string Location { get; set; }
        public string LocationID { get; set; }
        public string Fabricator { get; set; }
        public string Installer { get; set; }
        public string Client { get; set; }
        public string Comment { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public Color BackgroundColor { get; set; } = Color.FromArgb(235, 235, 235);
        public Pdf3DRenderStyle RenderStyle { get; set; }
        public Pdf3DLightingStyle LightingStyle { get; set; } = Pdf3DLightingStyle.CAD;
    }
}
