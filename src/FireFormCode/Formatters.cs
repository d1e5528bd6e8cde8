/*
 * Turns name and address parts into one-line display text. Blank or whitespace-only parts are
 * dropped, and the rest are trimmed and joined with single spaces. The address line puts a comma
 * after the city and adds the country only when it is not US.
 */
using System.Linq;

namespace FireFormCode
{
    internal static class NameParts
    {
        public static string Join(params string[] parts)
        {
            // Example: (" Ann ", null, "", "Lee") gives "Ann Lee", and all-blank parts give an
            // empty string.
            return string.Join(" ", parts.Where(q => !string.IsNullOrWhiteSpace(q)).Select(q => q.Trim()));
        }
    }

    public class PayerFullNameFormatter
    {
        public string First { get; set; }
        public string Last { get; set; }

        public string Format() => NameParts.Join(First, Last);
    }

    public class FullNameFormatter
    {
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        public string Suffix { get; set; }

        public string Format() => NameParts.Join(First, Middle, Last, Suffix);
    }

    public class CityStateZipCountryFormatter
    {
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        // "City, ST ZIP", with the country after it when it is not US.
        public string Format()
        {
            string stateZip = NameParts.Join(State, Zip);
            // With no city the line is just state and ZIP, and with a city but neither of those no
            // comma is added.
            string line = string.IsNullOrWhiteSpace(City) ? stateZip : (stateZip.Length > 0 ? City.Trim() + ", " + stateZip : City.Trim());
            // Country is compared after trimming and upper-casing, so " us " is left off, while
            // "Canada" gives "Austin, TX 78701 Canada".
            return string.IsNullOrWhiteSpace(Country) || Country.Trim().ToUpper() == "US" ? line : NameParts.Join(line, Country);
        }
    }
}
