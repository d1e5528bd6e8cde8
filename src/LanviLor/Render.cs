/*
 * Prints PDF files from a list of paths. Each file is rasterised at 144 DPI and each page is drawn
 * onto a white sheet of the same pixel size, which goes to Printer.Print. The offsets move and
 * stretch the drawn page, not the sheet, so content pushed past an edge is cut off. The files are
 * deleted afterwards whether printing succeeds or throws.
 */
using System.Collections.Generic;
using System.IO;
using PDFtoImage;
using Printers;
using SkiaSharp;

namespace LanviLor
{
    // Prints PDF pages: each page is rendered and drawn on a sheet of its size, shifted and resized
    // by the pre-printed offsets (points), and sent to the printer.
    public class Render
    {
        private const int Dpi = 144;

        private readonly List<string> _paths;
        private readonly SKPoint _prePrintedOffset;
        private readonly SKSize _prePrintedSizeOffset;

        public Render(List<string> paths, SKPoint prePrintedOffset, SKSize prePrintedSizeOffset)
        {
            _paths = paths;
            _prePrintedOffset = prePrintedOffset;
            _prePrintedSizeOffset = prePrintedSizeOffset;
        }

        public void PrintPdf()
        {
            // Offsets are in points and bitmaps in pixels. 144 / 72 = 2 pixels per point, so an
            // offset of (36, 18) moves the page by (72, 36) pixels.
            float scale = Dpi / 72f;
            try
            {
                foreach (string path in _paths)
                {
                    byte[] pdf = File.ReadAllBytes(path);
                    foreach (SKBitmap page in Conversion.ToImages(pdf, options: new RenderOptions { Dpi = Dpi, BackgroundColor = SKColors.White }))
                    {
                        using (page)
                        using (var sheet = new SKBitmap(page.Width, page.Height))
                        {
                            using (var canvas = new SKCanvas(sheet))
                            {
                                canvas.Clear(SKColors.White);
                                // Size offsets are added to the page's pixel size. A 1224 by 1584
                                // pixel page with (612, 792) points becomes 2448 by 3168 pixels,
                                // drawn at twice the size.
                                var target = SKRect.Create(_prePrintedOffset.X * scale, _prePrintedOffset.Y * scale,
                                    page.Width + _prePrintedSizeOffset.Width * scale, page.Height + _prePrintedSizeOffset.Height * scale);
                                canvas.DrawBitmap(page, target);
                            }
                            Printer.Print(sheet);
                        }
                    }
                }
            }
            finally
            {
                // This runs after a render or print failure too, so no listed file stays behind.
                _paths.ForEach(File.Delete);
            }
        }
    }
}
