/*
 * Prints forms through the print classes and inspects the PNG sheets that Printer.Print writes.
 * Each print points the process-wide PRINTER_OUTPUT variable at a new temporary folder, so sheet
 * numbers start from one; the variable stays set afterwards. Offsets are checked by locating the
 * dark content on the single sheet that one form produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanviLor;
using LanviLor.Forms2026;
using SkiaSharp;
using Xunit;

namespace Forms1099C.Tests
{
    public class PhysicalPrintTests
    {
        private static string[] PrintSheets(IPhysicalPrint printClass, List<object> forms, PrintParameters parameters)
        {
            string folder = Path.Combine(Path.GetTempPath(), "printer-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", folder);
            printClass.Print(forms, parameters);
            // Sorting by name puts sheet-0001 before sheet-0002.
            return Directory.GetFiles(folder, "*.png").OrderBy(q => q).ToArray();
        }

        // The top-left corner of the dark content of the first sheet, in pixels.
        private static SKPointI FirstDark(PrintParameters parameters)
        {
            string sheet = PrintSheets(new Print_5138_1099C_2026_FrVwng(), new List<object> { Forms.Valid() }, parameters).Single();
            using var bitmap = SKBitmap.Decode(sheet);
            // Left and top are tracked separately, so the result is the bounding-box corner, not
            // necessarily a dark pixel. With no dark pixel both stay int.MaxValue.
            int left = int.MaxValue, top = int.MaxValue;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).Red < 128)
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                    }
            return new SKPointI(left, top);
        }

        [Fact]
        public void PrintSendsOneSheetAPageAndRemovesThePageFiles()
        {
            int pageFiles = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Length;
            var sheets = PrintSheets(new Print_5137_1099C_2026_OUTPUT(), PrintTests.FourForms(), new PrintParameters());
            Assert.Equal(new[] { "sheet-0001.png", "sheet-0002.png" }, sheets.Select(Path.GetFileName));
            using var first = SKBitmap.Decode(sheets[0]);
            // A letter page of 612 by 792 points at 2 pixels per point.
            Assert.Equal((612 * 2, 792 * 2), (first.Width, first.Height));
            // The temporary PDF files are gone after printing.
            Assert.Equal(pageFiles, Directory.GetFiles(Path.GetTempPath(), "*.pdf").Length);

            string notAFolder = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PRINTER_OUTPUT", notAFolder);
            // A file path given as the output folder makes folder creation throw, yet the PDF
            // files must still be deleted.
            Assert.ThrowsAny<IOException>(() => new Print_5137_1099C_2026_OUTPUT().Print(PrintTests.FourForms(), new PrintParameters()));
            Assert.Equal(pageFiles, Directory.GetFiles(Path.GetTempPath(), "*.pdf").Length);
            File.Delete(notAFolder);
        }

        [Fact]
        public void OffsetMovesThePrintedContent()
        {
            SKPointI plain = FirstDark(new PrintParameters());
            SKPointI moved = FirstDark(new PrintParameters { PrePrintedOffset = new SKPoint(36, 18) });
            // (36, 18) points is (72, 36) pixels, with one pixel of slack either way.
            Assert.InRange(moved.X - plain.X, 71, 73);
            Assert.InRange(moved.Y - plain.Y, 35, 37);
        }

        [Fact]
        public void SizeOffsetScalesThePrintedContent()
        {
            SKPointI plain = FirstDark(new PrintParameters());
            // Adding the page size in points doubles the drawn page, so the content corner doubles
            // too, within 3 pixels.
            SKPointI scaled = FirstDark(new PrintParameters { PrePrintedSizeOffset = new SKSize(612, 792) });
            Assert.InRange(scaled.X, plain.X * 2 - 3, plain.X * 2 + 3);
            Assert.InRange(scaled.Y, plain.Y * 2 - 3, plain.Y * 2 + 3);
        }
    }
}
