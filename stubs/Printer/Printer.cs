// Stand-in for the physical printer: every sheet it is sent is saved as a numbered PNG
// (sheet-0001.png, ...) in the folder that the PRINTER_OUTPUT environment variable names,
// else in "printer-output" under the temp directory.
using System;
using System.IO;
using SkiaSharp;

namespace Printers
{
    public static class Printer
    {
        private static readonly object Lock = new object();

        public static string Print(SKBitmap sheet)
        {
            string folder = Environment.GetEnvironmentVariable("PRINTER_OUTPUT");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "printer-output");
            Directory.CreateDirectory(folder);
            lock (Lock)
            {
                int number = Directory.GetFiles(folder, "sheet-*.png").Length + 1;
                string path;
                while (File.Exists(path = Path.Combine(folder, $"sheet-{number:D4}.png")))
                    number++;
                using var data = sheet.Encode(SKEncodedImageFormat.Png, 100);
                using var file = File.Create(path);
                data.SaveTo(file);
                return path;
            }
        }
    }
}
