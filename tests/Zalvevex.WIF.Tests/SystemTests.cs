/*
 * Covers the file-system, naming, build-information, network, sorting and logging helpers in
 * SysUtils, StringUtils, Win32 and Log. Several facts change process-wide state: the WIF_TEMP
 * variable, the current directory, AtlasesPath and the log level. They set a value back in a
 * finally block or at the end of the fact. NewFolder gives a fact its own empty directory under
 * the system temp path. The network facts either use a loopback listener or assert that no
 * connection is found. Many assertions fix the exact text format of the names and labels the
 * helpers return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) names the folder, so repeated or
        /// parallel runs get distinct directories.
        /// </summary>
        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void TempPathHonoursWifTemp()
        {
            string folder = NewFolder();
            // The previous value is saved so the finally block can put it back even if an
            // assertion fails.
            string saved = Environment.GetEnvironmentVariable("WIF_TEMP");
            try
            {
                Environment.SetEnvironmentVariable("WIF_TEMP", folder);
                Assert.Equal(folder, SysUtils.PathTmp());
                // With WIF_TEMP cleared, PathTmp must still return a directory that exists.
                Environment.SetEnvironmentVariable("WIF_TEMP", null);
                Assert.True(Directory.Exists(SysUtils.PathTmp()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WIF_TEMP", saved);
            }
        }

        [Fact]
        public void SearchesFindFoldersAndFiles()
        {
            // SearchForDirectory is expected to look in the parent of the application directory.
            // The probe folder is created there, and its GUID suffix keeps it from matching
            // anything already present.
            string above = Directory.GetParent(SysUtils.GetApplicationDirPath()).FullName;
            string name = "WifSearch" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(above, name));
            try
            {
                Assert.Equal(Path.Combine(above, name), SysUtils.SearchForDirectory(name));
                // A name that matches nothing gives null rather than an exception.
                Assert.Null(SysUtils.SearchForDirectory(name + "x"));
            }
            finally
            {
                Directory.Delete(Path.Combine(above, name));
            }

            string root = NewFolder();
            // CreateDirectories creates every missing level. The second call passes a bare
            // relative name, resolved against the current directory, which is switched to root and
            // restored in finally.
            SysUtils.CreateDirectories(Path.Combine(root, "a", "b", "c"));
            Assert.True(Directory.Exists(Path.Combine(root, "a", "b", "c")));
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = root;
            try { SysUtils.CreateDirectories("single"); }
            finally { Environment.CurrentDirectory = cwd; }
            Assert.True(Directory.Exists(Path.Combine(root, "single")));
            File.WriteAllText(Path.Combine(root, "a", "b", "c", "x.txt"), "");
            File.WriteAllText(Path.Combine(root, "a", "x.txt"), "");
            // The two-argument SearchForFile searches recursively and returns every match as a
            // list: one in a/b/c and one in a, so 2.
            Assert.Equal(2, SysUtils.SearchForFile(root, "x.txt").Count);
            // The one-argument form returns a single path, finds the library in the application
            // directory, and throws the base Exception when nothing matches.
            Assert.Equal(Path.Combine(SysUtils.GetApplicationDirPath(), "Zalvevex.WIF.dll"), SysUtils.SearchForFile("Zalvevex.WIF.dll"));
            Assert.Throws<Exception>(() => SysUtils.SearchForFile("no-such-file.none"));
        }

        [Fact]
        public void LesionSearchStopsAfterTheFirstHitWhenAsked()
        {
            string root = NewFolder();
            // Target folders under Lesions1 and Lesions2 are counted but the one under Other is
            // not, so the full search expects 2. Passing true as the last argument keeps only the
            // first hit.
            Directory.CreateDirectory(Path.Combine(root, "Lesions1", "Target"));
            Directory.CreateDirectory(Path.Combine(root, "Lesions2", "Target"));
            Directory.CreateDirectory(Path.Combine(root, "Other", "Target"));
            var all = new List<string>();
            SysUtils.SearchForDirectory(root, "Target", all);
            Assert.Equal(2, all.Count);
            var first = new List<string>();
            SysUtils.SearchForDirectory(root, "Target", first, true);
            Assert.Single(first);
        }

        [Fact]
        public void FileNamesAndReadiness()
        {
            // FileNameError returns a short reason for a bad name: "empty" for the empty string,
            // or text starting with "contains" for a character such as '?'. An acceptable name
            // gives null.
            Assert.Equal("empty", SysUtils.FileNameError(""));
            Assert.StartsWith("contains", SysUtils.FileNameError("a?b"));
            Assert.Null(SysUtils.FileNameError("ok.txt"));
            string name = "a:b/c*d";
            // Invalid characters are removed, not replaced, and the string is updated through ref:
            // a:b/c*d loses ':', '/' and '*' to become abcd.
            SysUtils.RemoveInvalidFileNameChars(ref name);
            Assert.Equal("abcd", name);
            // Date and time parts are not zero-padded: month 3 and day 5 stay single digits, and
            // 7:08:09 becomes 7_8_9 with underscores.
            Assert.Equal("2024-3-5", SysUtils.DateForFileName(new DateTime(2024, 3, 5, 7, 8, 9)));
            Assert.Equal("7_8_9", SysUtils.TimeForFileName(new DateTime(2024, 3, 5, 7, 8, 9)));

            string file = Path.Combine(NewFolder(), "f.bin");
            File.WriteAllText(file, "x");
            // The same plain object is passed as the second argument to every readiness check;
            // only the boolean results are asserted.
            object silent = new object();
            Assert.True(SysUtils.ReadyForReading(file, silent));
            Assert.True(SysUtils.ReadyForWriting(file, silent));
            Assert.False(SysUtils.ReadyForReading(file + ".missing", silent));
            // Writing is refused when the parent folder does not exist, and the folder named file
            // + "dir" was never created.
            Assert.False(SysUtils.ReadyForWriting(Path.Combine(file + "dir", "f.bin"), silent));
        }

        [Fact]
        public void AtlasPathsCombineTheAtlasFolder()
        {
            string atlases = NewFolder();
            // Each atlas helper combines the static AtlasesPath with a fixed file name.
            // AtlasesPath is set to null in finally, so later checks see no atlas folder.
            SysUtils.AtlasesPath = atlases;
            try
            {
                Assert.Equal(Path.Combine(atlases, "Full body 71yF 2 mmpp.vu.gz"), SysUtils.FourViewAtlasFullBodyPath());
                Assert.Equal(Path.Combine(atlases, "Spine A 2 mmpp.vu.gz"), SysUtils.SpineAtlasPath());
                Assert.Equal(Path.Combine(atlases, "Head_Atlas_2.7_mm.ss"), SysUtils.HeadAtlasPath());
            }
            finally
            {
                SysUtils.AtlasesPath = null;
            }
            // With nothing configured, the root-path helpers return an empty string, while
            // ToolsPath and the executable lookup return null.
            Assert.Equal("", SysUtils.WIFRootPath());
            Assert.Null(SysUtils.ToolsPath());
            Assert.Equal("", SysUtils.BatchRunRootPath());
            Assert.Equal("", SysUtils.ApplicationRootPath());
            Assert.Null(SysUtils.GetPathToFfmpegExe());
            string data = NewFolder();
            // The first argument names a missing folder, so the second is used. The expected value
            // swaps forward slashes for backslashes, so the result uses backslash separators.
            Assert.Equal(data.Replace("/", "\\"), SysUtils.PathOfDataOnArgsOrLargestFixedDrive("/no/such", data));
            Assert.False(string.IsNullOrEmpty(SysUtils.PathOfLargestFixedDrive()));
            Assert.False(string.IsNullOrEmpty(SysUtils.PathOfLargestFixedDriveContainingDatasets()));
        }

        [Fact]
        public void BuildLabelsCarryNameAndVersion()
        {
            string name = SysUtils.GetApplicationName();
            Version version = SysUtils.GetApplicationVersion();
            // The build label must contain the application name, a space, and "V" followed by the
            // four-part version as Version.ToString prints it.
            string v4 = "V" + version;
            Assert.Contains(name + " " + v4, SysUtils.BuildLabel());
            Assert.Equal(name, SysUtils.AssemblyTitle());
            Assert.Contains(name, SysUtils.BuildLabelWithDateFromLastTwoDigits());
            // VersionIdNow joins the version tag, an underscore, a zero-padded stamp in
            // yyyy-MM-dd.HH-mm form, another underscore and the given suffix.
            Assert.Matches(@"^V\d+\.\d+\.\d+\.\d+_\d{4}-\d\d-\d\d\.\d\d-\d\d_night$", SysUtils.VersionIdNow("night"));
            Assert.StartsWith(v4 + "_", SysUtils.VersionIdNow("night"));
            Assert.Equal(SysUtils.Is64b() ? "x64" : "x86", SysUtils.GetPlatformString());
            // Exactly one of Is32b and Is64b must be true.
            Assert.NotEqual(SysUtils.Is32b(), SysUtils.Is64b());
            Assert.Equal(SysUtils.IsDebugBuild() ? "Debug" : "Release", SysUtils.GetBuildTypeString());
            Assert.Matches(@"^\d{4}/\d\d/\d\d$", SysUtils.ApplicationBuildDate());
            Assert.NotNull(SysUtils.GetApplicationCompanyName());
            Assert.Contains(Environment.ProcessorCount + " Cores", SysUtils.BuildLabelAndResources());
        }

        [Fact]
        public void QueriesTimeFromALocalDaytimeServer()
        {
            // Port 13 is the standard daytime port. The server thread accepts one client, writes
            // one reply line and sleeps briefly before closing, so the client has time to read it.
            var listener = new TcpListener(IPAddress.Loopback, 13);
            listener.Start();
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    // The reply uses the daytime line layout: a day number, a two-digit
                    // year-month-day, then the time. The expected value places the two-digit year
                    // in the 2000s.
                    byte[] reply = Encoding.ASCII.GetBytes("\n61022 26-12-13 15:04:05 00 0 0 123.4 UTC(NIST) * \n");
                    client.GetStream().Write(reply, 0, reply.Length);
                    Thread.Sleep(200);
                }
            });
            server.Start();
            try
            {
                Assert.Equal(new DateTime(2026, 12, 13, 15, 4, 5), SysUtils.QueryInternetTimeServer("127.0.0.1"));
            }
            finally
            {
                // Join with a timeout keeps the test from hanging if no client connects; stopping
                // the listener afterwards releases the port.
                server.Join(5000);
                listener.Stop();
            }
            // With the listener stopped, the thread-based query is expected to return
            // DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, SysUtils.QueryInternetTimeThreadSub("127.0.0.1"));
        }

        [Fact]
        public void NoInternetConnectionHere()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The fact expects no internet connection on the machine running it, and requires the
            // check to finish in under a minute.
            Assert.False(SysUtils.IsInternetConnectionAvailable());
            Assert.True(watch.Elapsed.TotalSeconds < 60);
        }

        [Fact]
        public void SortsInNaturalOrder()
        {
            // Names run from c102 down to c0. Ordinal sorting would place c10 before c2, but
            // natural order compares digit runs by value, giving c0, c1 … c102. SortInNaturalOrder
            // sorts the array in place.
            string[] values = Enumerable.Range(0, 103).Select(i => "000_c" + (102 - i) + ";1.wif.gz").ToArray();
            values.SortInNaturalOrder();
            Assert.Equal(Enumerable.Range(0, 103).Select(i => "000_c" + i + ";1.wif.gz"), values);
            var comparer = new StringUtils.NaturalOrderComparerNative();
            // Digit runs compare by value and letters ignore case, so File2 precedes file10. A
            // string that is a prefix of another sorts first, so a comes before a0.
            Assert.True(comparer.Compare("File2", "file10") < 0);
            // Casting to object selects the comparer's object-typed Compare overload.
            Assert.Equal(0, comparer.Compare((object)"ABC", (object)"abc"));
            Assert.True(comparer.Compare("a", "a0") < 0);
            // Case is folded beyond ASCII too.
            Assert.Equal(0, comparer.Compare("Ärzte", "ärzte"));
            // Case is ignored for the umlaut as well, so only the trailing numbers decide the
            // order: 1, 2, 10.
            string[] umlauts = { "Ärzte10", "ärzte2", "Ärzte1" };
            umlauts.SortInNaturalOrder();
            Assert.Equal(new[] { "Ärzte1", "ärzte2", "Ärzte10" }, umlauts);
        }

        [Fact]
        public void LicenceIsRefused()
        {
            // IsDeveloperLicense is false here, and assigning true to IsDeveloper does not take
            // effect: reading it back still gives false.
            Assert.False(SysUtils.IsDeveloperLicense);
            SysUtils.IsDeveloper = true;
            Assert.False(SysUtils.IsDeveloper);
        }

        [Fact]
        public void Win32StandInsAnswer()
        {
            // GetGuiResources must answer 0 for a null process handle, and CreatePen must return a
            // non-null handle for a one-pixel solid pen.
            Assert.Equal(0u, Win32.GetGuiResources(IntPtr.Zero, Win32.GR_GDIOBJECTS));
            Assert.NotEqual(IntPtr.Zero, Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, 0x0000FF));
        }

        [Fact]
        public void LogReachesLog4netAndCanBeSilenced()
        {
            var appender = new MemoryAppender();
            // The memory appender records in order every event that Log forwards to log4net.
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log).Assembly), appender);
            Log.Info("hello");
            Log.Warning("careful");
            Log.TimerEnter("nap", "");
            Thread.Sleep(100);
            // TimerLeave logs the time since the matching TimerEnter as "Leave nap done <seconds>
            // s". The 100 ms sleep should land between 0.09 and 1.
            Log.TimerLeave("nap", "done");
            // At level Off, Info and Warning messages are dropped; the level is put back to Info
            // straight afterwards.
            Log.Level = Log.LogLevel.Off;
            Log.Info("hidden");
            Log.Warning("hidden");
            Log.Level = Log.LogLevel.Info;
            var events = appender.GetEvents();
            Assert.Equal(new[] { "hello", "careful" }, events.Take(2).Select(e => e.RenderedMessage));
            Assert.Equal(log4net.Core.Level.Warn, events[1].Level);
            // The seconds are parsed with the invariant culture because the pattern expects a dot
            // as the decimal separator.
            double seconds = double.Parse(Regex.Match(events.Last().RenderedMessage, @"Leave nap done (\d+\.\d+) s").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(seconds, 0.09, 1);
            Assert.DoesNotContain(events, e => e.RenderedMessage == "hidden");
        }
    }
}
