/*
 * Rejects serial numbers that cannot be real. After trimming, a value must be at least five
 * characters long, must not be one of a few placeholder words, and must contain at least one
 * digit.
 */
using System;

namespace ReviewSheet.Licensing
{
    // Guards against obviously-worthless SQL License rows: empty serial
    // numbers, very short values, common placeholder values and values
    // without any digit.
    public static class SerialNumberFilter
    {
        static readonly string[] Placeholders = { "NONE", "NULL", "UNKNOWN", "N/A" };

        public static bool IsPlausible(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return false;
            }

            var trimmed = serialNumber.Trim();

            // "1234" fails here on length, while "ABCDEF" passes this check but later fails for
            // lacking a digit.
            if (trimmed.Length < 5)
            {
                return false;
            }

            foreach (var p in Placeholders)
            {
                if (string.Equals(trimmed, p, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            foreach (var c in trimmed)
            {
                if (char.IsDigit(c))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
