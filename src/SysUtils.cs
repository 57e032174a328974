using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zalvevex.WIF;
using Microsoft.VisualBasic;
using System.Drawing;


namespace Zalvevex.WIF
{
    public static partial class SysUtils
    {
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void MemCopy(IntPtr Destination, IntPtr Source, int ByteLength); //optimized memory allocation method

        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MemSet(IntPtr dest, int c, int count); // optimized memory initialization method

        static WIFLicense _wifLic;
        public static string DeveloperLicenseId = "WIFDeveloper"; //"WIF" gives license info only. Add "Developer" to give WIF developer info. 
        static bool _isDeveloper = true;
        public static bool IsDeveloperLicense
        {
            get
            {
                if (_wifLic == null)
                {
                    _wifLic = new WIFLicense();
                    _isDeveloperLicense = _wifLic.VerifyLicense(DeveloperLicenseId,false);
                    _isDeveloper = _isDeveloperLicense;
                }
                return _isDeveloperLicense;
            }
        }
        static bool _isDeveloperLicense;
        public static bool IsDeveloper
        {
            get
            {
                return _isDeveloper && IsDeveloperLicense;
            }
            set
            {
                _isDeveloper = value;
            }
        }

     


        public static readonly IntPtr Null = new IntPtr(0);

        #region Multithreaded

        public static void RunMultithreaded(int ThreadsNum, ParameterizedThreadStart ThreadSub, object ThreadDataArray)
        {
            if (ThreadsNum <= 1)
            {
                IList ThreadDataArray_list = ThreadDataArray as IList;
                ThreadSub(ThreadDataArray_list != null ? ThreadDataArray_list[0] : null);
            }
            else
            {
                Thread[] threads = new Thread[ThreadsNum];

                for (int i = 0; i < threads.Length; i++)
                {
                    threads[i] = new Thread(ThreadSub);

                    if (ThreadDataArray != null)
                    {
                        IList sl = ThreadDataArray as IList;
                        threads[i].Start(sl[i]);
                    }
                    else
                        threads[i].Start(null);
                }

                for (int i = 0; i < threads.Length; i++)
                    threads[i].Join();
            }
        }

        #endregion

        #region Paths

        static string _wifRootPath = null;
        static string _toolsPath = null;
        static string _importedSourcePath = null;
        static string _atlasesPath = null;
        static string _applicationRootPath = "";
        static string _applicationBuildDate = "";
        static string _batchRunRootPath = null;

        public static string PathTmp()
        {
            return PathTmp("WIF_TEMP");
        }

        public static string PathTmp(string envVariableName)
        {
            string envValue = Environment.GetEnvironmentVariable(envVariableName);
            string wifTempValue = Environment.GetEnvironmentVariable("WIF_TEMP");
            string fallback1 = "C:\\";
            long fallback2 = 0;
            foreach (var di in DriveInfo.GetDrives())
            {
                if (di.IsReady && di.DriveType == DriveType.Fixed && fallback2 < di.TotalSize)
                {
                    fallback2 = di.TotalSize;
                    fallback1 = di.Name;
                }
            }

            string[] vars = { envValue, wifTempValue,  fallback1 + "/tmp/" , fallback1 + "/temp/" };
            string x = "";
            foreach (var v in vars)
            {
                if (System.IO.Directory.Exists(v))
                {
                    x = v;
                    break;
                }
            }

            if(x == "")
                x = System.IO.Path.GetTempPath();

            return x;
        }

        public static string WIFRootPath()
        {
            if (_wifRootPath == null)
            {
                _wifRootPath = SearchForDirectory("WIF");
                if (_wifRootPath == null)
                    _wifRootPath = "";
            }
            return _wifRootPath;
        }

        public static string ToolsPath()
        {
            if (_toolsPath == null)
            {
                _toolsPath = SearchForDirectory("tools");
            }
            return _toolsPath;
        }

        public static string ImportedSourcePath()
        {
            if (_importedSourcePath == null)
            {
                _importedSourcePath = SearchForDirectory("ImportedSource");
            }
            return _importedSourcePath;
        }

        //PATHS TO 4 VIEW ATLASES

        public static string AtlasesPath
        {
            get
            {
                if (_atlasesPath == null)
                {
                    string s1 = Path.Combine(Directory.GetParent(Assembly.GetAssembly(typeof(WIFLicense)).Location).FullName, AtlasesDirName);

                    if (Directory.Exists(s1))
                    {
                        _atlasesPath = s1;
                    }
                    else
                    {
                        s1 = SysUtils.SearchForDirectory(AtlasesDirName);
                        if (Directory.Exists(s1))
                        {
                            _atlasesPath = s1;
                        }
                        else
                        {
                            _atlasesPath = SysUtils.SearchForDirectory("Engines\\Atlases");
                        }
                    }
                }
                return _atlasesPath;
            }
            set { _atlasesPath = value; }
        }

        static string AtlasesDirName = "Atlases";


        public static string SearchForDirectory(string dirName)
        {
            string p = GetApplicationDirPath();

            string subDir = null;
            bool found = false;
            while (found == false && Directory.GetParent(p) != null)
            {
                subDir = Path.Combine(p, dirName);
                found = Directory.Exists(subDir);

                p = Directory.GetParent(p).FullName;
                if (found == false && p.Length == 3)
                {
                    subDir = Path.Combine(p, dirName);
                    found = Directory.Exists(subDir);
                    break;
                }
            }

            if (found == false)
            {
                subDir = null;
            }

            return subDir;
        }

        public static List<string> SearchForFile(string path, string fileName)
        {
            List<string> foundPaths = new List<string>();
            SearchForFile(path, fileName, foundPaths);
            return foundPaths;
        }

        static void SearchForFile(string path, string fileName, List<string> foundPaths)
        {
            string[] files = Directory.GetFiles(path);
            foreach (string s in files)
            {
                if (Path.GetFileName(s) == fileName)
                    foundPaths.Add(s);
            }
            string[] subPaths = Directory.GetDirectories(path);
            foreach (string s in subPaths)
            {
                SearchForFile(s, fileName, foundPaths);
            }
        }

        public static void SearchForDirectory(string path, string dirName, List<string> foundPaths, bool stopSearchingIfFoundOne = false)
        {
            // futile to search more??
            if (stopSearchingIfFoundOne && foundPaths.Count > 0) return;

            var subPaths = Directory.GetDirectories(path);
            foreach (string s in subPaths)
            {
                if (Path.GetFileName(s) == dirName)
                    foundPaths.Add(s);
            }
            foreach (string s in subPaths)
            {
                if (s.Contains("Lesions"))
                    SearchForDirectory(s, dirName, foundPaths, stopSearchingIfFoundOne);
            }
        }

        public static void CreateDirectories(string dirName)
        {
            if (!Directory.Exists(dirName))
            {
                string p = Path.GetDirectoryName(dirName);
                if (!string.IsNullOrEmpty(p) && !Directory.Exists(p))
                    CreateDirectories(p);
                Directory.CreateDirectory(dirName);
            }

        }

        public static string SearchForFile(string relativePathAndName)
        {
            string p = GetApplicationDirPath();

            string subDir = null;
            bool found = false;

            try
            {
                while (found == false)
                {
                    subDir = Path.Combine(p, relativePathAndName);
                    found = File.Exists(subDir);

                    p = Directory.GetParent(p).FullName;
                    if (found == false && p.Length == 3)
                    {
                        subDir = Path.Combine(p, relativePathAndName);
                        found = File.Exists(subDir);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Cannot find " + relativePathAndName + " path", e);
            }

            if (found == false)
            {
                throw new Exception("Cannot find " + relativePathAndName + " path");
            }

            return subDir;
        }

        public static string GetPathToFfmpegExe()
        {
            string p = GetApplicationDirPath();
            while (p != null)
            {
                DirectoryInfo parent = Directory.GetParent(p);
                string subDir = Path.Combine(p, @"WIF\ImportedBin\ffmpeg\ffmpeg.exe");
                if (File.Exists(subDir))
                    return subDir;
                if (parent != null)
                    p = parent.ToString();
                else
                    p = null;
            }
            return null;
        }




        public static string OutputMediaSettingsPath()
        {
            return Path.Combine(SysUtils.WIFRootPath(), @"UiBase\Resources\OutputMediaSettings");
        }


        public static string FourViewAtlasFullBodyPath()
        {
            return Path.Combine(AtlasesPath, "Full body 71yF 2 mmpp.vu.gz");
        }


        public static string FourViewAtlasFullBodyPath2()
        {
            return Path.Combine(AtlasesPath, "Full body 71yF 2 mmpp_2.vu.gz");
        }

        public static string FourViewAtlasFullBodyPath3()
        {
            return Path.Combine(AtlasesPath, "Full body 71yF 2 mmpp_3.vu.gz");
        }

        public static string SpineAtlasPath()
        {
            return Path.Combine(AtlasesPath, "Spine A 2 mmpp.vu.gz");
        }
        
        public static string FourViewAtlasSkullNeckAndSpinePath()
        {
            return Path.Combine(AtlasesPath, "Skull and Spine Atlas 2 mmpp.vu.gz");
        }
        
        public static string FourViewAtlasKidneyLeftPath()
        {
            return Path.Combine(AtlasesPath, "Kidney_Left 2 mmpp.vu.gz");
        }
        public static string FourViewAtlasKidneyRightPath()
        {
            return Path.Combine(AtlasesPath, "Kidney_Right 2 mmpp.vu.gz");
        }

        public static string FourViewAtlasSkullAndNeckPath()
        {
            return Path.Combine(AtlasesPath, "SkullAndNeck 2 mmpp.vu.gz");
        }
        public static string FourViewAtlasSkullAndNeckBPath()
        {
            return Path.Combine(AtlasesPath, "SkullAndNeckB 2 mmpp.vu.gz");
        }
        public static string FourViewAtlasSkullAndNeckCPath()
        {
            return Path.Combine(AtlasesPath, "SkullAndNeckC 2 mmpp.vu.gz");
        }


        public static string FourViewAtlasHeadAirPath()
        {
            return Path.Combine(AtlasesPath, "HeadAir 2 mmpp.vu.gz");
        }

        public static string FullBodyAtlasPath()
        {
            return Path.Combine(AtlasesPath, "Full_Body_Atlas_2.7_mm.ss");
        }


        public static string HeadAtlasPath()
        {
            return Path.Combine(AtlasesPath, "Head_Atlas_2.7_mm.ss");
        }


        public static string FourViewAtlasProstatePath()
        {
            return Path.Combine(AtlasesPath, "Prostate_Atlas.vu.gz");
        }

        public static string FourViewAtlasAbdomenBonesPath()
        {
            return Path.Combine(AtlasesPath, "Abdomen bones 2 mmpp.vu.gz");
        }

        public static string FourViewAtlasAbdomenBonesWithPcurvesPath()
        {
            return Path.Combine(AtlasesPath, "Abdomen bones 2 mmpp_With_P_Curves.vu.gz");
        }

        #endregion
        #region Application paths, dir, name & version
        public static string GetApplicationDirPath()
        {
#if NETFULLFRAMEWORK
            Assembly assem = Assembly.GetEntryAssembly();
#else
            Assembly assem = Assembly.GetEntryAssembly();
#endif
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            return Path.GetDirectoryName(assem.Location);
        }

        public static string GetApplicationName()
        {
#if NETFULLFRAMEWORK
            Assembly assem = System.Reflection.Assembly.GetEntryAssembly();
#else
            Assembly assem = Assembly.GetEntryAssembly();
#endif
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            var fullName = assem.FullName;

            return fullName.Split(',')[0];
        }

        public static string GetApplicationCompanyName()
        {
#if NETFULLFRAMEWORK
            Assembly assem = System.Reflection.Assembly.GetEntryAssembly();
#else
            Assembly assem = Assembly.GetEntryAssembly();
#endif
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            AssemblyCompanyAttribute aca = (AssemblyCompanyAttribute) Attribute.GetCustomAttribute(assem, typeof(AssemblyCompanyAttribute), false);
            return aca.Company;
        }

        public static Version GetApplicationVersion()
        {
#if NETFULLFRAMEWORK
            Assembly assem = System.Reflection.Assembly.GetEntryAssembly();
#else
            Assembly assem = Assembly.GetEntryAssembly();
#endif
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            var assemblyName = assem.GetName();
            var ver = assemblyName.Version;
            return ver;
        }

        #endregion


        public static string ApplicationRootPath()
        {
            if (_applicationRootPath == "")
            {
                var appPath = GetApplicationDirPath() + "\\" + @"..\..\bin";
                var wifRootPath = WIFRootPath();
                var appRelPath = wifRootPath + "\\bin";
                if (Directory.Exists(appPath))
                {
                    _applicationRootPath = GetApplicationDirPath();
                    var pathParts = _applicationRootPath.Split('\\');
                    _applicationRootPath = _applicationRootPath.Remove(_applicationRootPath.Length - (pathParts[pathParts.Length - 1].Length + 1));
                    _applicationRootPath = _applicationRootPath.Remove(_applicationRootPath.Length - (pathParts[pathParts.Length - 2].Length + 1));
                }
                else if (Directory.Exists(appRelPath))
                {
                    _applicationRootPath = wifRootPath;
                }
            }
            return _applicationRootPath;
        }

        public static string BatchRunRootPath()
        {
            if (_batchRunRootPath == null)
            {
                _batchRunRootPath = SearchForDirectory("BatchRunServer");
                if (_batchRunRootPath == null)
                    _batchRunRootPath = "";
            }
            return _batchRunRootPath;
        }

        public static string PathOfLargestFixedDrive()
        {
            string path = "C:\\";
            long maxTotalSize = 0;

            foreach (var di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Fixed) continue;

                double totalSize = 0;
                try
                {
                    if (di.IsReady == true)
                    {
                        totalSize = di.TotalSize;
                    }
                }
                catch
                {

                }
                if (maxTotalSize < totalSize)
                {
                    maxTotalSize = di.TotalSize;
                    path = di.Name;
                }
            }
            return path;
        }

        /// <summary>
        /// Return first element of args that is a valid path. Otherwise returns largest fixed drive containing a folder called "ds/cta" or "ds"
        /// </summary>
        /// <param name="pathsToTest"></param>
        /// <returns></returns>
        public static string PathOfDataOnArgsOrLargestFixedDrive(params string[] pathsToTest)
        {
            string path = "";
            foreach (var t in pathsToTest)
            {
                if (Directory.Exists(t))
                {
                    path = t;
                    break;
                }
            }
            if (path == "")
            {
                var basePath = PathOfLargestFixedDrive();
                var relativePaths = new string[] { "ds/cta", "ds", "" };
                foreach (var rp in relativePaths)
                {
                    if (Directory.Exists(basePath + rp))
                    {
                        path = (basePath + rp);
                        break;
                    }
                }
            }

            path = path.Replace("/", "\\");
            return path;
        }

        public static string PathOfLargestFixedDriveContainingDatasets()
        {
            string path = "C:\\";
            long maxTotalSize = 0;

            foreach (var di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Fixed) continue;

                double totalSize = 0;
                try
                {
                    if (di.IsReady == true && Directory.Exists(Path.Combine(di.Name, "ds")))
                    {
                        totalSize = di.TotalSize;
                    }
                }
                catch
                {

                }
                if (maxTotalSize < totalSize)
                {
                    maxTotalSize = di.TotalSize;
                    path = di.Name;
                }
            }
            return path;
        }

        public static string ApplicationBuildDate()
        {
            if (_applicationBuildDate == "")
            {
                FileInfo fi = new FileInfo(Path.Combine(SysUtils.GetApplicationDirPath(), SysUtils.GetApplicationName() + @".exe"));
                DateTime buildTime = fi.LastWriteTime;
                _applicationBuildDate = String.Format("{0,4}/{1,2:00}/{2,2:00}", buildTime.Year, buildTime.Month, buildTime.Day);
            }
            return _applicationBuildDate;
        }

        #region Internet functions
        delegate DateTime QueryTimeDelegate(string server);

        [OneWay]
        static void QueryTimeCallBack(IAsyncResult ar)
        {
            // Extract the delegate from the 
            // System.Runtime.Remoting.Messaging.AsyncResult.
            QueryTimeDelegate qtd = (QueryTimeDelegate)((AsyncResult)ar).AsyncDelegate;

            // Obtain the result.
            DateTime d = qtd.EndInvoke(ar);
            if (d != DateTime.MaxValue)
                finalDt = d;
        }

        static string[] _timeServers = { "64.90.182.55", "206.246.122.250", "64.236.96.53", "128.138.140.44", "128.138.141.172", "207.200.81.113", "69.25.96.13", "64.147.116.229" };


        public static DateTime QueryInternetTimeServer(string server)
        {
            finalDt = DateTime.MaxValue;

            string[] serversToTest = _timeServers;
            if (!String.IsNullOrEmpty(server))
                serversToTest = new string[] { server };
            for (int i = 0; i < serversToTest.Length; i++)
            {
                QueryTimeDelegate del = new QueryTimeDelegate(QueryInternetTimeThreadSub);
                AsyncCallback cb = new AsyncCallback(SysUtils.QueryTimeCallBack);
                var res = del.BeginInvoke(serversToTest[i], cb, null);
            }
            for (int waits = 0; finalDt == DateTime.MaxValue && waits < 100; waits++)
            {
                System.Threading.Thread.Sleep(30);
            }
            return finalDt;
        }

        public static DateTime QueryInternetTimeThreadSub(string timeServer)
        {
            string data = null;
            DateTime timeNow = DateTime.MaxValue;
            try
            {
                var client = new TcpClient(timeServer, 13);
                var stream = client.GetStream();
                int numofBytes = 0;

                var sw = Stopwatch.StartNew();
                while (numofBytes == 0 && sw.ElapsedMilliseconds < 3000)
                    numofBytes = client.Available;
                sw.Stop();

                if (numofBytes != 0)
                {
                    var dataBuffer = new byte[1024];
                    stream.Read(dataBuffer, 0, dataBuffer.Length);
                    stream.Close();
                    client.Close();

                    // translate incoming data byte[] to string
                    data = Encoding.ASCII.GetString(dataBuffer, 0, numofBytes);

                    // " * UTC(NIST)" is a indicator of UTC 

                    // if data shows like this below, it means that the server reported future time and wrong time. (see : http://www.boulder.nist.gov/timefreq/service/its.htm)
                    // A46EFB48 106629.218.064003392.0.00000000UTC(NIST) *

                    Match m = timeServerRegEx.Match(data);

                    if (m.Success && int.Parse(m.Groups["health"].Value) < 2)
                    {
                        int year = int.Parse(m.Groups["year"].Value) + 2000;
                        int month = int.Parse(m.Groups["month"].Value);
                        int day = int.Parse(m.Groups["day"].Value);
                        int hour = int.Parse(m.Groups["hour"].Value);
                        int minute = int.Parse(m.Groups["minute"].Value);
                        int second = int.Parse(m.Groups["second"].Value);
                        timeNow = new DateTime(year, month, day, hour, minute, second);
                    }
                }
                else
                    client.Close();
            }
            catch (Exception e)
            {
                Log.Warning(timeServer + ": " + e.Message);
            }
            return timeNow;
        }

        public static bool IsInternetConnectionAvailable()
        {
            bool answer = false;
            for (int i = 0; i < _webSites.Length; i++)
            {
                WebRequest webReq = WebRequest.Create(new System.Uri(_webSites[i]));
                try
                {
                    webReq.GetResponse().Close();
                    answer = true;
                }
                catch (Exception e)
                {
                    Log.Warning(e.Message);
                    continue;
                }
                break;
            }

            return answer;
        }

        static string[] _webSites = { "http://www.google.com", "http://www.microsoft.com" };

        static DateTime finalDt;
        #endregion

        static Regex timeServerRegEx = new Regex(@"^\d\d\d\d\d (?<year>\d\d)-(?<month>\d\d)-(?<day>\d\d) (?<hour>\d\d):(?<minute>\d\d):(?<second>\d\d) \d\d \d (?<health>\d) (\d)*\.+(\d)* UTC\(NIST\) \* $", RegexOptions.Multiline);

        #region Build versions etc.
        public static string GetBuildTypeString()
        {
            Assembly assem = Assembly.GetEntryAssembly();
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            if (IsDebugBuild(assem))
                return "Debug";
            else
                return "Release";
        }

        public static string GetPlatformString()
        {
            if (Is64b())
                return "x64";
            else
                return "x86";
        }

        public static bool IsDebugBuild()
        {
            return IsDebugBuild(null);
        }

        public static bool IsDebugBuild(Assembly Assembly)
        {
            if (Assembly == null)
            {
                Assembly = Assembly.GetEntryAssembly();
                if (Assembly == null)
                    Assembly = System.Reflection.Assembly.GetExecutingAssembly();
            }

            var attributes = Assembly.GetCustomAttributes(typeof(DebuggableAttribute), false);

            if (attributes.Length == 0)
                return false;

            foreach (var attr in attributes)
            {
                if (attr is DebuggableAttribute)
                {
                    // check whether EnC is enabled:
                    return ((attr as DebuggableAttribute).DebuggingFlags & DebuggableAttribute.DebuggingModes.EnableEditAndContinue) != 0;
                }
                else
                    continue;
            }

            throw new Exception("Cannot determine the build type.");
        }

        public static bool Is32b()
        {
            return IntPtr.Size == 4;
        }

        public static bool Is64b()
        {
            return IntPtr.Size == 8;
        }

        public static unsafe uint ToU32(int val)
        {
            return *((uint*)&val);
        }
        public static unsafe int ToI32(uint val)
        {
            return *((int*)&val);
        }

        public static string AssemblyTitle()
        {
            Assembly assem = Assembly.GetEntryAssembly();
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            var assemblyName = assem.GetName();
            var appName = assemblyName.Name;
            return appName;
        }

        public static string BuildLabel()
        {
            Assembly assem = Assembly.GetEntryAssembly();
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            var assemblyName = assem.GetName();
            var ver = assemblyName.Version;
            var appName = assemblyName.Name;
            string desc = FileVersionInfo.GetVersionInfo(assem.Location).FileDescription;
            var regExWithSvn = new Regex(@"(?<svn>SVN\d+)?(?<datetime> \d+\.\d+\.\d+)");



            Match mWithSvn = regExWithSvn.Match(desc);
            string label = appName;
            if (mWithSvn.Success)
            {
                label = appName + " " + mWithSvn.Groups["datetime"].Value;
            }

            string versionInfo = string.Format(" V{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);
            versionInfo = versionInfo.Replace(":", "-");

            if (Is32b()) versionInfo += " x32";
            if (Is64b()) versionInfo += " x64";

            string loc = assem.Location;
            var regExw = new Regex(@"Algorithmics\\code\\(?<trunk>[-\w\d\.]+)\\");
            var m = regExw.Match(loc);
            string trunk = "";
            if (m.Success)
            {
                trunk = " " + m.Groups["trunk"].Value;
            }
            else
            {
                Regex regEx = new Regex(@"_svn\\code\\Branches\\(?<trunk>[-\w\d\.]+)\\");
                m = regEx.Match(loc);
                if (m.Success)
                {
                    trunk = " " + m.Groups["trunk"].Value;
                }
                else
                {
                    if (loc.Contains(@"_svn\code\Trunk"))
                        trunk = " Trunk";
                }
            }


            string rv = label + versionInfo;
            if (trunk != "")
            {
                rv = desc + versionInfo + trunk;
            }
            return rv;
        }

        public static string BuildLabelWithDateFromLastTwoDigits()
        {
            Assembly assem = Assembly.GetEntryAssembly();
            if (assem == null)
                assem = System.Reflection.Assembly.GetExecutingAssembly();

            var assemblyName = assem.GetName();
            var ver = assemblyName.Version;
            var appName = assemblyName.Name;

            int d = ver.Build;
            int hm = ver.Revision;

            int h = hm / 100;
            int m = hm % 100;
            TimeSpan t = new TimeSpan(d, h, m, 0);

            DateTime d2000 = new DateTime(2000, 1, 1);
            DateTime dt = d2000.Add(t);
            string buildDate = dt.ToString("yyyy-MM-dd.HH-mm");

            string versionInfo = string.Format("V{0}.{1}.{2}.{3}.{4}.{5}", ver.Major, ver.Minor, ver.Build, ver.Revision, buildDate, appName);
            versionInfo = versionInfo.Replace(":", "-");

            if (Is32b()) versionInfo += " x32";
            if (Is64b()) versionInfo += " x64";

            return versionInfo;

        }












        public static string VersionIdNow(string batchTag="batch")
        {
            string bl = BuildLabel();

            // e.g. bl: LongHaulBHarmony V2.7.0.5.21973 Trunk x64
            var regExw = new Regex(@"(?<Version4Digits>V\d+.\d+.\d+.\d+)[^\d]*(?<buildDate>\d+.\d+.\d+.\d+.\d+).*");

            var m = regExw.Match(bl);
            string s = DateTime.Now.ToString("yyyy-MM-dd.HH-mm");

            if (m.Success)
            {
                s = m.Groups["buildDate"].Value;
            }
            else
            {
                regExw = new Regex(@"(?<Version4Digits>V\d+.\d+.\d+.\d+).*");
                m = regExw.Match(bl);
                if (m.Success)
                {
                    s = DateTime.Now.ToString("yyyy-MM-dd.HH-mm");
                }

            }
            DateTime d = DateTime.ParseExact(s, "yyyy-MM-dd.HH-mm", null);
            s = d.ToString("yyyy-MM-dd.HH-mm");

            if (batchTag == "batch")
                batchTag = System.Environment.MachineName;
            var result = string.Format("{0}_{1}_{2}", m.Groups["Version4Digits"].Value, s, batchTag);
            return result;
        }


        public static string BuildLabelAndResources()
        {
            string versionInfo = SysUtils.BuildLabel();
            versionInfo += "\r\n";
            double[] amounts = { 10.0, 1.0, 0.1 };
            double[] availableGBs = new double[amounts.Length];
            if (SysUtils.Is32b())
            {
                for (int gbAmountId = 0; gbAmountId < amounts.Length; gbAmountId++)
                {
                    List<byte[]> gbs = new List<byte[]>();
                    double amountMb = amounts[gbAmountId] * 1024 * 1024;
                    try
                    {
                        while (true)
                        {
                            byte[] b = new byte[(amountMb >= 0 ? (int)(amountMb + 0.5) : (int)(amountMb - 0.5)) + 1];
                            gbs.Add(b);
                        }
                    }
                    catch (Exception)
                    {
                        availableGBs[gbAmountId] = gbs.Count * amounts[gbAmountId] / 1024.0;
                        gbs = null;
                        GC.Collect();
                    }
                }
                versionInfo += String.Format("{0:#0.00}/{1:#0.00}/{2:#0.00}Gb", availableGBs[0], availableGBs[1], availableGBs[2]);
            }

            var computerInfo = new Microsoft.VisualBasic.Devices.Computer();
            ulong availableVM = computerInfo.Info.AvailableVirtualMemory;
            ulong totalVM = computerInfo.Info.TotalVirtualMemory;
            versionInfo += "; " + MathUtils.NumberToSignificantDigitString(availableVM / 1024.0 / 1024.0 / 1024.0, 2, 0, true) + "/" + MathUtils.NumberToSignificantDigitString(totalVM / 1024.0 / 1024.0 / 1024.0, 2, 0, true) + " GB VM";
            versionInfo += String.Format("; {0} Cores", Environment.ProcessorCount);

            var info = new Microsoft.VisualBasic.Devices.Computer();

            if (info.Info.OSFullName.ToUpper().Contains("XP"))
                versionInfo += "; XP";
            if (info.Info.OSFullName.Contains("Vista"))
                versionInfo += "; Vista";
            if (info.Info.OSFullName.Contains("Windows 7"))
                versionInfo += "; Win7";
            if (info.Info.OSFullName.Contains("Pro"))
                versionInfo += " Pro";


            if (info.Info.OSFullName.Contains("64"))
                versionInfo += " x64OS";
            else
                versionInfo += " x32OS";
            return versionInfo;
        }

       
        public static StringCollection ToStringCollection(string[] strs)
        {
            StringCollection result = new StringCollection();
            foreach (var s in strs)
            {
                result.Add(s);
            }
            return result;
        }

        #endregion

        #region Memory manipulation
        public static void CleanMemoryHeap()
        {
            var currCleanupTime = DateTime.Now;
            if (currCleanupTime.Subtract(lastCleanUpTime).TotalMilliseconds > 6000) // every 6000 ms CleanMemoryHeap works
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                lastCleanUpTime = DateTime.Now;
            }
        }
        static DateTime lastCleanUpTime = DateTime.Now;


        public static void CleanMemoryHeapAndFreeVR2Caches()
        {
            SysUtils.CleanMemoryHeap();
            if (SysUtils.Is32b())
                WifShared.VR_free_all_caches_x86();
            else
                WifShared.VR_free_all_caches_x64();
        }

        public class BinReader : System.IO.BinaryReader
        {
            public BinReader(Stream input) : base(input)
            {
            }

            public override int Read(byte[] buf, int off, int count)
            {
                int haveRead = 0;
                while (haveRead < count)
                {
                    int need = count - haveRead;
                    int read = this.BaseStream.Read(buf, off, need);
                    if (read == 0)
                        break;
                    haveRead += read;
                    off += read;
                }
                return haveRead;
            }

            public override byte ReadByte()
            {
                byte[] buf = new byte[1];
                if (this.Read(buf, 0, 1) == 0)
                    throw new EndOfStreamException();
                return buf[0];
            }

            public override char ReadChar()
            {
                byte[] buf = new byte[1];
                this.Read(buf, 0, 1);
                return Convert.ToChar(buf[0]);
            }
        };

        #region AccumulatedMemoryPressure
        public static long _accMemPressureBytes = 0;
        public static long AccumulatedMemoryPressureBytes { get { return _accMemPressureBytes; } }

        public static void InformGcOfUnmanagedMemoryAllocationChange(long allocatedBytesDelta)
        {
            if (allocatedBytesDelta > 0)
                GC.AddMemoryPressure(allocatedBytesDelta);
            else if (allocatedBytesDelta < 0)
                GC.RemoveMemoryPressure(-allocatedBytesDelta);
            _accMemPressureBytes += allocatedBytesDelta;
        }
        #endregion

        public static void ArrayCopy(uint[] SrcArray, IntPtr TargetPtr, int Length)
        {
            ArrayCopy(SrcArray, 0, TargetPtr, Length);
        }
        public static void ArrayCopy(uint[] SrcArray, int SrcStartIndex, IntPtr TargetPtr, int Length)
        {
            if(SrcArray.Length - SrcStartIndex < Length)
            {
                System.Diagnostics.Debugger.Break();
                return;
            }
            GCHandle SrcPinnedArray = GCHandle.Alloc(SrcArray, GCHandleType.Pinned);
            IntPtr SrcPtr = Marshal.UnsafeAddrOfPinnedArrayElement(SrcArray, SrcStartIndex);
            MemCopy(TargetPtr, SrcPtr, Length * 4); //4 bytes per one uint
            SrcPinnedArray.Free();
        }

        public static void ArraySet(int  srcVal, IntPtr TargetPtr, int Length)
        {
            MemSet(TargetPtr, srcVal, Length);
        }

        public static void ArrayCopy(IntPtr SrcPtr, uint[] TargetArray, int TargetStartIndex, int Length)
        {
            if(TargetArray.Length - TargetStartIndex < Length)
            {
                System.Diagnostics.Debugger.Break();
                return;
            }
            GCHandle TargetPinnedArray = GCHandle.Alloc(TargetArray, GCHandleType.Pinned);
            IntPtr TargetPtr = Marshal.UnsafeAddrOfPinnedArrayElement(TargetArray, TargetStartIndex);
            MemCopy(TargetPtr, SrcPtr, Length * 4);
            TargetPinnedArray.Free();
        }

        public static void ArrayCopy(byte[] SourceBytes, int SourceStartIndex, short[] TargetI16s, int TargetStartIndex, int LengthI16s)
        {
            if (TargetI16s.Length - TargetStartIndex < LengthI16s)
            {
                System.Diagnostics.Debugger.Break();
                return;
            }

            GCHandle SrcPinnedArray = GCHandle.Alloc(SourceBytes, GCHandleType.Pinned);
            IntPtr SrcPtr = Marshal.UnsafeAddrOfPinnedArrayElement(SourceBytes, SourceStartIndex);

            GCHandle TargetPinnedArray = GCHandle.Alloc(TargetI16s, GCHandleType.Pinned);
            IntPtr TargetPtr = Marshal.UnsafeAddrOfPinnedArrayElement(TargetI16s, TargetStartIndex);
            MemCopy(TargetPtr, SrcPtr, LengthI16s * 2); //2 bytes per one I16

            SrcPinnedArray.Free();
            TargetPinnedArray.Free();
        }

        /// <summary>
        /// Copies all of the bytes
        /// </summary>
        /// <param name="SourceChars"></param>
        /// <param name="TargetBytes"></param>
        public static void ArrayCopy(char[] SourceChars, byte[] TargetBytes)
        {
            if (TargetBytes.Length < SourceChars.Length * sizeof(char))
            {
                System.Diagnostics.Debugger.Break();
                return;
            }

            GCHandle SrcPinnedArray = GCHandle.Alloc(SourceChars, GCHandleType.Pinned);
            IntPtr SrcPtr = Marshal.UnsafeAddrOfPinnedArrayElement(SourceChars, 0);

            GCHandle TargetPinnedArray = GCHandle.Alloc(TargetBytes, GCHandleType.Pinned);
            IntPtr TargetPtr = Marshal.UnsafeAddrOfPinnedArrayElement(TargetBytes, 0);
            
            SysUtils.MemCopy(TargetPtr, SrcPtr, SourceChars.Length * sizeof(char));

            SrcPinnedArray.Free();
            TargetPinnedArray.Free();
        }

        public static int ArrayHashCode(Int16[] vals)
        {
            int result = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                result ^= ArrayExtension.DataHash((int)vals[i]);

            }
            return result;
        }
        public static int ArrayHashCode(int[] vals)
        {
            int result = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                result ^= vals[i];

            }
            return result;
        }
        public static int ArrayHashCode(float[] vals)
        {
            int result = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                result ^= ArrayExtension.DataHash(vals[i]);

            }
            return result;
        }
        public static double ArrayHashCode(double[] vals)
        {
            int result = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                result ^= ArrayExtension.DataHash(vals[i]);

            }
            return result;
        }

        static int _SuggestedThreadsCount = 0;
        public static int SuggestedThreadsCount
        {
            get
            {
                if (_SuggestedThreadsCount > 0)
                    return _SuggestedThreadsCount;
                return  Environment.ProcessorCount;
            }
            set
            {
                _SuggestedThreadsCount = value;
            }
        }
        #endregion

        #region MemoryMappedFile stuff
        /// <summary>
        /// array must be non-fixed
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array"></param>
        /// <param name="arraySizeinBytes"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public static bool ArrayWriteMmap<T>(T[] array, long arraySizeinBytes, String mapping) where T : struct
        {
            bool result = false;
            try
            {
                Int64 capacity = arraySizeinBytes;
                using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(mapping, MemoryMappedFileRights.Write))
                {
                    using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(0, capacity, MemoryMappedFileAccess.Write))
                    {
                        WriteArray<T>(accessor, array, (int)arraySizeinBytes);
                    }
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }
        #endregion

        #region File funcs
        public static string FileNameFromPath(string FullPath)
        {
            return Path.GetFileName(FullPath);
        }

        public static string DirectoryFromPath(string FilePath)
        {
            return Path.GetDirectoryName(FilePath);
        }

        /// <summary>
        /// Checks wether there's a valid for reading passed file path
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static bool ReadyForReading(string FilePath)
        {
            return ReadyForReading(FilePath, null);
        }

        public static bool ReadyForReading(string FilePath, object SilentUI)
        {
            int handle;
            handle = FileSystem.FreeFile();
            // If file doesn't exist, given wrong path or access is denied respectively
            if (FileSystem.Dir(FilePath, FileAttribute.Normal) == "")
            {
                if (SilentUI == null)
                {
                    Interaction.MsgBox("File " + FilePath + " doesn't exist.",
                        MsgBoxStyle.Exclamation, "File access error");
                }
                return false;
            }
            // Called from C#, FileOpen throws instead of setting Err, so a failed open is caught.
            bool opened = true;
            try
            {
                FileSystem.FileOpen(handle, FilePath,
                    OpenMode.Binary, OpenAccess.Read,
                    OpenShare.Default, -1);
            }
            catch (Exception)
            {
                opened = false;
            }
            if (!opened)
            {
                if (SilentUI == null)
                {
                    Interaction.MsgBox("Cannot open file " + FilePath + " for reading",
                        MsgBoxStyle.Exclamation, "File access error");
                }
                return false;
            }
            FileSystem.FileClose(handle);
            return true;
        }

        public static bool ReadyForWriting(string FilePath, object SilentUI)
        {
            int handle;
            handle = FileSystem.FreeFile();
            // Called from C#, FileOpen throws instead of setting Err, so a failed open is caught.
            bool opened = true;
            try
            {
                FileSystem.FileOpen(handle, FilePath,
                    OpenMode.Binary, OpenAccess.Write,
                    OpenShare.Default, -1);
            }
            catch (Exception)
            {
                opened = false;
            }
            if (!opened)
            {
                if (SilentUI == null)
                {
                    Interaction.MsgBox(
                        "Cannot open file " + FilePath + " for writing. The file may be missing or read-only.",
                        MsgBoxStyle.Exclamation, "File access error");
                }
                return false;
            }
            FileSystem.FileClose(handle);
            return true;
        }

        static char[] invalidFilenameChars = new char[] { ':', '\\', '/', '!', '*', '?', '"', '<', '>', '|' };
        public static string FileNameError(string name)
        {
            if (name == null || name == "")
            {
                return "empty";
            }
            else if (name.IndexOfAny(SysUtils.invalidFilenameChars) >= 0)
            {
                return "contains one more invalid characters: " + new string(SysUtils.invalidFilenameChars);
            }
            return null;
        }

        public static void RemoveInvalidFileNameChars(ref string Name)
        {
            if (Name == null || Name == "")
            {
                return;
            }
            int index;
            do
            {
                index = Name.IndexOfAny(SysUtils.invalidFilenameChars);
                if (index >= 0)
                    Name = Name.Remove(index, 1);
            }
            while (index >= 0);
        }
        #endregion


        public static string DateForFileName(DateTime time)
        {
            string name = time.Year + "-" + time.Month + "-" + time.Day;
            return name;
        }

        public static string TimeForFileName(DateTime time)
        {
            string name = time.Hour + "_" + time.Minute + "_" + time.Second;
            return name;
        }


        #region StopWatch
        /// <summary>
        /// Has double precision in Microseconds
        /// Uses Windows kernel functions
        /// </summary>
        public class WIFStopWatch
        {
            private double StartTicks;
            private double AccumulatedTicks;
            private double TicksPerSec;

            private double _countdownEndSeconds;
            private bool _Paused;

            [DllImport("KERNEL32")]
            private static extern bool QueryPerformanceCounter(
               ref long X);

            [DllImport("KERNEL32")]
            private static extern bool QueryPerformanceFrequency(
               ref long X);

            long T;

            public string Name { get { return _name; } }
            string _name= "";

#region ctors

            public WIFStopWatch()
            {
                QueryPerformanceFrequency(ref T);
                TicksPerSec = T;
                Restart();
            }

            public WIFStopWatch(string name):this()
            {
                _name = name;
            }
            public WIFStopWatch(string name, WIFStopWatch otherSw) : this()
            {
                _name = name;
                this._Paused = otherSw._Paused;
                this._countdownEndSeconds = otherSw._countdownEndSeconds;
                this.AccumulatedTicks = otherSw.AccumulatedTicks;
                this.StartTicks = otherSw.StartTicks;
                this.T = otherSw.T;
                this.TicksPerSec = otherSw.TicksPerSec;
            }
#endregion

#region Timers
            public double Seconds
            {
                get
                {
                    double ticks;
                    if (Paused)
                        ticks = AccumulatedTicks;
                    else
                    {
                        QueryPerformanceCounter(ref T);
                        ticks = T - StartTicks + AccumulatedTicks;
                    }
                    return ticks / TicksPerSec;
                }
                set
                {
                    AccumulatedTicks = value * TicksPerSec;
                    QueryPerformanceCounter(ref T);
                    StartTicks = T - AccumulatedTicks;
                    // Change state to paused
                    _Paused = true;
                }
            }

            public long Minutes
            {
                get
                {
                    return (long)Math.Round(Seconds / 60);
                }
            }

            public long Microseconds
            {
                get
                {
                    return (long)(1000000 * Seconds);
                }
            }

            public long Milliseconds
            {
                get
                {
                    return MathUtils.Round(Seconds * 1000);
                }
            }


            public TimeSpan TimeSpan
            {
                get
                {
                    return new TimeSpan(0,0,0,0,(int)this.Milliseconds);
                }
            }


            public void Go()
            {
                Paused = false;
            }

            public void Pause()
            {
                Paused = true;
            }
#endregion

            /// <summary>
            /// Allows to freeze the counter for printing out
            /// </summary>
            public bool Paused
            {
                get
                {
                    return _Paused;
                }
                set
                {
                    if (value != _Paused)
                    {
                        if (_Paused)
                        {
                            QueryPerformanceCounter(ref T);
                            StartTicks = T;
                        }
                        else
                        {
                            QueryPerformanceCounter(ref T);
                            AccumulatedTicks += T - StartTicks;
                        }
                        _Paused = value;
                    }
                }
            }

            public void Restart()
            {
                Paused = false;
                AccumulatedTicks = 0;
                QueryPerformanceCounter(ref T);
                StartTicks = T;
            }
            public void Reset()
            {
                Paused = true;
                AccumulatedTicks = 0;
            }

            public double SecondsRemaining
            {
                get
                {
                    return _countdownEndSeconds - Seconds;
                }
                set
                {
                    _countdownEndSeconds = Seconds + value;
                }
            }

            public override string ToString()
            {
                double displSec = this.Seconds;
                long minutes = (long)Math.Floor(displSec / 60);
                displSec -= (minutes * 60);
                if (minutes > 0)
                {
                    return string.Format(" {0,2:##}m {1,4:00.0}s", minutes, displSec);
                }
                else if (displSec >= 1)
                {
                    return string.Format(" {0,5:#0.00}s", displSec);
                }
                else
                {
                    return string.Format(" {0,6:##0.000}ms", 1000*displSec);
                }

            }



            public static double StringToSeconds(string str)
            {
                double ret = 0;

                int i = str.IndexOf('s');
                if (str.Contains("ms"))
                {
                    double.TryParse(str.Substring(0, str.IndexOf("ms")), out ret);
                    ret /= 1000;
                }
                else if (str.Contains("m"))
                {
                    int k = str.IndexOf('m');
                    double minutes, seconds;
                    double.TryParse(str.Substring(0, k), out minutes);
                    double.TryParse(str.Substring(k + 1, i - k - 1), out seconds);
                    ret = minutes  * 60 + seconds;
                }
                else if(str.Contains("s"))
                {
                    double.TryParse(str.Substring(0, i), out ret);
                }
                return ret;
            }

            public void DebugPrint(string Prestr)
            {
                bool b = Paused;
                Paused = true;
                Paused = b;
            }

            public void DebugPrint()
            {
                DebugPrint("");
            }


        }
        #endregion
        #region RAM
        /// <summary>
        /// MB is "official" Mb=1024*1024
        /// </summary>
        public class RAM
        {
            private long _prevSize;
            Process _myProcess;

            public RAM()
            {
                SysUtils.CleanMemoryHeap();

                System.GC.WaitForPendingFinalizers();

                _myProcess = Process.GetCurrentProcess();

                _prevSize = _myProcess.PagedMemorySize64;

                System.GC.GetTotalMemory(false);

            }

            public double AddedMB()
            {
                _myProcess.Refresh();
                SysUtils.CleanMemoryHeap();
                System.GC.WaitForPendingFinalizers();
                long newSize = _myProcess.PagedMemorySize64;
                double added = (newSize - _prevSize) / 1048576.0;
                _prevSize = newSize;
                return added;
            }
            public void PrintAdded(string Label)
            {
                double d = AddedMB();
                int d_rounded = d >= 0 ? (int)(d + 0.5) : (int)(d - 0.5);
                Log.Info(Label + " " + d_rounded + " MB");
            }

            public int MB()
            {
                SysUtils.CleanMemoryHeap();
                System.GC.WaitForPendingFinalizers();
                _myProcess.Refresh();
                double used=_myProcess.PagedMemorySize64 / 1048576.0;
                return used >= 0 ? (int)(used+0.5) : (int)(used-0.5);
            }
            public double MemPhysicalGB()
            {
                _myProcess.Refresh();
                double used = _myProcess.WorkingSet64 / (1024.0 * 1024 * 1024); // Real ram displayed in the task manager
                return used;
            }

            public double MemVirtualGB()
            {
                _myProcess.Refresh();
                double used = _myProcess.VirtualMemorySize64 / (1024.0 * 1024 * 1024);
                return used;
            }

            public double MemPeakVirtualGB()
            {
                _myProcess.Refresh();
                return _myProcess.PeakVirtualMemorySize64 / (1024.0*1024*1024);
            }
}
        #endregion

#region Drawing
        public static Pen Shadow(this Pen pen, Color shadowColor)
        {
            var newPen = (Pen)pen.Clone();
            newPen.Width += ShadowBorder;
            newPen.Brush.Dispose();
            newPen.Brush = new SolidBrush(shadowColor);
            if (newPen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom)
            {
                float factor = pen.Width / (pen.Width + ShadowBorder);
                newPen.DashPattern = newPen.DashPattern.Select(d => d * factor).ToArray<float>();
            }
            return newPen;
        }

        const float ShadowBorder = 2;


        static void DrawShadow(this Graphics graphics, float x1, float y1, float x2, float y2, PenWif pen, ColorWif shadowColor)
        {
            using (var p = pen.ToSystemDrawingPen())
            using (var shadowPen = Shadow(p, shadowColor.ToSystemDrawingColor()))
            {
                graphics.DrawLine(shadowPen, x1, y1, x2, y2);
                graphics.DrawLine(p, x1, y1, x2, y2);
            }
        }

        static void DrawShadow(this Graphics graphics, PenWif pen, ColorWif shadowColor, Vector3 p1, Vector3 p2)
        {
            DrawShadow(graphics, (float)p1.X, (float)p1.Y, (float)p2.X, (float)p2.Y, pen, shadowColor);
        }

        static void DrawShadow(this Graphics graphics, PenWif pen, ColorWif shadowColor, PointF p1, PointF p2)
        {
            DrawShadow(graphics, p1.X, p1.Y, p2.X, p2.Y, pen, shadowColor);
        }

        static void DrawShadow(this Graphics graphics, PenWif pen, ColorWif shadowColor, Point p1, Point p2)
        {
            DrawShadow(graphics, p1.X, p1.Y, p2.X, p2.Y, pen, shadowColor);
        }

        public static void DrawLineWithShadow(Graphics G, Vector3 p1, Vector3 p2, PenWif _pen, ColorWif shadowColor)
        {
            DrawShadow(G, _pen, shadowColor, p1, p2);
        }

        public static void DrawLineWithShadow(Graphics G, Point p1, Point p2, PenWif pen, ColorWif shadowColor)
        {
            DrawShadow(G, pen, shadowColor, p1, p2);
        }

        public static void DrawLineWithShadow(Graphics g, PointF p1, PointF p2, PenWif pen, ColorWif shadowColor)
        {
            DrawShadow(g, pen, shadowColor, p1, p2);
        }

        public static void DrawLineWithShadow(Graphics g, PenWif pen, ColorWif shadowColor, params PointF[] points)
        {
            if (points.Length < 2)
                return;
            using (var p = pen.ToSystemDrawingPen())
            {
                var tmpPen = pen.ShadowPen(null);
                if (shadowColor != null)
                    tmpPen.Color = shadowColor;
                using (var shadowPen = tmpPen.ToSystemDrawingPen())
                {
                    g.DrawLines(shadowPen, points);
                }
                g.DrawLines(p, points);
            }
        }

        public static void DrawLineWithShadow(Graphics g, PenWif pen, ColorWif shadowColor, params Point[] points)
        {
            if (points.Length < 2)
                return;
            using (var p = pen.ToSystemDrawingPen())
            {
                var tmpPen = pen.ShadowPen(null);
                if (shadowColor != null)
                    tmpPen.Color = shadowColor;
                using (var shadowPen = tmpPen.ToSystemDrawingPen())
                {
                    g.DrawLines(shadowPen, points);
                }
                g.DrawLines(p, points);
            }
        }

        public static void DrawPolyLine(Graphics g, PenWif pen, ColorWif shadowColor, bool Closed, params PointF[] points)
        {
            if (points.Length < 2)
                return;

            using (var p = pen.ToSystemDrawingPen())
            {
                if (shadowColor != null)
                {
                    using (var shadowPen = pen.ShadowPen(shadowColor).ToSystemDrawingPen())
                    {
                        if (Closed)
                            g.DrawPolygon(shadowPen, points);
                        else
                            g.DrawLines(shadowPen, points);
                    }
                }
                if (Closed)
                    g.DrawPolygon(p, points);
                else
                    g.DrawLines(p, points);
            }
        }

        public static void DrawEllipseWithShadow(Graphics g, RectangleF rectF, PenWif pen, ColorWif shadowColor)
        {
            using (var p = pen.ToSystemDrawingPen())
            {

                if (shadowColor != null)
                {
                    using (var shadowPen = new Pen(shadowColor.ToSystemDrawingColor(), pen.Width + ShadowBorder))
                    {
                        g.DrawEllipse(shadowPen, rectF);
                    }
                }
                g.DrawEllipse(p, rectF);
            }
        }

        public static void DrawRectangleWithShadow(Graphics G, Rectangle rect, WIF.PenWif pen, WIF.ColorWif shadowColor)
        {
            using (var p = pen.ToSystemDrawingPen())
            {
                if (shadowColor != null)
                {
                    using (var shadowPen = new Pen(shadowColor.ToSystemDrawingColor(), pen.Width + ShadowBorder))
                    {
                        G.DrawRectangle(shadowPen, rect);
                    }
                }
                G.DrawRectangle(p, rect);
            }
        }

        public static void DrawFilledRectangleWithShadow(Graphics G, RectangleF rect, PenWif pen, ColorWif shadowColor)
        {
            using (var p = pen.ToSystemDrawingPen())
            {
                if (shadowColor != null)
                {
                    using (var shadowPen = new Pen(shadowColor.ToSystemDrawingColor(), pen.Width))
                    {
                        RectangleF inflatedRect = new RectangleF(rect.X - 1, rect.Y - 1, rect.Width + 2, rect.Height + 2);
                        G.FillRectangle(shadowPen.Brush, inflatedRect);
                        G.FillRectangle(p.Brush, rect);
                    }
                }
                else
                    G.FillRectangle(p.Brush, rect);
            }

        }

#endregion

       public static double TimeReferenceMeasureSingleThread()
       {
           WIFStopWatch sw;
           WIFStopWatch resSW = new WIFStopWatch();
           resSW.Paused = true;
           double d = 1;
           for (int t = 0; t < 10; t++)
           {
               sw = new WIFStopWatch();
               for (int i = 0; i < 1000; i++)
               {
                   for (int j = 0; j < 100; j++)
                   {
                       d *= 1.1;
                       d += 1.1;
                       d /= 1.1;
                       d += i;
                       d -= j;
                   }
               }
               sw.Pause();
               if (resSW.Seconds < sw.Seconds)
                   resSW = sw;
           }
           return resSW.Seconds;
       }
    }
}
