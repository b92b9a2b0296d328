/*
 * Utility types: an ISBN that only Parse creates, after the check digit passes; an email shape
 * test; and dollar formatting that always uses a dot and two decimals, whatever the current
 * culture.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Utils
{
    /// <summary>
    /// An ISBN-13 or ISBN-10 whose check digit has been verified; Value holds its digits without
    /// hyphens.
    /// </summary>
    public readonly struct ISBN
    {
        public string Value { get; }

        private ISBN(string value)
        {
            Value = value;
        }

        public static ISBN Parse(string text)
        {
            // Hyphens and spaces are removed and 'x' becomes 'X', so "0-306-40615-2" and
            // "030640615 2" parse the same way.
            var digits = (text ?? "").Replace("-", "").Replace(" ", "").ToUpperInvariant();
            // ISBN-13 weights alternate 1 and 3 from the left, and the sum must end in 0. For
            // example, 9780306406157 sums to 100.
            if (digits.Length == 13 && digits.All(char.IsAsciiDigit)
                && digits.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum() % 10 == 0)
            {
                return new ISBN(digits);
            }
            // ISBN-10 weights run from 10 down to 1, and an X, allowed only in the last place,
            // counts as 10. The sum must divide by 11. The ten digits are kept as they are, not
            // converted to ISBN-13.
            if (digits.Length == 10 && digits[..9].All(char.IsAsciiDigit) && (char.IsAsciiDigit(digits[9]) || digits[9] == 'X')
                && digits.Select((c, i) => (c == 'X' ? 10 : c - '0') * (10 - i)).Sum() % 11 == 0)
            {
                return new ISBN(digits);
            }
            throw new FormatException($"\"{text}\" is not a valid ISBN");
        }

        /// <summary>
        /// A default ISBN, made without Parse, has a null Value.
        /// </summary>
        public static implicit operator string(ISBN isbn) => isbn.Value;

        public override string ToString() => Value;
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Checks the shape only: text, one @, then text with a dot followed by more text, and no
        /// whitespace. Null gives false.
        /// </summary>
        public static bool IsEmail(this string value) =>
            value != null && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>"$12.50 USD".</summary>
        public static string ToUsdStringWithCode(this double value) => AKUtils2.ToUsdString(value) + " USD";
    }

    public static class AKUtils2
    {
        /// <summary>"$12.50".</summary>
        public static string ToUsdString(double value) => "$" + value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
