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
            return Directory.GetFiles(folder, "*.png").OrderBy(q => q).ToArray();
        }

        [Fact]
        public void PrintSendsOneSheetAPage()
        {
            var forms = Enumerable.Range(1, 4).Select(i => (object)Forms.Valid(i)).ToList();
            var sheets = PrintSheets(new Print_5137_1099C_2026_OUTPUT(), forms, new PrintParameters());
            Assert.Equal(2, sheets.Length);
            File.Copy(sheets[0], "/tmp/gen/sheet1.png", true);
        }
    }
}
