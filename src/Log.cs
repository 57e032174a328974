using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;

namespace Zalvevex.WIF
{
    /// <summary>
    /// The library's log, written through log4net; the host configures the appenders.
    /// </summary>
    public static class Log
    {
        public enum LogLevel { Off = 0, Warning = 1, Info = 2 }

        static readonly ILog _log = LogManager.GetLogger(typeof(Log));
        static readonly Dictionary<string, Stopwatch> _timers = new Dictionary<string, Stopwatch>();

        /// <summary>
        /// Messages above this level are dropped; Off drops all.
        /// </summary>
        public static volatile LogLevel Level = LogLevel.Info;

        public static void Info(string message)
        {
            if (Level >= LogLevel.Info)
                _log.Info(message);
        }

        public static void Warning(string message)
        {
            if (Level >= LogLevel.Warning)
                _log.Warn(message);
        }

        /// <summary>
        /// Starts the timer called name; TimerLeave with the same name logs the time since.
        /// </summary>
        public static void TimerEnter(string name, string text)
        {
            lock (_timers)
                _timers[name] = Stopwatch.StartNew();
            Info("Enter " + name + " " + text);
        }

        public static void TimerLeave(string name, string text)
        {
            Stopwatch stopwatch;
            lock (_timers)
            {
                if (_timers.TryGetValue(name, out stopwatch))
                    _timers.Remove(name);
            }
            string elapsed = (stopwatch == null) ? "not entered" : stopwatch.Elapsed.TotalSeconds.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " s";
            Info("Leave " + name + " " + text + " " + elapsed);
        }
    }
}
