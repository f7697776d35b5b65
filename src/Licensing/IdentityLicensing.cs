/*
 * Decides whether the current machine and user hold a license by matching identity rules against
 * rows of a License DataTable. Find walks the rows, drops deleted, incomplete, wrong-product and
 * expired ones, then tries MatchesRule on the SerialNumber cell and, failing that,
 * MatchesUserNameColumn on an optional UserName cell. Both matchers end in Eq, which trims and
 * then compares case-insensitively, either exactly or with "*" wildcards. The winning row becomes
 * an IdentityLicense carrying the company, the expiry and a text naming the rule that matched.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace ReviewSheet.Licensing
{
    // Identity-based entitlement rules, e.g.:
    //   USER:jdoe
    //   USER:EXAMPLEDOMAIN\jdoe
    //   PC:WORKSTATION01
    //   DOMAIN:*.EXAMPLE
    //   COMPANY:*
    //
    // Rule values use pattern semantics: "*" matches any characters,
    // no wildcard means an exact value. Comparison is case-insensitive.
    public static class IdentityLicensing
    {
        /// <summary>
        /// Prefixes are checked case-insensitively everywhere, so "user:jdoe" is handled like
        /// "USER:jdoe".
        /// </summary>
        public const string UserPrefix = "USER:";
        public const string PcPrefix = "PC:";
        public const string DomainPrefix = "DOMAIN:";
        public const string CompanyPrefix = "COMPANY:";
        public const string CompanyWildcard = "*";

        /// <summary>
        /// No prefix here starts with another, so the order of checks in IsIdentityRule cannot
        /// change its answer.
        /// </summary>
        static readonly string[] Prefixes =
        {
            UserPrefix,
            PcPrefix,
            DomainPrefix,
            CompanyPrefix
        };

        // True when the serial number is an identity rule rather than a
        // classic serial-number license.
        public static bool IsIdentityRule(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return false;
            }

            // Surrounding whitespace is ignored, so " PC:WORKSTATION01" still counts as a rule.
            var value = serialNumber.Trim();
            foreach (var prefix in Prefixes)
            {
                if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        // Does a single identity rule match the given machine + user identity?
        public static bool MatchesRule(string rule, LicenseIdentity id)
        {
            // A serial number that is not a rule never matches, nor does a null identity, so Find
            // can pass any SerialNumber cell here without checking it first.
            if (!IsIdentityRule(rule) || id == null)
            {
                return false;
            }

            var serial = rule.Trim();
            if (serial.StartsWith(UserPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var user = serial.Substring(UserPrefix.Length).Trim();
                // Only the first backslash splits the value: "EXAMPLEDOMAIN\jdoe" gives the domain
                // half "EXAMPLEDOMAIN" and the user half "jdoe". A value that starts with a
                // backslash leaves an empty domain half, which Eq rejects.
                var slash = user.IndexOf('\\');
                if (slash < 0)
                {
                    return Eq(user, id.UserName);
                }

                // USER:DOMAIN\user - pin both halves
                return Eq(user.Substring(0, slash), id.UserDomain) &&
                       Eq(user.Substring(slash + 1), id.UserName);
            }

            if (serial.StartsWith(PcPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return Eq(serial.Substring(PcPrefix.Length).Trim(), id.ComputerName);
            }

            if (serial.StartsWith(DomainPrefix, StringComparison.OrdinalIgnoreCase))
            {
                var domain = serial.Substring(DomainPrefix.Length).Trim();
                // Either UserDomain or UserDnsDomain is enough, so "DOMAIN:*.EXAMPLE" can match
                // "CORP.EXAMPLE" through the DNS domain.
                return Eq(domain, id.UserDomain) || Eq(domain, id.UserDnsDomain);
            }

            // COMPANY skips Eq and matches only when the exact text "*" follows the prefix. It
            // then matches any non-null identity whatever its fields hold, while "COMPANY:Example"
            // never matches.
            return serial.StartsWith(CompanyPrefix, StringComparison.OrdinalIgnoreCase) &&
                   serial.Substring(CompanyPrefix.Length).Trim() == CompanyWildcard;
        }

        // Does the SQL License "UserName" column match this identity?
        // The value (pattern applies) is compared against the user name,
        // the user domain and the DNS domain.
        public static bool MatchesUserNameColumn(string userName, LicenseIdentity id)
        {
            if (string.IsNullOrWhiteSpace(userName) || id == null)
            {
                return false;
            }

            var value = userName.Trim();
            // Any one of the three fields is enough, so a domain name in this column licenses
            // every user of that domain.
            return Eq(value, id.UserName)
                || Eq(value, id.UserDomain)
                || Eq(value, id.UserDnsDomain);
        }

        // Pattern semantics: "*" = any characters. No wildcard = exact value.
        // Comparison is case-insensitive.
        static bool Eq(string pattern, string value)
        {
            // A blank pattern or a blank identity field never matches, so even "*" fails against a
            // missing value such as an absent DNS domain.
            if (string.IsNullOrWhiteSpace(pattern) || string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            pattern = pattern.Trim();
            value = value.Trim();

            if (pattern.IndexOf('*') < 0)
            {
                return string.Equals(pattern, value, StringComparison.OrdinalIgnoreCase);
            }

            // Regex.Escape turns "*" into "\*" and escapes the other metacharacters, and Replace
            // turns each "\*" into ".*". For example "*.EXAMPLE" becomes "^.*\.EXAMPLE$": the dot
            // stays literal and the anchors force a whole-value match.
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(
                value,
                regex,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // Best identity match across all active License rows. The table must
        // have the SerialNumber, ExpireDate, Company and Product columns.
        // productMatches decides whether a row's Product cell entitles the
        // running product; when it is null every row applies. The row with
        // the latest expiry date wins.
        public static IdentityLicense Find(
            DataTable license,
            Func<string, bool> productMatches,
            DateTime now,
            LicenseIdentity id)
        {
            if (license == null || id == null)
            {
                return null;
            }

            // Without all four required columns there is nothing to evaluate, so the result is
            // null rather than an exception.
            if (!license.Columns.Contains("SerialNumber") ||
                !license.Columns.Contains("ExpireDate") ||
                !license.Columns.Contains("Company") ||
                !license.Columns.Contains("Product"))
            {
                return null;
            }

            // UserName is optional, and when it is absent only rules in SerialNumber can match.
            var hasUserNameColumn = license.Columns.Contains("UserName");

            IdentityLicense best = null;
            foreach (DataRow row in license.Rows)
            {
                // Deleted rows are skipped because reading their current values throws.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                var company = AsString(row, "Company");
                var productText = AsString(row, "Product");
                // A row with no company or product is ignored even if its rule would match.
                if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(productText))
                {
                    continue;
                }

                if (productMatches != null && !productMatches(productText.Trim()))
                {
                    continue;
                }

                if (row.IsNull("ExpireDate"))
                {
                    continue;
                }

                var expire = (DateTime)row["ExpireDate"];
                // A license that expires exactly at now already counts as expired.
                if (expire <= now)
                {
                    continue;
                }

                string matchedBy = null;

                // SerialNumber column may itself contain an identity rule
                var serialNumber = AsString(row, "SerialNumber");
                // A rule in SerialNumber takes priority, and the UserName column is consulted only
                // when that rule fails. MatchedBy records which path succeeded, for example
                // "UserName=EXAMPLEDOMAIN".
                if (MatchesRule(serialNumber, id))
                {
                    matchedBy = serialNumber.Trim();
                }
                else if (hasUserNameColumn && MatchesUserNameColumn(AsString(row, "UserName"), id))
                {
                    matchedBy = "UserName=" + AsString(row, "UserName").Trim();
                }

                if (matchedBy == null)
                {
                    continue;
                }

                // The strict comparison keeps the earlier row when two matching rows share the
                // same expiry.
                if (best == null || expire > best.ExpireDate)
                {
                    best = new IdentityLicense(company.Trim(), expire, matchedBy);
                }
            }

            return best;
        }

        static string AsString(DataRow r, string column)
        {
            // DBNull cells come back as null, which the IsNullOrWhiteSpace checks in the callers
            // treat as absent.
            return r.IsNull(column) ? null : Convert.ToString(r[column]);
        }
    }

    /// <summary>
    /// Result of Find. The setters are private, so only the constructor sets Company, ExpireDate
    /// and MatchedBy.
    /// </summary>
    public sealed class IdentityLicense
    {
        public IdentityLicense(string company, DateTime expireDate, string matchedBy)
        {
            Company = company;
            ExpireDate = expireDate;
            MatchedBy = matchedBy;
        }

        public string Company { get; private set; }
        public DateTime ExpireDate { get; private set; }
        public string MatchedBy { get; private set; }

        public override string ToString() => string.Format(
            "{0} ({1}, until {2:yyyy-MM-dd})", MatchedBy, Company, ExpireDate);

        /// <summary>
        /// Returns four display lines with the expiry formatted as yyyy-MM-dd, the same format
        /// ToString uses.
        /// </summary>
        public string[] DescriptionLines() => new[]
        {
            "All serial numbers are included in the license",
            "(Licensed by " + MatchedBy + ")",
            "Company: " + Company,
            "Valid until: " + ExpireDate.ToString("yyyy-MM-dd")
        };
    }
}
