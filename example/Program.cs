// The host's part, for trying the module: finds the 1099-C (2026) classes by their attributes,
// validates the forms of a JSON file, saves, loads, updates and deletes them in SQL Server
// (FIREFORM_SQL), writes each print class's PDF into the output folder and prints on the printer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using LanviLor;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Carries the host's open connection and its transaction to the operations class through
        /// SetConnection. The setters exist here because IDatabaseConnection exposes getters alone.
        /// </summary>
        private class HostConnection : IDatabaseConnection
        {
            public SqlConnection Connection { get; set; }
            public SqlTransaction Transaction { get; set; }
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example <forms.json> <output folder>");
                return 2;
            }
            // Keeps each type in the assembly that holds PrintParameters which carries both a
            // FormType of "1099-C" and a FormYear of 2026. A type missing either attribute gets
            // null from the ?. chain and drops out.
            var moduleTypes = typeof(PrintParameters).Assembly.GetTypes()
                .Where(q => q.GetCustomAttribute<FormTypeAttribute>()?.FormType == "1099-C" && q.GetCustomAttribute<FormYearAttribute>()?.FormYear == 2026)
                .ToList();
            // Single throws unless exactly one of those types carries DataObject. That class must
            // also carry DataOperationClass, naming the type that runs its SQL.
            Type dataType = moduleTypes.Single(q => q.GetCustomAttribute<DataObjectAttribute>() != null);
            Type operationsType = dataType.GetCustomAttribute<DataOperationClassAttribute>().OperationClass;
            var printTypes = moduleTypes.Where(q => q.GetCustomAttribute<PrintAttribute>() != null).ToList();

            // The list type is built at runtime as a List of the data class, so the JSON fills
            // concrete form objects. It is then copied to List<object>, the shape every module
            // interface takes.
            var forms = ((IList)JsonSerializer.Deserialize(File.ReadAllText(args[0]), typeof(List<>).MakeGenericType(dataType))).Cast<object>().ToList();
            // Each form must implement IFormValidation, or the foreach cast throws
            // InvalidCastException.
            foreach (IFormValidation form in forms)
            {
                ValidationResult result = form.Validate();
                Console.WriteLine($"Validate {result.Id}: valid={result.IsValid} {result.Message}");
            }

            using (var connection = new SqlConnection(Environment.GetEnvironmentVariable("FIREFORM_SQL")))
            {
                connection.Open();
                using SqlTransaction transaction = connection.BeginTransaction();
                var operations = (IDatabaseOperations)Activator.CreateInstance(operationsType);
                // The operations object gets the connection before any call that touches the
                // database.
                operations.SetConnection(new HostConnection { Connection = connection, Transaction = transaction });
                Report("Insert", operations.Insert(forms));
                // Fresh makes one blank instance of the data class per form, carrying only its Id.
                // What Report prints after Select therefore comes from what Select put into those
                // copies, not from the in-memory forms.
                List<object> Fresh() => forms.Select(q => { var copy = (IId)Activator.CreateInstance(dataType); copy.Id = ((IId)q).Id; return (object)copy; }).ToList();
                var loaded = Fresh();
                Report("Select", operations.Select(loaded), loaded);
                // Needs at least one form in the JSON. Only the first form's description is
                // changed and saved, and the next Select reuses the same copies.
                var changed = (I_1099_C)forms[0];
                changed.Debt_description1_ = "Updated description";
                Report("Update", operations.Update(new List<object> { changed }));
                Report("Select", operations.Select(loaded), loaded);
                Report("Delete", operations.Delete(forms));
                // New blank copies after Delete, so values loaded before it cannot show up in the
                // last report.
                loaded = Fresh();
                Report("Select", operations.Select(loaded), loaded);
                // Committing keeps the net effect of the run, in which the rows inserted above
                // were deleted again.
                transaction.Commit();
            }

            Directory.CreateDirectory(args[1]);
            foreach (Type printType in printTypes)
            {
                object printClass = Activator.CreateInstance(printType);
                string path = Path.Combine(args[1], printType.GetCustomAttribute<PrintAttribute>().FileName);
                using (Stream pdf = ((IPrint)printClass).PrintToPDF(forms, new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.BROWSER }))
                using (FileStream file = File.Create(path))
                    pdf.CopyTo(file);
                Console.WriteLine($"PrintToPDF {printType.Name}: {path}");
                ((IPhysicalPrint)printClass).Print(forms, new PrintParameters());
                Console.WriteLine($"Print {printType.Name}: sent to the printer");
            }
            return 0;
        }

        /// <summary>
        /// Writes the outcome of one operation. When forms is given, each item is read through
        /// I_1099_C, and null prints no rows.
        /// </summary>
        private static void Report(string operation, DatabaseOperationResult result, List<object> forms = null)
        {
            Console.WriteLine($"{operation}: success={result.Success} {result.Exception?.Message}");
            foreach (I_1099_C form in forms ?? new List<object>())
                Console.WriteLine($"  {form.Id}: {form.DEBTORS_Name1_} {form.DEBTORS_Name2_} | {form.Amount_debt_discharged_} | {form.Debt_description1_}");
        }
    }
}
