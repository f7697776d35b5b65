/*
 * Finds the instrument serial number for one data folder under a batch path. Devices.xml is read
 * first. The INI file and then the instrument-config file are read only while the value so far is
 * shorter than four characters. The initial string is returned when nothing replaces it. Every
 * result, including that initial value, is cached per combined path, so later calls for the same
 * folder do no file IO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ReviewSheet.MassHunter
{
    /// <summary>
    /// 各データファイルのシリアル番号を調査して返す
    /// </summary>
    class SerialNumberFinder
    {
        /// <summary>
        /// シリアル番号検索キャッシュ：同じパスならIOしないで渡す
        /// </summary>
        static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>
        /// 探すシリアル番号
        /// </summary>
        /// <param name="batchPath">パス</param>
        /// <param name="fn">ファイル名</param>
        public static string FindSerialNumber(string batchPath, string fn)
        {
            string s = Path.Combine(batchPath, fn);
            if (_cache.TryGetValue(s, out var cache)) return cache;

            string ments = "NL06245880";
            string iks = Path.Combine(s, "AcqData", "Devices.xml"); // 本命の名前('SQ')付き
            if (File.Exists(iks))
            {
                var ds = new DataSet();
                ds.ReadXml(iks);
                // Takes the first Device row whose upper-cased Name contains SQ, MSD, QUAD or TOF;
                // if the table, such a row or its SerialNumber is missing, the previous value
                // stays.
                ments = ds.Tables["Device"]?.Select().FirstOrDefault(r => new[] { "SQ", "MSD", "QUAD", "TOF" }.Any(d => $"{r["Name"]}".ToUpper().Contains(d)))?.Field<string>("SerialNumber") ?? ments;
            }
            if (ments.Length < 4) // PRE_POST.INI
            {
                string ar = Path.Combine(s, "PRE_POST.INI");
                if (File.Exists(ar))
                {
                    foreach (string line in File.ReadAllLines(ar))
                    {
                        if (line.IndexOf("serial_n=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Keeps the text between the first and second '=' of the first line
                            // containing serial_n=, matched case-insensitively.
                            ments = line.Split('=')[1].Trim();
                            break;
                        }
                    }
                }
            }
            const string tag = "strSerialNumber"; // 一部のデータ用：ACQ.M\RapidControl.InstrumentConfig.xml
            if (ments.Length < 4)
            {
                string tp = Path.Combine(s, @"ACQ.M\RapidControl.InstrumentConfig.xml");
                if (File.Exists(tp))
                {
                    string str = File.ReadAllText(tp);
                    int idx1 = str.IndexOf(tag, StringComparison.InvariantCultureIgnoreCase);
                    if (idx1 > 0)
                    {
                        int idx2 = str.IndexOf(tag, idx1 + 1, StringComparison.InvariantCultureIgnoreCase);
                        if (idx2 > idx1)
                        {
                            // The value sits between two tag occurrences with escaped brackets:
                            // for strSerialNumber&gt;ABC&lt;/strSerialNumber the substring is
                            // gt;ABC&lt, and the trim leaves ABC.
                            idx1 += tag.Length + 1;
                            idx2 -= 2;
                            ments = str.Substring(idx1, idx2 - idx1).Trim('g', 't', ';', 'l', '&');
                        }
                    }
                }
            }
            _cache[s] = ments;
            return ments;
        }
    }
}
