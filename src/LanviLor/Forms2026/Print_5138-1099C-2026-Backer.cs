/*
 * Builds filled pages of an embedded PDF template from the 1099-C records in an object list and
 * delivers them as a MemoryStream or as a print job. The two public methods follow one pipeline:
 * filter with ExtractOperableItems, convert each form with ToFieldData, group and number fields
 * with FillFormsData, and then apply each page to a Generate made from the resource stream.
 * PrintToPDF round-trips the result through a temporary file, while Print passes the saved file
 * paths to Render.
 */
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Draw;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FireFormData.Forms2026;
using FireFormInterfaces.Forms2026;
using SkiaSharp;
using System.Drawing.Printing;
using System.Reflection;

namespace LanviLor.Forms2026
{
    /// <summary>
    /// No instance state is kept, so concurrent calls share nothing but the constants below.
    /// </summary>
    [FireFormInterfaces.FormType("1099-C")]
    [FireFormInterfaces.FormYear(2026)]
    [FireFormInterfaces.Print("5138-1099C-2026-Backer.pdf")]
    public class Print_5138_1099C_2026_Backer : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// This must equal the embedded resource's manifest name, or the template stream passed to
        /// Generate is null.
        /// </summary>
        public const string RESOURCE_NAME           = "de5cdc46-a0b5-426a-9668-f8244e6d828c";
        /// <summary>
        /// A value of 0 changes how FillFormsData behaves. In repeat mode its slot loop never runs,
        /// so each form yields an empty page list. In packing mode 1 &gt;= 0 holds for every form,
        /// so each form gets its own page with suffix "1".
        /// </summary>
        public const int FORMS_PER_PAGE             = 0;

        /// <summary>
        /// Filters by runtime type against I_1099_C and keeps input order. A null entry throws when
        /// GetType is called.
        /// </summary>
        public List<I_1099_C> ExtractOperableItems(List<object> objects)
        {
            var iType = typeof(I_1099_C);
            return objects
                                    .Where(q => iType.IsAssignableFrom(q.GetType()))
                                    .Select(q => (I_1099_C)q)
                                    .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_C> extractedForms = ExtractOperableItems(forms);
            // An input with no 1099-C items is rejected before any template work starts.
            if (extractedForms.Count == 0) throw new Exception("No printable forms found");

            // Class Dependent
            List<List<FieldData>> formsData = new List<List<FieldData>>();

            foreach (I_1099_C form in extractedForms)
            {
                var form1099C = form as _1099_C;
                // The item is cast to the concrete _1099_C before ToFieldData is called, giving
                // one field list per form.
                List<FieldData> fieldsFrom1099C = form1099C.ToFieldData();

                formsData.Add(fieldsFrom1099C);
            }

            // The boolean chooses repeat mode when FormKind is ONE_PER_PAGE and packing mode
            // otherwise.
            var formsPerRecipient = FillFormsData(formsData, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.ONE_PER_PAGE), parameters.DefaultData);

            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.BROWSER));

            foreach (List<FieldData> fields in formsPerRecipient)
            {
                generate.ApplyDataToPage(fields);
            }
			// Generate filled PDF into temporary file, then return as MemoryStream.
			var tempFile = Path.GetTempFileName();
			// Save writes into the file GetTempFileName created. The bytes are read into memory
			// and the file is removed, so the returned stream does not depend on disk.
			generate.Save(tempFile);
			var ms = new MemoryStream(File.ReadAllBytes(tempFile));
			ms.Position = 0;
			File.Delete(tempFile);
            return ms;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_C> extractedForms = ExtractOperableItems(forms);
            if (extractedForms.Count == 0) throw new Exception("No printable forms found");

            // Class Dependent
            List<List<FieldData>> formsData = new List<List<FieldData>>();

            foreach (I_1099_C form in extractedForms)
            {
                var form1099C = form as _1099_C;
                List<FieldData> fieldsFrom1099C = form1099C.ToFieldData();

                formsData.Add(fieldsFrom1099C);
            }

            var formsPerRecipient = FillFormsData(formsData, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.ONE_PER_PAGE), parameters.DefaultData);

            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.BROWSER));

            foreach (List<FieldData> fields in formsPerRecipient)
            {
                generate.ApplyDataToPage(fields);
            }
            // SaveToFiles returns the paths Render prints from, and PrePrintedOffset and
            // PrePrintedSizeOffset are forwarded as given.
            var paths = generate.SaveToFiles();

            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups per-form field lists into page lists, appending the slot number to names
        /// containing "#" and adding defaults whose names end with that number.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> formsPerRecipient = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> fields in data)
                {
                    List<FieldData> dataPerForm = new List<FieldData>();

                    // With numberOfFormsPerPage 0 this body is skipped, so the list added below
                    // stays empty.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (FieldData field in fields)
                        {
                            FieldData fieldData = field.Clone();
                            if (fieldData.Name.Contains("#")) fieldData.Name += formNo.ToString();
                            dataPerForm.Add(fieldData);
                        }

                        // Matching is by name suffix. The default for slot 1 also matches names
                        // ending in "11" or "21".
                        if (defaultData.Count > 0) dataPerForm.AddRange(defaultData.Where(q => q.Name.EndsWith(formNo.ToString())));
                        
                    }
                    formsPerRecipient.Add(dataPerForm);
                }
            } else {
                int formNo = 1;
                List<FieldData> dataPerForm = new List<FieldData>();

                foreach (List<FieldData> fields in data)
                {
                    foreach (FieldData field in fields)
                    {
                        FieldData fieldData = field.Clone();
                        if (fieldData.Name.Contains("#")) fieldData.Name += formNo.ToString();
                        dataPerForm.Add(fieldData);
                    }
                    if (defaultData.Count > 0)
                    {
                        var filteredData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        dataPerForm.AddRange(filteredData);
                    }

                    // With 0 slots this is true for every form. Each form is closed onto its own
                    // page, and formNo goes back to 1 after the increment.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        
                        formsPerRecipient.Add(dataPerForm);

                        formNo = 0;
                        dataPerForm = new List<FieldData>();
                    }
                    formNo++;
                }

                // Any unclosed slots become a final page. Here it is always empty, because every
                // form was already closed above.
                if (dataPerForm.Count > 0) formsPerRecipient.Add(dataPerForm);
                
            }

            return formsPerRecipient;
        }

    }
}
