using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanviLor;
using LanviLor.Forms2026;
using UglyToad.PdfPig;
using Xunit;

namespace Forms1099C.Tests
{
    public class PrintTests
    {
        private static List<object> FourForms()
        {
            var forms = new List<object>();
            string[] names = { "Ann", "Bob", "Cid", "Dee" };
            for (int i = 0; i < 4; i++)
            {
                var form = Forms.Valid(i + 1);
                form.DEBTORS_Name1_ = names[i];
                form.DEBTORS_city_ = "Town" + i;
                forms.Add(form);
            }
            return forms;
        }

        private static List<string> PageTexts(Stream pdf)
        {
            using var document = PdfDocument.Open(pdf);
            return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
        }

        [Fact]
        public void OutputPutsThreeFormsOnAPage()
        {
            var pages = PageTexts(new Print_5138_1099C_2026_OUTPUT().PrintToPDF(FourForms(), new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.BROWSER }));
            File.WriteAllText("/tmp/gen/pages.txt", string.Join("\n----\n", pages));
            Assert.Equal(2, pages.Count);
        }
    }
}
