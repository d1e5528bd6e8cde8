/*
 * Prints 2026 1099-C forms onto a PDF template stored as an embedded resource, three forms to a
 * page. PrintToPDF and Print both filter the incoming objects to I_1099_C, turn each form into
 * field data and group those fields into pages with FillFormsData. Each page is then fed to
 * Generate over the template. PrintToPDF returns the result as an in-memory stream, while Print
 * saves files and hands them to Render with the pre-printed offsets.
 */
using FireFormData.Forms2026;
using FireFormInterfaces.Forms2026;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2026
{
	[FireFormInterfaces.FormType("1099-C")]
	[FireFormInterfaces.FormYear(2026)]
	[FireFormInterfaces.Print("5137-1099C-2026-OUTPUT.pdf")]
	public class Print_5137_1099C_2026_OUTPUT: IPrint, IPhysicalPrint
	{
		/// <summary>
		/// Manifest resource name of the blank PDF template; GetManifestResourceStream looks it up
		/// by this exact name.
		/// </summary>
		public const string RESOURCE_NAME = "71a3ce7e-0e67-4977-8f01-cee976d4dbf3";
		/// <summary>
		/// Slots per page; slot numbers 1 to 3 become field-name suffixes in FillFormsData.
		/// </summary>
		public const int FORMS_PER_PAGE = 3;

		public List<I_1099_C> ExtractOperableItems(List<object> objects)
		{
			Type typeToMatch = typeof(I_1099_C);
			// Keeps any object whose runtime type implements I_1099_C and drops the rest without
			// error.
			return objects.Where(q => typeToMatch.IsAssignableFrom(q.GetType())).Select(q => (I_1099_C)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<I_1099_C> operableForms = this.ExtractOperableItems(forms);
			if (operableForms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> formsData = new List<List<FieldData>>();
			foreach (I_1099_C form in operableForms)
			{
				_1099_C individualForm = form as _1099_C;
				List<FieldData> fields = individualForm.ToFieldData();
				formsData.Add(fields);
			}
			// ONE_PER_PAGE repeats each form in every slot of its own page; any other kind packs
			// consecutive forms three to a page.
			var formsOutputData = this.FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.ONE_PER_PAGE, parameters.DefaultData);
			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.BROWSER);
			foreach (var form in formsOutputData)
			{
				generator.ApplyDataToPage(form);
			}
			// The generated PDF goes through a temporary file, which is read fully into memory and
			// deleted before the stream is returned.
			string tempFile = Path.GetTempFileName();
			generator.Save(tempFile);
			var ms = new MemoryStream(File.ReadAllBytes(tempFile));
			ms.Position = 0;
			File.Delete(tempFile);
			return ms;
		}

		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<I_1099_C> operableForms = this.ExtractOperableItems(forms);
			if (operableForms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> formsData = new List<List<FieldData>>();
			foreach (I_1099_C form in operableForms)
			{
				_1099_C individualForm = form as _1099_C;
				List<FieldData> fields = individualForm.ToFieldData();
				formsData.Add(fields);
			}
			var formsOutputData = this.FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.ONE_PER_PAGE, parameters.DefaultData);
			var assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.BROWSER);
			foreach (var form in formsOutputData)
			{
				generator.ApplyDataToPage(form);
			}
			List<string> fileNames = generator.SaveToFiles();
			Render render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> output = new List<List<FieldData>>();
			if (sameRecipientPerPage == true)
			{
				foreach (var form in data)
				{
					List<FieldData> perPageData = new List<FieldData>();
					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
					{
						foreach (var field in form)
						{
							var newField = field.Clone();
							// Only names containing '#' are per-slot, so in slot 2 'Box1#' becomes
							// 'Box1#2'; other names are copied unchanged into each slot.
							if (newField.Name.Contains("#"))
							{
								newField.Name = newField.Name + formNo.ToString();
							}
							perPageData.Add(newField);
						}
						if (defaultData.Count > 0)
						{
							// Default fields are matched to a slot by how their name ends, so a
							// default named 'Payer#1' goes only into slot 1.
							perPageData.AddRange(defaultData.Where(q => q.Name.EndsWith(formNo.ToString())));
						}
					}
					output.Add(perPageData);
				}
			}
			else
			{
				int formNo = 1;
				List<FieldData> perPageData = new List<FieldData>();
				foreach (var form in data)
				{
					foreach (var field in form)
					{
						var newField = field.Clone();
						if (newField.Name.Contains("#"))
						{
							newField.Name = newField.Name + formNo.ToString();
						}
						perPageData.Add(newField);
					}
					if (defaultData.Count > 0)
					{
						var filteredData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						perPageData.AddRange(filteredData);
					}
					// A full page is closed here, and formNo is set to 0 so the increment below
					// restarts it at 1; for 7 forms this gives pages of 3, 3 and 1.
					if (formNo >= numberOfFormsPerPage)
					{
						//we do not generate empty pages
						output.Add(perPageData);
						formNo = 0;
						perPageData = new List<FieldData>();
					}
					formNo++;
				}
				// Keeps a trailing, partly filled page; after an exact multiple such as 6 forms,
				// the list is empty and no blank page is added.
				if (perPageData.Count > 0)
				{
					output.Add(perPageData);
				}
			}
			return output;
		}
	}
}
