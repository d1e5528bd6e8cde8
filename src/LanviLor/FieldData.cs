/*
 * Typed values for printing, each named and turned into text by its own ToString, with a null
 * value printing as an empty string.
 */
using System;
using System.Globalization;

namespace LanviLor
{
    // One value to print; ToString() gives its printed text.
    public abstract class FieldData
    {
        public string Name { get; set; }

        public FieldData Clone()
        {
            // A shallow copy, so the Value of each subclass comes along with Name.
            return (FieldData)MemberwiseClone();
        }

        public abstract override string ToString();
    }

    public class FieldDataString : FieldData
    {
        public string Value { get; set; }

        public override string ToString() => Value ?? "";
    }

    public class FieldDataDate : FieldData
    {
        public DateTime? Value { get; set; }

        /// <summary>
        /// Month, day and four-digit year with slashes, the same in every culture.
        /// </summary>
        public override string ToString() => Value?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) ?? "";
    }

    public class FieldDataDecimal : FieldData
    {
        public decimal? Value { get; set; }

        /// <summary>
        /// Always two decimals and no grouping: 1234.5 prints "1234.50".
        /// </summary>
        public override string ToString() => Value?.ToString("0.00", CultureInfo.InvariantCulture) ?? "";
    }

    public class FieldDataBool : FieldData
    {
        public bool? Value { get; set; }

        /// <summary>
        /// Only true prints "X", and false and null both print nothing.
        /// </summary>
        public override string ToString() => Value == true ? "X" : "";
    }
}
