/*
 * Extension checks for validation rules on strings, nullable numbers, dates and booleans. All of
 * them accept a null value without throwing, except Truncate, which needs a non-null string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FireFormValidations
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Two-letter codes for the states, DC, territories, armed forces and freely associated
        /// states. Contains compares case-sensitively, so "tx" fails.
        /// </summary>
        private static readonly string[] StatesAndTerritories =
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS", "KY",
            "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC", "ND", "OH",
            "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY", "AS", "GU", "PR",
            "VI", "AA", "AE", "AP", "FM", "MP", "MH", "PW"
        };

        public static string Truncate(this string value, int maxLength)
        {
            // Example: "ABCDE" with 3 gives "ABC", and shorter strings come back unchanged.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsEmpty<T>(this T? value) where T : struct
        {
            return !value.HasValue;
        }

        public static bool IsMatch(this string value, string pattern)
        {
            return value != null && Regex.IsMatch(value, pattern);
        }

        public static bool IsMatch(this decimal? value, string pattern)
        {
            // The decimal is printed invariantly with its stored scale, so 12.5m is tested as
            // "12.5" and 12.50m as "12.50".
            return value.HasValue && Regex.IsMatch(value.Value.ToString(CultureInfo.InvariantCulture), pattern);
        }

        public static bool IsEqual(this string value, string other)
        {
            // Case-sensitive: two nulls are equal, but a null and a string are not.
            return string.Equals(value, other, StringComparison.Ordinal);
        }

        public static bool IsValidStateTerritory(this string value)
        {
            return StatesAndTerritories.Contains(value);
        }

        public static bool IsBetween(this DateTime? value, string from, string to)
        {
            if (!value.HasValue)
                return false;
            // Bounds must be MM/dd/yyyy strings or ParseExact throws FormatException. Both ends
            // are inclusive and the value's time of day is dropped, so any time on the last day
            // still counts.
            var first = DateTime.ParseExact(from, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            var last = DateTime.ParseExact(to, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            return value.Value.Date >= first && value.Value.Date <= last;
        }

        public static bool IsZero(this decimal? value)
        {
            return value == 0m;
        }

        public static bool IsGreaterThanOrEqualTo(this decimal? value, decimal? other)
        {
            // False when either side is null.
            return value.HasValue && other.HasValue && value.Value >= other.Value;
        }

        public static bool IsTrue(this bool? value)
        {
            return value == true;
        }
    }
}
