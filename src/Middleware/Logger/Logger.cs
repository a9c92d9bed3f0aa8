/*
 * Sends every log call through one trace source set to pass all levels, and supplies a listener
 * that filters by its own Level and appends to one text file per day.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Logger
{
    public static class Log
    {
        private static readonly TraceSource m_Source = new TraceSource("Middleware", SourceLevels.All);

        public static readonly TraceListenerCollection Listeners = m_Source.Listeners;

        public static void Information(string format, params object[] args) => m_Source.TraceEvent(TraceEventType.Information, 0, format, args);

        public static void Warning(string format, params object[] args) => m_Source.TraceEvent(TraceEventType.Warning, 0, format, args);

        public static void Error(string format, params object[] args) => m_Source.TraceEvent(TraceEventType.Error, 0, format, args);

        public static void Critical(string format, params object[] args) => m_Source.TraceEvent(TraceEventType.Critical, 0, format, args);
    }

    public class FileTraceListener : TraceListener
    {
        private string m_FileNameFormat;

        public SourceLevels Level { get; set; }
        public string LogFolderPath { get; set; }

        public FileTraceListener(string name, string fileNameFormat) : base(name)
        {
            m_FileNameFormat = fileNameFormat;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Level is a SourceLevels mask and eventType is a single bit. With
            // SourceLevels.Information (15), Warning (4) passes and Verbose (16) is dropped. The
            // default Level of zero drops everything.
            if (((int)Level & (int)eventType) != 0)
            {
                WriteLine(DateTime.Now + " " + eventType + ": " + string.Format(format, args));
            }
        }

        public override void Write(string message)
        {
            // LogFolderPath must be set before the first write. The folder is created on every
            // write, so a folder removed at runtime is made again. The file name puts the day's
            // date, as eight digits, in place {0} of the format.
            Directory.CreateDirectory(LogFolderPath);
            File.AppendAllText(Path.Combine(LogFolderPath, string.Format(m_FileNameFormat, DateTime.Now.ToString("yyyyMMdd"))), message);
        }

        public override void WriteLine(string message) => Write(message + Environment.NewLine);
    }
}
