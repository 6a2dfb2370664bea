/*
 * Exports a WPF Model3DGroup to a two-page A4 PDF that embeds an interactive 3D view. Export first
 * flattens every mesh in the model tree into world-space triangles and writes them as binary STL
 * into a fresh temporary folder. An external converter, a compiled exe if one is found and
 * otherwise a Python script, turns that STL into U3D. Syncfusion then builds a title page filled
 * from Pdf3DExportOptions and a second page whose 3D annotation loads the U3D file. The steps must
 * run in this order, because each one reads the file the previous step wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;

namespace LANNENIA.Rendering.Export
{
    public class Pdf3DExportService
    {
        /// <summary>
        /// When true, the temporary folder is not deleted, and the STL and U3D files are also
        /// copied beside the output PDF under its base name.
        /// </summary>
        public bool SaveDebugFiles { get; set; }
        /// <summary>
        /// Used only for the script fallback; when null, the plain command "python" is started
        /// instead.
        /// </summary>
        public string PythonPath { get; set; }

        public void Export(Model3DGroup model, string filePath, Pdf3DExportOptions options)
        {
            // Requires an OS major version of 10 or higher and throws before any files are created
            // otherwise.
            if (Environment.OSVersion.Version.Major < 10)
                throw new PlatformNotSupportedException("3D PDF export requires Windows 10 or later.\n" + $"Current OS: Windows {Environment.OSVersion.Version}");
            if (model == null) throw new ArgumentNullException(nameof(model), "No 3D model available for export.");

            // A GUID-named folder per call keeps repeated or concurrent exports from overwriting
            // each other's intermediate files.
            string tempRoot = Path.Combine(Path.GetTempPath(), "LANNENIA_3DPDF_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempRoot);

            try
            {
                string stlPath = Path.Combine(tempRoot, "tower_model.stl");
                string u3dPath = Path.Combine(tempRoot, "tower_model.u3d");

                ExportStl(model, stlPath);
                // ExportStl creates no file when it finds no triangles, so a missing or
                // zero-length STL means the model had no mesh geometry.
                if (!File.Exists(stlPath) || new FileInfo(stlPath).Length == 0)
                    throw new InvalidOperationException("The 3D model contains no triangle geometry to export.");

                if (SaveDebugFiles) CopyDebugFile(stlPath, filePath, ".stl");

                ConvertStlToU3d(stlPath, u3dPath);
                // A U3D file under 100 bytes counts as a failed conversion even when the converter
                // exited with code 0.
                if (!File.Exists(u3dPath) || new FileInfo(u3dPath).Length < 100)
                    throw new InvalidOperationException("U3D conversion produced no output or an empty file.\n" +
                        "Check that Python and PyMeshLab are installed:\n" +
                        "  pip install pymeshlab");

                if (SaveDebugFiles) CopyDebugFile(u3dPath, filePath, ".u3d");

                BuildPdf(u3dPath, filePath, options);
            }
            finally
            {
                // Cleanup is best effort: errors are swallowed so they cannot hide an exception
                // thrown inside the try block.
                if (!SaveDebugFiles)
                {
                    try { Directory.Delete(tempRoot, true); } catch { }
                }
            }
        }

        // ── STL Export ───────────────────────────────────────────────

        private static void ExportStl(Model3DGroup model, string stlPath)
        {
            // Binary STL layout: an 80-byte header, a uint32 triangle count, then 50 bytes per
            // triangle (12 floats plus a 2-byte attribute); 10 triangles give 80 + 4 + 500 = 584
            // bytes.
            var triangles = new List<(Point3D A, Point3D B, Point3D C, Vector3D N)>();
            CollectTriangles(model, Matrix3D.Identity, triangles);
            if (triangles.Count == 0) return;

            using var fs = File.Create(stlPath);
            using var writer = new BinaryWriter(fs);
            var header = new byte[80];
            var t = System.Text.Encoding.ASCII.GetBytes("LANNENIA Renderer Tower Model");
            // The header text is copied into a zero-filled buffer, so shorter text is padded with
            // zeros and anything past 80 bytes would be cut off.
            Array.Copy(t, header, Math.Min(t.Length, 80));
            writer.Write(header);
            writer.Write((uint)triangles.Count);

            foreach (var tri in triangles)
            {
                var a = tri.A; var b = tri.B; var c = tri.C; var n = tri.N;
                // Each vector is written as (X, Z, -Y), a quarter turn about the X axis; for
                // example, (1, 2, 3) becomes (1, 3, -2). Because this is a pure rotation, normals
                // and vertices stay consistent and triangle winding is kept.
                writer.Write((float)n.X); writer.Write((float)n.Z);  writer.Write((float)(-n.Y));
                writer.Write((float)a.X); writer.Write((float)a.Z);  writer.Write((float)(-a.Y));
                writer.Write((float)b.X); writer.Write((float)b.Z);  writer.Write((float)(-b.Y));
                writer.Write((float)c.X); writer.Write((float)c.Z);  writer.Write((float)(-c.Y));
                // The attribute byte count is always written as zero.
                writer.Write((ushort)0);
            }
        }

        /// <summary>
        /// Depth-first walk that accumulates transforms: a node's own Transform.Value is multiplied
        /// before the parent's matrix, so under WPF's row-vector convention local transforms apply
        /// first. Only a MeshGeometry3D inside a GeometryModel3D adds triangles; lights and other
        /// geometry types are skipped.
        /// </summary>
        private static void CollectTriangles(Model3D model, Matrix3D parentTransform, List<(Point3D A, Point3D B, Point3D C, Vector3D N)> triangles)
        {
            var transform = parentTransform;
            if (model.Transform != null) transform = model.Transform.Value * parentTransform;

            if (model is GeometryModel3D geo && geo.Geometry is MeshGeometry3D mesh)
            {
                // Meshes with no positions or fewer than three indices are skipped entirely.
                if (mesh.Positions?.Count > 0 && mesh.TriangleIndices?.Count >= 3)
                {
                    var pos = mesh.Positions; var idx = mesh.TriangleIndices;
                    for (int i = 0; i < idx.Count; i += 3)
                    {
                        var a = transform.Transform(pos[idx[i]]);
                        var b = transform.Transform(pos[idx[i + 1]]);
                        var c = transform.Transform(pos[idx[i + 2]]);
                        // The normal is (b - a) × (c - a), taken after transforming the vertices;
                        // for a = (0,0,0), b = (1,0,0), c = (0,1,0) it is (0,0,1). Degenerate
                        // triangles whose normal length is at most 1e-10 get (0,0,1) instead,
                        // which avoids normalizing a zero vector.
                        var n = Vector3D.CrossProduct(b - a, c - a);
                        if (n.Length > 1e-10) n.Normalize(); else n = new Vector3D(0, 0, 1);
                        triangles.Add((a, b, c, n));
                    }
                }
            }
            else if (model is Model3DGroup grp)
            {
                foreach (var child in grp.Children) CollectTriangles(child, transform, triangles);
            }
        }

        // ── STL → U3D Conversion (EXE first, Python fallback) ───────

        private void ConvertStlToU3d(string stlPath, string u3dPath)
        {
            string appDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

            // Try compiled EXE first (no Python needed)
            string exe = FindFile("stl_to_u3d.exe", appDir);
            // When both converters exist, the compiled one wins; it receives the quoted input and
            // output paths as its two arguments.
            if (exe != null)
            {
                RunProcess(exe, $"\"{stlPath}\" \"{u3dPath}\"");
                return;
            }

            // Fall back to Python script
            string py = FindFile("stl_to_u3d.py", appDir);
            if (py == null)
                throw new FileNotFoundException(
                    "Cannot find stl_to_u3d.exe or stl_to_u3d.py.\n\n" +
                    "Place one of these next to LANNENIA3D.exe or in a Tools/ subfolder.\n" +
                    "To create stl_to_u3d.exe, run:\n" +
                    "  pip install pyinstaller\n" +
                    "  pyinstaller --onefile stl_to_u3d.py");

            // The script path becomes the interpreter's first argument, followed by the STL and
            // U3D paths.
            RunProcess(PythonPath ?? "python", $"\"{py}\" \"{stlPath}\" \"{u3dPath}\"");
        }

        /// <summary>
        /// The process starts with no shell and no window, and both output streams are redirected
        /// so they can go into error messages. A Win32Exception from Start, raised for example when
        /// the program cannot be found, is rethrown as a FileNotFoundException that keeps the
        /// original as its inner exception.
        /// </summary>
        private static void RunProcess(string exe, string arguments)
        {
            var psi = new ProcessStartInfo
            {
                FileName = exe, Arguments = arguments,
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };

            using var proc = new Process { StartInfo = psi };
            try { proc.Start(); }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new FileNotFoundException(
                    $"Could not start: {exe}\n\n" +
                    "If using Python, install from: https://www.python.org/downloads/\n" +
                    "Then run: pip install pymeshlab\n\n" +
                    $"System error: {ex.Message}", exe, ex);
            }

            // Both streams are read to the end before waiting. Stderr is drained in the
            // background while stdout is read, so neither pipe can fill and stall the converter.
            var stderrTask = proc.StandardError.ReadToEndAsync();
            string stdout = proc.StandardOutput.ReadToEnd();
            string stderr = stderrTask.Result;

            // Waits up to 120,000 ms; on timeout it tries to kill the process, ignores any error
            // from that, and throws a TimeoutException.
            if (!proc.WaitForExit(120_000))
            { try { proc.Kill(); } catch { } throw new TimeoutException("STL to U3D conversion timed out (>2 min)."); }

            // Any nonzero exit code is reported with both captured streams included, so converter
            // errors reach the user.
            if (proc.ExitCode != 0)
                throw new InvalidOperationException(
                    $"STL to U3D conversion failed.\n" +
                    $"Exit code: {proc.ExitCode}\n" +
                    $"stdout: {stdout}\n" +
                    $"stderr: {stderr}\n\n" +
                    "Make sure PyMeshLab is installed: pip install pymeshlab");
        }

        /// <summary>Searches appDir, then appDir/Tools, then appDir/Export.</summary>
        private static string FindFile(string fileName, string appDir)
        {
            // A null directory returns null, which callers treat the same as "not found".
            if (appDir == null) return null;
            foreach (var sub in new[] { appDir, Path.Combine(appDir, "Tools"), Path.Combine(appDir, "Export") })
            {
                string path = Path.Combine(sub, fileName);
                if (File.Exists(path)) return path;
            }
            return null;
        }

        // ── PDF Builder ──────────────────────────────────────────────

        private static void BuildPdf(string u3dPath, string pdfPath, Pdf3DExportOptions options)
        {
            // Zero margins make drawing coordinates start at the sheet edge, which the title page
            // and the 3D page rely on. The using block disposes the document after Save.
            using (var doc = new PdfDocument())
            {
                doc.PageSettings.Size = PdfPageSize.A4;
                doc.PageSettings.Margins = new PdfMargins { All = 0 };

                // Page 1: title page
                BuildTitlePage(doc, options);

                // Page 2: 3D model viewer
                Build3DModelPage(doc, u3dPath, options);

                doc.Save(pdfPath);
            }

        }

        // Title page
        private static void BuildTitlePage(PdfDocument doc, Pdf3DExportOptions options)
        {
            // The variable y is a running cursor in points that moves down the page: the accent
            // bar covers 0–6, the brand line sits at 30, the divider at 55 and the title at 135.
            var page = doc.Pages.Add();
            var g = page.Graphics;
            float W = page.Size.Width;
            float H = page.Size.Height;
            
            var darkBlue = new PdfColor(45, 60, 82);
            var accentColor = new PdfColor(70, 130, 180);
            var lightBg = new PdfColor(240, 240, 240);
            var borderColor = new PdfColor(180, 180, 180);
            var textDark = new PdfColor(50, 50, 50);
            
            var brandFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Regular);
            var titleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 28, PdfFontStyle.Bold);
            var subtitleFont = new PdfStandardFont(PdfFontFamily.Helvetica, 16, PdfFontStyle.Regular);
            var labelFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Bold);
            var valueFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Regular);
            var subValueFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Italic);
            _ = new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Regular); //footerFont not used
            
            float margin = 50;
            float y;
            float leftX = margin;
            float contentWidth = W - (margin * 2);
            float labelWidth = 120;
            float colGap = 10;
            
            // Top accent bar
            g.DrawRectangle(new PdfSolidBrush(darkBlue), 0, 0, W, 6);
            y = 30;
            string company, appVersion, path;
            // Only the returned name is used; the three out values are ignored, and the brand line
            // is drawn only when the name is non-empty.
            string licensedToShortname = LANNENIA.Common.Helpers.LanneniaPaths.Instance.ReadCompanyNameFromDMI(out company, out appVersion, out path);

            if (!string.IsNullOrEmpty(licensedToShortname))
                g.DrawString("Generated by LANNENIA Renderer | Licensed to: " + licensedToShortname, brandFont, new PdfSolidBrush(darkBlue), leftX, y);
            y += 25;
            
            // Divider
            g.DrawLine(new PdfPen(accentColor, 1.5f), leftX, y, W - margin, y);
            y += 80;
            
            // Title
            string title = !string.IsNullOrWhiteSpace(options.ProjectName) ? options.ProjectName : "Untitled Project";
            // Centring uses x = (W − width) / 2; on an A4 page 595 points wide, a 300-point title
            // starts at 147.5.
            var titleSize = titleFont.MeasureString(title);
            float titleX = (W - titleSize.Width) / 2;
            g.DrawString(title, titleFont, new PdfSolidBrush(darkBlue), titleX, y);
            
            // Project Title (if provided)
            if (!string.IsNullOrWhiteSpace(options.ProjectTitle))
            {
                // The subtitle goes 12 points below the title, and the cursor then moves past
                // whichever of the two lines was drawn last.
                y += titleSize.Height + 12;
                var subtitleSize = subtitleFont.MeasureString(options.ProjectTitle);
                float subtitleX = (W - subtitleSize.Width) / 2;
                g.DrawString(options.ProjectTitle, subtitleFont, new PdfSolidBrush(textDark), subtitleX, y);
                y += subtitleSize.Height;
            }
            else
            {
                y += titleSize.Height;
            }
            
            y += 30;
            
            // Decorative accent under title
            float centerX = W / 2;
            // A 120-point rule is centred on the page, 30 points below the title block.
            g.DrawLine(new PdfPen(accentColor, 2), centerX - 60, y, centerX + 60, y);
            y += 40;
            
            // Info section (only show fields with values)
            float labelX = leftX + 40;
            // Labels start at 90 points (50 + 40) and values at 220 points (90 + 120 + 10).
            float valueX = labelX + labelWidth + colGap;
            float lineHeight = 28;
            
            // Collect non-empty fields
            var fields = new List<(string Label, string Value)>();
            
            if (!string.IsNullOrWhiteSpace(options.Owner))
                fields.Add(("Owner", options.Owner));
            if (!string.IsNullOrWhiteSpace(options.Client))
                fields.Add(("Client", options.Client));
            if (!string.IsNullOrWhiteSpace(options.Location))
            {
                string loc = options.Location;
                if (!string.IsNullOrWhiteSpace(options.LocationID))
                    loc += "  (" + options.LocationID + ")";
                fields.Add(("Location", loc));
            }
            
            // Coordinates are added unless both are exactly zero, so a site at 0°, 0° is omitted;
            // each value is shown with five decimals.
            if (options.Latitude != 0 || options.Longitude != 0)
                fields.Add(("Coordinates", $"{options.Latitude:F5}°, {options.Longitude:F5}°"));
            
            if (!string.IsNullOrWhiteSpace(options.Fabricator))
                fields.Add(("Fabricator", options.Fabricator));
            if (!string.IsNullOrWhiteSpace(options.Installer))
                fields.Add(("Installer", options.Installer));
            if (!string.IsNullOrWhiteSpace(options.Comment))
                fields.Add(("Comment", options.Comment));
            
            // Draw box around info if there are fields
            if (fields.Count > 0)
            {
                // The box height is rows × 28 + 16, so 3 fields give 100; the box starts 8 points
                // above the first row and is W − 160 wide.
                float boxHeight = (fields.Count * lineHeight) + 16;
                g.DrawRectangle(new PdfSolidBrush(lightBg), labelX - 10, y - 8, contentWidth - 60, boxHeight);
                
                // Draw fields
                foreach (var field in fields)
                {
                    string label = field.Label;
                    string value = field.Value;
                    g.DrawString(label + ":", labelFont, new PdfSolidBrush(darkBlue), labelX, y);
                    g.DrawString(value, valueFont, new PdfSolidBrush(textDark), valueX, y);
                    y += lineHeight;
                }
            }
            
            // Date
            y = H - 100;
            // Uses local time with the full month name, formatted in the current culture.
            string dateCreated = $"Created: {DateTime.Now:MMMM dd, yyyy}";
            g.DrawString(dateCreated, subValueFont, new PdfSolidBrush(borderColor), leftX, y);
            
            
            // Copyright footer
            DrawCopyrightFooter(g, W, H);
            
            // Bottom accent bar
            g.DrawRectangle(new PdfSolidBrush(darkBlue), 0, H - 6, W, 6);
        }
        
        // 3D Model viewer page
        private static void Build3DModelPage(PdfDocument doc, string u3dPath, Pdf3DExportOptions options)
        {
            var page = doc.Pages.Add();
            float W = page.Size.Width;
            float H = page.Size.Height;
            var headerFont = new PdfStandardFont(PdfFontFamily.Helvetica, 14, PdfFontStyle.Bold);
            
            // Header
            string headerTitle = !string.IsNullOrWhiteSpace(options.ProjectName)
                ? options.ProjectName + " — 3D Model" : "3D Tower Model";
            page.Graphics.DrawString(headerTitle, headerFont,
                new PdfSolidBrush(new PdfColor(45, 60, 82)), 30, 20);
            
            // 3D Annotation
            var annotation = new Pdf3DAnnotation(new RectangleF(
                30, 55, W - 60, H - 100), u3dPath);
            // The annotation spans from x = 30 and y = 55, below the header at 20, and is W − 60
            // wide by H − 100 tall, which leaves 45 points for the footer. Activating on page open
            // with the toolbar shown loads the model without a click.
            annotation.Activation = new Pdf3DActivation { ActivationMode = Pdf3DActivationMode.PageOpen, ShowToolbar = true };

            var view = new Pdf3DView();
            view.ViewNodeName = "Default";
            view.InternalName = "Default";
            view.ExternalName = "Default";
            // Only R, G and B are copied, so any alpha in BackgroundColor is ignored; the
            // background then fills the whole annotation.
            view.Background = new Pdf3DBackground(new PdfColor(options.BackgroundColor.R, options.BackgroundColor.G, options.BackgroundColor.B));
            view.Background.ApplyToEntireAnnotation = true;
            view.RenderMode = new Pdf3DRendermode(options.RenderStyle);
            view.LightingScheme = new Pdf3DLighting();
            view.LightingScheme.Style = options.LightingStyle;
            // The view is attached to the annotation before the annotation is added to the page.
            annotation.Views.Add(view);
            page.Annotations.Add(annotation);
            
            
            // Copyright footer
            DrawCopyrightFooter(page.Graphics, W, H);
        }
        
        // Helper method for copyright footer
        private static void DrawCopyrightFooter(PdfGraphics gfx, float pageW, float pageH)
        {
            // Both pages call this, so the footer is centred 22 points above the bottom edge of
            // each page.
            var footerFont = new PdfStandardFont(PdfFontFamily.Helvetica, 7.5f);
            var footerBrush = new PdfSolidBrush(new PdfColor(150, 150, 150));
            
            // The year comes from the clock at the time the PDF is built.
            string copyright = $"© {DateTime.Now.Year} Calbezo Inc. | www.vendor.example | support@vendor.example";
            
            var sz = footerFont.MeasureString(copyright);
            float x = (pageW - sz.Width) / 2;
            float y = pageH - 22;
            
            gfx.DrawString(copyright, footerFont, footerBrush, x, y);
        }
        
        // Debug file copy helper
        private static void CopyDebugFile(string sourcePath, string pdfPath, string extension)
        {
            // A copy takes the PDF's folder and base name with the new extension and overwrites
            // any existing file, so tower.pdf gets tower.stl. A null directory falls back to "",
            // which makes the path relative.
            string dir = Path.GetDirectoryName(pdfPath) ?? "";
            string nameNoExt = Path.GetFileNameWithoutExtension(pdfPath);
            string debugCopy = Path.Combine(dir, nameNoExt + extension);
            File.Copy(sourcePath, debugCopy, true);
        }
    }
    
}
