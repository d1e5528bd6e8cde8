/*
 * Fills in the first page of a PDF form and writes the result as new PDF pages. The constructor
 * records where each named form field sits. ApplyDataToPage queues one list of values per output
 * page. Save and SaveToFiles later draw each queued list as Helvetica text inside the matching
 * field rectangles. Nothing is drawn until one of the save methods runs. Save writes all queued
 * pages into one file, while SaveToFiles writes one temporary file per page and returns their
 * paths for the caller to delete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace LanviLor
{
    // Fills a template page with field values: one page for each ApplyDataToPage call.
    public class Generate
    {
        private const double MaxFontSize = 8;

        private readonly PdfDocument _template;
        private readonly bool _isDraft;
        private readonly bool _isBrowser;
        /// <summary>
        /// Field rectangles keyed by partial name. A repeated name keeps the last field's
        /// rectangle, and fields without bounds are left out, so values for them are never drawn.
        /// </summary>
        private readonly Dictionary<string, PdfRectangle> _fieldBounds = new Dictionary<string, PdfRectangle>();
        private readonly List<List<FieldData>> _pages = new List<List<FieldData>>();

        public Generate(Stream template, bool isDraft, bool isBrowser)
        {
            // The whole stream is buffered so PdfPig opens the template from bytes; the caller's
            // stream is read to its end but not closed here.
            var bytes = new MemoryStream();
            template.CopyTo(bytes);
            _template = PdfDocument.Open(bytes.ToArray());
            _isDraft = isDraft;
            _isBrowser = isBrowser;
            if (_template.TryGetForm(out var form))
            {
                foreach (AcroFieldBase field in form.Fields.Where(q => q.Bounds.HasValue))
                    _fieldBounds[field.Information.PartialName] = field.Bounds.Value;
            }
        }

        public void ApplyDataToPage(List<FieldData> fields)
        {
            _pages.Add(fields);
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Build(_pages));
        }

        public List<string> SaveToFiles()
        {
            var paths = new List<string>();
            foreach (List<FieldData> page in _pages)
            {
                // Each page gets a random file name in the temp folder, so files from one call or
                // several calls do not clash.
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                File.WriteAllBytes(path, Build(new List<List<FieldData>> { page }));
                paths.Add(path);
            }
            return paths;
        }

        private byte[] Build(List<List<FieldData>> pages)
        {
            var templatePage = _template.GetPage(1);
            using var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (List<FieldData> fields in pages)
            {
                // In browser mode the template page is copied without its annotations, so field
                // widgets do not cover the drawn text. Otherwise the page is blank and the same
                // size, carrying only the values.
                PdfPageBuilder page = _isBrowser
                    ? builder.AddPage(_template, 1, new PdfDocumentBuilder.AddPageOptions { KeepAnnotations = false })
                    : builder.AddPage(templatePage.Width, templatePage.Height);
                foreach (FieldData field in fields)
                {
                    string text = field.ToString();
                    if (text.Length == 0 || !_fieldBounds.TryGetValue(field.Name, out PdfRectangle bounds))
                        continue;
                    double widthAtOne;
                    try
                    {
                        // Measuring at size 1 gives the text width per point of font size, taken
                        // as the right end of the last glyph's baseline.
                        widthAtOne = page.MeasureText(text, 1, new PdfPoint(0, 0), font).Max(q => q.EndBaseLine.X);
                    }
                    catch (InvalidOperationException)
                    {
                        // The font has no glyph for some accented letters (such as Ñ, Ó, Ü): print the text without accents.
                        text = new string(text.Normalize(NormalizationForm.FormD).Where(q => CharUnicodeInfo.GetUnicodeCategory(q) != UnicodeCategory.NonSpacingMark)
                            .Select(q => q >= ' ' && q <= '~' ? q : '?').ToArray());
                        // For example, "Müller" decomposes into u plus a combining mark, the mark
                        // is dropped, and "Muller" is measured again.
                        widthAtOne = page.MeasureText(text, 1, new PdfPoint(0, 0), font).Max(q => q.EndBaseLine.X);
                    }
                    // The size is the smallest of 8, the field height less 2, and the width less a
                    // 4-point margin divided by the width per point. For example, a 100 by 12
                    // field with a width per point of 50 gives min(8, 10, 1.92) = 1.92.
                    double size = Math.Min(Math.Min(MaxFontSize, bounds.Height - 2), (bounds.Width - 4) / widthAtOne);
                    // The 2-point left inset matches that margin. The baseline sits half the spare
                    // height up plus 1, so bottom 100, height 12 and size 8 give 103.
                    page.AddText(text, size, new PdfPoint(bounds.Left + 2, bounds.Bottom + (bounds.Height - size) / 2 + 1), font);
                }
                if (_isDraft)
                {
                    page.SetTextAndFillColor(190, 190, 190);
                    // ResetColor returns any later drawing on this page to the default colours.
                    page.AddText("DRAFT", 120, new PdfPoint(templatePage.Width / 2 - 200, templatePage.Height / 2 - 40), font);
                    page.ResetColor();
                }
            }
            return builder.Build();
        }
    }
}
