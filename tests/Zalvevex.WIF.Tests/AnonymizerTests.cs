/*
 * xUnit tests for the Anonymizer singleton. Each test points the XML file path at a fresh
 * temporary folder and clears the cached instance by reflection, so the next access reloads from
 * disk. The tests then check that codes stay stable, are saved and reloaded, survive deletions and
 * are exported to CSV consistently.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class AnonymizerTests
    {
        /// <summary>
        /// A fresh anonymizer over its own file, as a new process would load it.
        /// </summary>
        static Anonymizer Fresh(string folder = null)
        {
            // A new folder named by a GUID keeps tests from reading each other's dictionaries;
            // passing a folder reuses it.
            folder = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            Anonymizer.AnonymizerXmlFilePath = Path.Combine(folder, "Anonymizer.xml");
            return Reload();
        }

        static Anonymizer Reload()
        {
            // Clearing the private static TheInstance_ano field makes TheInstance build a new
            // object that reads the file again, as a new process would; this step depends on that
            // field keeping its name.
            typeof(Anonymizer).GetField("TheInstance_ano", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Anonymizer.TheInstance();
        }

        /// <summary>
        /// The result holds the name, study, series and the two GUIDs in that order, so tests index
        /// them 0 to 4; the other Anonymize arguments are fixed patient, study and series details.
        /// </summary>
        static string[] Run(Anonymizer ano, string name, string study, string series, string forcedFirstChar = null, string forcedName = "")
        {
            // Both GUIDs start as null, and Anonymize fills them through ref.
            string studyGuid = null, seriesGuid = null;
            ano.Anonymize(ref name, ref study, ref series, ref studyGuid, ref seriesGuid, forcedFirstChar, "40", "", "M", "Clinic",
                "Dr X", "20131021", "20131021", "ST1", "SE1", forcedName);
            return new[] { name, study, series, studyGuid, seriesGuid };
        }

        [Fact]
        public void AnonymizesSavesAndReloads()
        {
            var ano = Fresh();
            var a = Run(ano, "John Doe", "1.2.3", "1.2.3.1");
            var b = Run(ano, "John Doe", "1.2.3", "1.2.3.2");
            var c = Run(ano, "Jane Roe", "1.2.4", "1.2.4.1", "p");
            // The same patient and study give the same name code, study code and study GUID, while
            // a second series gets its own series code.
            Assert.Equal(a[0], b[0]);
            Assert.Equal(a[1], b[1]);
            Assert.Equal(a[3], b[3]);
            Assert.NotEqual(a[2], b[2]);
            Assert.StartsWith(WifShared.DicomUidPrefixOfCompany, a[4]);
            foreach (var codes in new[] { a, b, c })
                Assert.True(Anonymizer.IsAnonymizedCvcvCvCv(codes[2]), codes[2]);
            Assert.StartsWith("p", c[0]);
            // SeriesInfo returns the stored original details for a series code, joined by ", ",
            // with the age of 40 turned into a birth date forty years before the study date.
            Assert.Equal("John Doe, 19731021, M, Clinic, Dr X, 20131021, 20131021, ST1, SE1, , ", ano.SeriesInfo(a[2]));
            Assert.True(ano.IsAnonymizedCaseInDatabase(c[2]));
            ano.DictionariesSerialize();

            var reloaded = Reload();
            Assert.NotSame(ano, reloaded);
            // The reloaded instance's ToString must equal the saved one's, so every dictionary
            // entry has to round-trip through the file.
            Assert.Equal(ano.ToString(), reloaded.ToString());
            Assert.Equal(c, Run(reloaded, "Jane Roe", "1.2.4", "1.2.4.1", "p"));

            // Many similar names spread over the code space: each gets its own code and keeps it.
            var subjects = new System.Collections.Generic.HashSet<string>();
            for (int i = 1; i <= 300; i++)
                subjects.Add(Run(reloaded, "Subject^" + i.ToString("000"), "5." + i, "5." + i + ".1")[0]);
            Assert.Equal(300, subjects.Count);
            string code7 = Run(reloaded, "Subject^007", "5.7", "5.7.1")[0];
            Assert.Contains(code7, subjects);
            reloaded.DictionariesSerialize();
            // After saving, a reload must hand back the same code for an existing subject rather
            // than draw a new one.
            Assert.Equal(code7, Run(Reload(), "Subject^007", "5.7", "5.7.1")[0]);

            // A dictionary file holding any other type is refused before that type is built.
            var ms = new MemoryStream();
            // The payload is a gzip-compressed BinaryFormatter stream of a Version object,
            // Base64-encoded inside a Dictionary element.
            using (var zip = new GZipStream(ms, CompressionMode.Compress))
                new BinaryFormatter().Serialize(zip, new Version(1, 2));
            File.WriteAllLines(Anonymizer.AnonymizerXmlFilePath, new[] { "<Anonymizer>", "  <Dictionary dt=Base64>",
                Convert.ToBase64String(ms.ToArray()), "  </Dictionary>", "</Anonymizer>" });
            Assert.Throws<SerializationException>(() => Reload());
        }

        [Fact]
        public void ForcedFirstCharStillGivesConsonantVowelCodes()
        {
            var ano = Fresh();
            var first = Run(ano, "Adam", "9.1", "9.1.1", "p");
            // The forced first character is followed by a vowel, a consonant and a vowel, so the
            // name code still has four letters.
            Assert.Matches("^p[aeiouy][bdfghjklmnpqrstvwxz][aeiouy]$", first[0]);
            Assert.True(Anonymizer.IsAnonymizedCvcvCvCv(first[2]));
            Assert.Contains(first[2], ano.ToString());
            // The study keeps its new GUID on a later call.
            Assert.Equal(first[3], Run(ano, "Adam", "9.1", "9.1.2", "p")[3]);
        }

        [Fact]
        public void ForcedNameIsUsedAndSaved()
        {
            var ano = Fresh();
            ano.DictionariesSerialize();
            var forced = Run(ano, "Bob", "7.1", "7.1.1", null, "bado.ke.mu");
            // A forced name of the form name.study.series sets all three codes from its successive
            // prefixes.
            Assert.Equal(new[] { "bado", "bado.ke", "bado.ke.mu" }, new[] { forced[0], forced[1], forced[2] });
            ano.DictionariesSerialize();
            // The pairing of the forced series code with the original series UID must appear in
            // ToString after a reload.
            Assert.Contains("'bado.ke.mu'='7.1.1'", Reload().ToString());
        }

        [Fact]
        public void CsvColumnsMatchTheHeader()
        {
            var ano = Fresh();
            var codes = Run(ano, "John Doe", "1.2.3", "1.2.3.1");
            ano.ToCsv();
            string[] lines = File.ReadAllLines(Anonymizer.AnonymizerCsvFilePath);
            string[] header = lines[0].Split(new[] { ", " }, StringSplitOptions.None);
            // The data row is normalised to the header's ", " separator: every comma gets a space,
            // and double spaces left where a space already followed are folded back, so the column
            // counts can be compared.
            string[] row = lines[1].Replace(",", ", ").Replace(",  ", ", ").Split(new[] { ", " }, StringSplitOptions.None);
            Assert.Equal(header.Length, row.Length);
            // Columns are looked up by header name, so these checks hold if the column order
            // changes.
            Assert.Equal("SE1", row[Array.IndexOf(header, "seriesId")]);
            Assert.Equal("ST1", row[Array.IndexOf(header, "studyId")]);
            Assert.Equal(codes[2], row[Array.IndexOf(header, "seriesIdCvcv")]);
        }

        [Fact]
        public void DeletionsSurviveSaveAndReload()
        {
            var ano = Fresh();
            var a = Run(ano, "John Doe", "1.2.3", "1.2.3.1");
            var b = Run(ano, "Jane Roe", "1.2.4", "1.2.4.1");
            var b2 = Run(ano, "Jane Roe", "1.2.4", "1.2.4.2");
            ano.DictionariesSerialize();
            // Deleting a name removes its series too, while deleting one series keeps its sibling
            // under the same study.
            ano.DeleteName(a[0]);
            ano.DeleteSeries(b2[2]);
            ano.DictionariesSerialize();
            string reloaded = Reload().ToString();
            Assert.DoesNotContain(a[2], reloaded);
            Assert.DoesNotContain(b2[2], reloaded);
            Assert.Contains(b[2], reloaded);
        }

        [Fact]
        public void SelfTestPasses()
        {
            Fresh();
            // Test returns true when its own checks pass; the assertions after it show that a
            // digit or a missing part makes a code not count as anonymized.
            Assert.True(Anonymizer.Test());
            Assert.False(Anonymizer.IsAnonymizedCvcvCvCv("budo.ba.b1"));
            Assert.False(Anonymizer.IsAnonymizedCvcvCvCv("budo.ba"));
        }
    }
}
