/*
 * Options a host passes to print classes, and the two interfaces through which a module renders
 * forms to a PDF stream or sends them to a printer.
 */
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace LanviLor
{
    public class PrintParameters
    {
        public enum FormKindEnum
        {
            MULTIPLE_PER_PAGE,
            ONE_PER_PAGE
        }

        public enum PrintTypeEnum
        {
            PRINTER,
            BROWSER
        }

        /// <summary>
        /// When unset, both enums take their first values, MULTIPLE_PER_PAGE and PRINTER.
        /// </summary>
        public FormKindEnum FormKind { get; set; }
        public PrintTypeEnum PrintType { get; set; }
        public bool IsDraft { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<FieldData> DefaultData { get; set; } = new List<FieldData>();
        // Shift and resize, in points, for printing on pre-printed paper.
        public SKPoint PrePrintedOffset { get; set; }
        public SKSize PrePrintedSizeOffset { get; set; }
    }

    public interface IPrint
    {
        Stream PrintToPDF(List<object> forms, PrintParameters parameters);
    }

    public interface IPhysicalPrint
    {
        void Print(List<object> forms, PrintParameters parameters);
    }
}
