using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanviLor;
using LanviLor.Forms2026;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace Forms1099C.Tests
{
    /// <summary>
    /// Renders forms through the print classes and reads the PDF back with PdfPig, so every check
    /// runs on the words that actually land on each page.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// The names are distinct so that each form can be found on its page. FourForms relies on
        /// this array having at least four entries.
        /// </summary>
        private static readonly string[] Debtors = { "Ann", "Bob", "Cid", "Dee" };

        /// <summary>
        /// Four valid forms with ids 1 to 4. Only the debtor's first name and city differ, so a
        /// page's text shows which forms it holds.
        /// </summary>
        internal static List<object> FourForms()
        {
            var forms = new List<object>();
            for (int i = 0; i < 4; i++)
            {
                var form = Forms.Valid(i + 1);
                form.DEBTORS_Name1_ = Debtors[i];
                form.DEBTORS_city_ = "Town" + Debtors[i];
                forms.Add(form);
            }
            return forms;
        }

        /// <summary>
        /// Each page's words are joined with single spaces, so expected phrases must be written
        /// with single spaces between words.
        /// </summary>
        private static List<string> PageTexts(IPrint printClass, List<object> forms, PrintParameters parameters)
        {
            using var document = PdfDocument.Open(printClass.PrintToPDF(forms, parameters));
            return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
        }

        /// <summary>
        /// Counts non-overlapping occurrences. For example, "abab" with "ab" gives (4 - 0) / 2 = 2.
        /// The part must not be empty, or this divides by zero.
        /// </summary>
        private static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        [Theory]
        [InlineData(typeof(Print_5137_1099C_2026_OUTPUT), 3)]
        [InlineData(typeof(Print_5138_1099C_2026_OUTPUT), 3)]
        [InlineData(typeof(Print_5138_1099C_2026_FrVwng), 1)]
        [InlineData(typeof(Print_1099C_Backer_2026_FrVwng), 1)]
        public void FormsFillTheSlotsInTurn(Type printType, int formsPerPage)
        {
            var pages = PageTexts((IPrint)Activator.CreateInstance(printType), FourForms(), new PrintParameters());
            // Ceiling division: 4 forms at 3 per page gives (4 + 2) / 3 = 2 pages, and at 1 per
            // page gives 4.
            Assert.Equal((4 + formsPerPage - 1) / formsPerPage, pages.Count);
            for (int i = 0; i < 4; i++)
            {
                // Forms fill slots in list order, so with 3 per page the fourth form (i = 3) is on
                // the second page.
                string page = pages[i / formsPerPage];
                Assert.Contains($"{Debtors[i]} Q Public", page);
                Assert.Contains($"Town{Debtors[i]}, IL 61602", page);
                // Each form must appear on exactly one page, which rules out the default layout
                // repeating a form across pages.
                Assert.Single(pages, q => q.Contains($"{Debtors[i]} Q Public"));
            }
        }

        [Fact]
        public void BackerGivesItsPageForEachForm()
        {
            // A backer page carries only the instructions: one page per form and no debtor data.
            var pages = PageTexts(new Print_5138_1099C_2026_Backer(), FourForms().Take(2).ToList(), new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.BROWSER });
            Assert.Equal(2, pages.Count);
            Assert.All(pages, q => Assert.Contains("Instructions for Debtor", q));
            Assert.All(pages, q => Assert.DoesNotContain("Public", q));
        }

        [Fact]
        public void OnePerPageRepeatsEachFormInEverySlot()
        {
            var pages = PageTexts(new Print_5138_1099C_2026_OUTPUT(), FourForms().Take(2).ToList(), new PrintParameters
            {
                FormKind = PrintParameters.FormKindEnum.ONE_PER_PAGE,
                DefaultData = new List<FieldData> { new FieldDataString { Name = "CREDITORS_contact_name_#1", Value = "Pat Lee" } }
            });
            Assert.Equal(2, pages.Count);
            // In ONE_PER_PAGE the single form fills all three slots, yet the default contact name
            // is expected only once per page.
            Assert.Equal(3, Count(pages[0], "TownAnn, IL 61602"));
            Assert.Equal(1, Count(pages[0], "Pat Lee"));
            Assert.Equal(3, Count(pages[1], "TownBob, IL 61602"));
            // The second form must not leak onto the first form's page.
            Assert.DoesNotContain("Bob", pages[0]);
        }

        [Fact]
        public void ValuesAreWrittenInTheirTemplateFields()
        {
            var template = PdfDocument.Open(Assembly.GetAssembly(typeof(Generate)).GetManifestResourceStream(Print_5137_1099C_2026_OUTPUT.RESOURCE_NAME));
            template.TryGetForm(out var form);
            // "#2" is the second slot's field. Its rectangle comes from the embedded template, not
            // from the rendered output.
            var bounds = form.Fields.Single(q => q.Information.PartialName == "DEBTORS_TIN_#2").Bounds.Value;

            using var document = PdfDocument.Open(new Print_5137_1099C_2026_OUTPUT().PrintToPDF(FourForms(), new PrintParameters()));
            // PDF y grows upward, so sorting by Bottom descending lists the top slot first.
            // ElementAt(1) takes the TIN in the second slot.
            Word tin = document.GetPage(1).GetWords().Where(q => q.Text == "123-45-6789").OrderByDescending(q => q.BoundingBox.Bottom).ElementAt(1);
            // All four edges must fall inside the field's rectangle, so the text neither spills
            // over nor is merely near the field.
            Assert.InRange(tin.BoundingBox.Left, bounds.Left, bounds.Right);
            Assert.InRange(tin.BoundingBox.Right, bounds.Left, bounds.Right);
            Assert.InRange(tin.BoundingBox.Bottom, bounds.Bottom, bounds.Top);
            Assert.InRange(tin.BoundingBox.Top, bounds.Bottom, bounds.Top);
        }

        [Fact]
        public void DraftDefaultDataAndPrintType()
        {
            var parameters = new PrintParameters
            {
                IsDraft = true,
                PrintType = PrintParameters.PrintTypeEnum.BROWSER,
                DefaultData = new List<FieldData> { new FieldDataString { Name = "CREDITORS_contact_name_#1", Value = "Pat Lee" } }
            };
            // A browser draft shows the DRAFT mark, the default data and the form's printed
            // labels.
            var browser = PageTexts(new Print_5138_1099C_2026_FrVwng(), FourForms().Take(2).ToList(), parameters);
            Assert.All(browser, q => Assert.Contains("DRAFT", q));
            Assert.All(browser, q => Assert.Contains("Pat Lee", q));
            Assert.All(browser, q => Assert.Contains("CREDITORS federal ID no", q));

            // Default parameters mean not a draft and not browser output: the labels are left off
            // and only the data is printed.
            var printer = PageTexts(new Print_5138_1099C_2026_FrVwng(), FourForms().Take(2).ToList(), new PrintParameters());
            Assert.All(printer, q => Assert.DoesNotContain("CREDITORS federal ID no", q));
            Assert.All(printer, q => Assert.DoesNotContain("DRAFT", q));
            Assert.All(printer, q => Assert.Contains("12-3456789", q));
        }

        [Fact]
        public void LettersTheFontLacksArePrintedWithoutAccents()
        {
            var form = Forms.Valid();
            form.DEBTORS_Address1_ = "URB. LA MUÑECA";
            string page = PageTexts(new Print_5138_1099C_2026_FrVwng(), new List<object> { form }, new PrintParameters()).Single();
            Assert.Contains("URB. LA MUNECA", page);
        }

        [Fact]
        public void ListWithoutA1099CThrows()
        {
            // Assert.Throws needs the exact type Exception; a subclass would fail the test.
            var exception = Assert.Throws<Exception>(() => new Print_5137_1099C_2026_OUTPUT().PrintToPDF(new List<object> { "not a form" }, new PrintParameters()));
            Assert.Equal("No printable forms found", exception.Message);
        }
    }
}
