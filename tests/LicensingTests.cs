/*
 * Tests identity licence rules, licence lookup in a licence table, serial-number plausibility,
 * serial-number discovery in data file folders, and the licence form's text. Rule and lookup tests
 * use one fixed identity and a fixed clock, so expiry is written as days from that clock and
 * results do not depend on the real time. Lookup tests build a fresh in-memory table with
 * LicenseTable and add rows in its column order. Finder tests write each data file folder under a
 * new temporary folder, because the finder keeps its first answer per path.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ReviewSheet.Licensing;
using ReviewSheet.MassHunter;
using Xunit;

namespace ReviewSheet.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// Reference time passed to Find as the current moment; each test row's expiry is set as a
        /// number of days from it.
        /// </summary>
        static readonly DateTime Now = new DateTime(2026, 6, 1);

        /// <summary>
        /// The DOMAIN cases expect a match against either the user domain or the DNS domain, so the
        /// two values here differ on purpose.
        /// </summary>
        static readonly LicenseIdentity Id = new LicenseIdentity
        {
            UserName = "jdoe",
            UserDomain = "EXAMPLEDOMAIN",
            UserDnsDomain = "CORP.EXAMPLE",
            ComputerName = "WORKSTATION01"
        };

        [Fact]
        public void LicenseForm_ListsTheBatchSerialNumbers_AndFindsNoLicence()
        {
            // Opens the example batch before the form is built, so the form has data files whose
            // serial numbers it can list.
            AddIn.Initialize(ExampleBatch.OpenUiState());
            using (LicenseForm form = new LicenseForm())
            {
                // Single throws if the form holds no text box or more than one, so the test also
                // pins the form to exactly one.
                string[] lines = form.Controls.OfType<TextBox>().Single().Lines;

                // Assert.Single with a value checks that the serial appears exactly once, so a
                // serial shared by several data files must be listed once.
                Assert.Single(lines, "US1921M007");
                Assert.Single(lines, "SG2104P112");
                // This is the serial that WriteDataFile puts on the first, non-selected device in
                // Devices.xml; it is expected to stay out of the list.
                Assert.DoesNotContain("CN10931155", lines);
                // The test expects the licence server to refuse the connection where it runs, and
                // the failure text to be the form's last line.
                Assert.Equal("No licence was found: The licence server refused the connection.", lines.Last());
            }
        }

        /// <summary>
        /// Rules are PREFIX:pattern with case and surrounding blanks ignored; * stands for any run
        /// of characters. USER takes a bare name or domain\name, PC matches the computer name, and
        /// DOMAIN matches either domain. In these cases an entry without a known prefix, such as a
        /// bare serial, and the empty string do not match.
        /// </summary>
        [Theory]
        [InlineData("USER:jdoe", true)]
        [InlineData("  user: JDOE ", true)]
        [InlineData("USER:jane", false)]
        [InlineData(@"USER:exampledomain\jdoe", true)]
        [InlineData(@"USER:OTHERDOMAIN\jdoe", false)]
        [InlineData("PC:workstation01", true)]
        [InlineData("PC:WORKSTATION*", true)]
        [InlineData("PC:WORKSTATION02", false)]
        [InlineData("DOMAIN:*.EXAMPLE", true)]
        [InlineData("DOMAIN:EXAMPLE*", true)]
        [InlineData("DOMAIN:*.OTHER", false)]
        [InlineData("DOMAIN:*", true)]
        [InlineData("COMPANY:*", true)]
        [InlineData("COMPANY:Acme", false)]
        [InlineData("US1921M007", false)]
        [InlineData("", false)]
        public void MatchesRule(string rule, bool expected)
        {
            Assert.Equal(expected, IdentityLicensing.MatchesRule(rule, Id));
        }

        [Fact]
        public void MatchesRule_AWildcardNeverMatchesAMissingValue()
        {
            // The user domain holds only a blank and the DNS domain is not set, so this identity
            // has no usable domain.
            LicenseIdentity local = new LicenseIdentity { UserName = "jdoe", UserDomain = " ", ComputerName = "WORKSTATION01" };

            // A wildcard needs a value to stand for, so DOMAIN:* fails here while USER:* still
            // matches the user name that is present.
            Assert.False(IdentityLicensing.MatchesRule("DOMAIN:*", local));
            Assert.True(IdentityLicensing.MatchesRule("USER:*", local));
        }

        /// <summary>
        /// A row only counts if it expires after Now (0 and -1 days fail), its product passes the
        /// filter and it is not deleted. A bare serial row matches through its UserName value,
        /// trimmed and compared like a rule, and reports UserName=value. When SerialNumber holds a
        /// rule, that rule is what the last case expects to be reported.
        /// </summary>
        [Theory]
        [InlineData("USER:jdoe", null, 30, "Review Sheet", false, "USER:jdoe")]
        [InlineData("USER:jdoe", null, 0, "Review Sheet", false, null)]
        [InlineData("USER:jdoe", null, -1, "Review Sheet", false, null)]
        [InlineData("USER:jdoe", null, 30, "Other product", false, null)]
        [InlineData("USER:jdoe", null, 30, "Review Sheet", true, null)]
        [InlineData("USER:jane", null, 30, "Review Sheet", false, null)]
        [InlineData("US1921M007", "jdoe", 30, "Review Sheet", false, "UserName=jdoe")]
        [InlineData("US1921M007", " exampledomain ", 30, "Review Sheet", false, "UserName=exampledomain")]
        [InlineData("US1921M007", "*.EXAMPLE", 30, "Review Sheet", false, "UserName=*.EXAMPLE")]
        [InlineData("US1921M007", "jane", 30, "Review Sheet", false, null)]
        [InlineData("PC:WORKSTATION01", "jdoe", 30, "Review Sheet", false, "PC:WORKSTATION01")]
        public void Find_OneRow(string serialNumber, string userName, int daysLeft, string product, bool deleted, string matchedBy)
        {
            DataTable license = LicenseTable();
            license.Rows.Add(serialNumber, Now.AddDays(daysLeft), "Acme", product, userName);
            // AcceptChanges makes the row Unchanged, so Delete below marks it Deleted and leaves
            // it in Rows for Find to skip; deleting an Added row would remove it outright.
            license.AcceptChanges();
            if (deleted)
            {
                license.Rows[0].Delete();
            }

            // The filter accepts only the exact product name, which rules out the Other product
            // case.
            IdentityLicense found = IdentityLicensing.Find(license, p => p == "Review Sheet", Now, Id);

            Assert.Equal(matchedBy, found?.MatchedBy);
        }

        [Fact]
        public void Find_TheLatestExpiryWins_AndTheFirstOfEqualOnes()
        {
            // Expiries of 10, 90, 90 and 400 days: the 400-day bare serial has no UserName and so
            // no way to match, and of the two 90-day matches the earlier row, the PC rule, is
            // expected to win over COMPANY:*.
            DataTable license = LicenseTable();
            license.Rows.Add("USER:jdoe", Now.AddDays(10), "Early", "Review Sheet", null);
            license.Rows.Add("PC:WORKSTATION01", Now.AddDays(90), "Late", "Review Sheet", null);
            license.Rows.Add("COMPANY:*", Now.AddDays(90), "Same day", "Review Sheet", null);
            license.Rows.Add("US1921M007", Now.AddDays(400), "Other serial", "Review Sheet", null);

            // A null product filter is passed here; all rows share one product, so it does not
            // decide the result.
            IdentityLicense found = IdentityLicensing.Find(license, null, Now, Id);

            // Expected lines: the scope, the matching rule, the company of the winning row and its
            // expiry as yyyy-MM-dd.
            Assert.Equal(
                new[]
                {
                    "All serial numbers are included in the license",
                    "(Licensed by PC:WORKSTATION01)",
                    "Company: Late",
                    "Valid until: " + Now.AddDays(90).ToString("yyyy-MM-dd")
                },
                found.DescriptionLines());
        }

        [Fact]
        public void Find_WithoutTheUserNameColumn_UsesTheRulesOnly()
        {
            DataTable license = LicenseTable();
            license.Rows.Add("US1921M007", Now.AddDays(30), "Acme", "Review Sheet", "jdoe");
            // Removing the column after the row was added drops its UserName value, so Find has to
            // work with the column absent.
            license.Columns.Remove("UserName");

            // With no UserName column, a bare serial row cannot match at all.
            Assert.Null(IdentityLicensing.Find(license, null, Now, Id));
            // Four values now fill the four remaining columns.
            license.Rows.Add("USER:jdoe", Now.AddDays(30), "Acme", "Review Sheet");
            Assert.Equal("USER:jdoe", IdentityLicensing.Find(license, null, Now, Id).MatchedBy);
        }

        /// <summary>
        /// Per these cases a serial passes only if it has at least five characters after trimming
        /// and is not letters only; blank, short, letter-only values and the word unknown fail.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("   ", false)]
        [InlineData("1234", false)]
        [InlineData(" 12345 ", true)]
        [InlineData("unknown", false)]
        [InlineData("ABCDEFGH", false)]
        [InlineData("US1921M007", true)]
        public void SerialNumberFilter_IsPlausible(string serialNumber, bool expected)
        {
            Assert.Equal(expected, SerialNumberFilter.IsPlausible(serialNumber));
        }

        /// <summary>
        /// Devices.xml is read first for a device named MSD or Q-TOF. A serial of N/A there falls
        /// through to PRE_POST.INI, trimmed, and then to the RapidControl config. A short serial
        /// from Devices.xml is still returned. With no files, or with a Pump device, the fixed
        /// value of the first case comes back, even when the INI file has a serial.
        /// </summary>
        [Theory]
        [InlineData(null, null, null, null, "NL06245880")]
        [InlineData("MSD", "US11111111", "US22222222", "SG33333333", "US11111111")]
        [InlineData("Q-TOF", "US11111111", null, null, "US11111111")]
        [InlineData("Pump", "US11111111", "US22222222", null, "NL06245880")]
        [InlineData("MSD", "N/A", " US22222222 ", "SG33333333", "US22222222")]
        [InlineData("MSD", "N/A", null, "SG33333333", "SG33333333")]
        [InlineData("MSD", "US1", null, null, "US1")]
        public void SerialNumberFinder_ReadsTheDataFileFolder(string deviceName, string deviceSerial, string iniSerial, string rapidSerial, string expected)
        {
            // A new folder per case, so the finder's cached answer for an earlier path cannot leak
            // into this one.
            string batchFolder = NewFolder();
            WriteDataFile(batchFolder, "Cal1.d", deviceName, deviceSerial, iniSerial, rapidSerial);

            Assert.Equal(expected, SerialNumberFinder.FindSerialNumber(batchFolder, "Cal1.d"));
        }

        [Fact]
        public void SerialNumberFinder_KeepsTheFirstAnswerPerPath()
        {
            // Same folder and data file name for both reads, so the second read can only come from
            // what the finder kept.
            string batchFolder = NewFolder();
            WriteDataFile(batchFolder, "Cal1.d", "MSD", "US11111111", null, null);
            Assert.Equal("US11111111", SerialNumberFinder.FindSerialNumber(batchFolder, "Cal1.d"));

            // Rewriting Devices.xml with another serial is expected to leave the answer unchanged.
            WriteDataFile(batchFolder, "Cal1.d", "MSD", "US44444444", null, null);

            Assert.Equal("US11111111", SerialNumberFinder.FindSerialNumber(batchFolder, "Cal1.d"));
        }

        /// <summary>
        /// Column order matches the Rows.Add calls: serial or rule, expiry, company, product and
        /// user name.
        /// </summary>
        static DataTable LicenseTable()
        {
            DataTable license = new DataTable("License");
            license.Columns.Add("SerialNumber", typeof(string));
            license.Columns.Add("ExpireDate", typeof(DateTime));
            license.Columns.Add("Company", typeof(string));
            license.Columns.Add("Product", typeof(string));
            license.Columns.Add("UserName", typeof(string));
            return license;
        }

        static string NewFolder()
        {
            // The GUID-named subfolder keeps each call's folder distinct, which the finder's
            // per-path answers require.
            string folder = Path.Combine(Path.GetTempPath(), "ReviewSheetTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A data file folder with the files SerialNumberFinder reads; a null value leaves that file out.
        /// </summary>
        static void WriteDataFile(string batchFolder, string dataFileName, string deviceName, string deviceSerial, string iniSerial, string rapidSerial)
        {
            string dataFile = Path.Combine(batchFolder, dataFileName);
            // Both subfolders exist even when no file goes into them, so the finder also meets
            // empty folders.
            Directory.CreateDirectory(Path.Combine(dataFile, "AcqData"));
            Directory.CreateDirectory(Path.Combine(dataFile, "ACQ.M"));
            if (deviceName != null)
            {
                // The first device always carries its own serial under another name, so the finder
                // has to choose the device by name and not by position.
                File.WriteAllText(
                    Path.Combine(dataFile, "AcqData", "Devices.xml"),
                    "<Devices><Device><Name>GC</Name><SerialNumber>CN10931155</SerialNumber></Device>"
                    + "<Device><Name>" + deviceName + "</Name><SerialNumber>" + deviceSerial + "</SerialNumber></Device></Devices>");
            }
            if (iniSerial != null)
            {
                // The serial is one key among others in the Instrument section.
                File.WriteAllLines(Path.Combine(dataFile, "PRE_POST.INI"), new[] { "[Instrument]", "model=5977", "Serial_N=" + iniSerial });
            }
            if (rapidSerial != null)
            {
                // The serial element is stored as escaped text inside the Xml element, so reading
                // it needs that text unescaped first.
                File.WriteAllText(
                    Path.Combine(dataFile, @"ACQ.M\RapidControl.InstrumentConfig.xml"),
                    "<Config><Xml>&lt;strSerialNumber&gt;" + rapidSerial + "&lt;/strSerialNumber&gt;</Xml></Config>");
            }
        }
    }
}
