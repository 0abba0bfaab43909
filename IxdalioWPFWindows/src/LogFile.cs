/*
 * A static log writer. Setup creates the log file once, emptying any earlier content, and each
 * LogLine call then opens it for append, writes time-stamped lines and closes it. When Setup
 * failed or was never called, _logFile is null and all logging does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Ixdalio.WPF.Windows
{
    public class LogFile
    {
        static FileInfo _logFile;

        public static void Setup(String filePath)
        {
            bool success = false;
            try
            {
                // Any failure here, such as a bare file name with no directory part or no write
                // access, is swallowed and leaves logging off.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                _logFile = new FileInfo(filePath);
                StreamWriter strm = _logFile.CreateText();
                strm.Close();
                success = true;
            }
            catch
            {
            }

            if (!success)
            {
                _logFile = null;
            }
        }

        public static void LogLine(String line)
        {
            if (_logFile != null)
            {
                // FileShare.ReadWrite lets the file stay open elsewhere, for example in a viewer,
                // while a line is appended.
                using (FileStream file = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter strm = new StreamWriter(file);
                    String text = String.Format("{0} : {1}", DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"), line);
                    strm.WriteLine(text);
                    strm.Close();
                }
            }
        }

        public static void LogLine(String function, String line)
        {
            LogLine(String.Format("{0} {1}", function, line));
        }

        public static void LogLine(String function, String text, Exception e)
        {
            if (_logFile != null)
            {
                using (FileStream file = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter strm = new StreamWriter(file);
                    strm.WriteLine(String.Format("{0} : {1} {2} - {3}", DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"), function, text, e.Message));

                    // With no inner exception, the outer stack trace is written. Otherwise each
                    // inner message is indented two spaces per level and only the innermost stack
                    // is written. Example: e wrapping A wrapping B gives '  Inner Exception: A', '
                    // Inner Exception: B', then '    Call Stack: ' with B's trace.
                    Exception inner = e.InnerException;
                    int depth = 0;
                    if (e.TargetSite != null)
                    {
                        strm.WriteLine(String.Format("Method Name: {0}", e.TargetSite.Name));
                    }

                    if (inner == null)
                    {
                        strm.WriteLine(String.Format("Call Stack: {0}", e.StackTrace));
                    }
                    else
                    {
                        while (inner != null)
                        {
                            depth++;
                            StringBuilder spaces = new StringBuilder();
                            spaces.Append(' ', depth * 2);
                            strm.WriteLine(String.Format("{0}Inner Exception: {1}", spaces.ToString(), inner.Message));
                            Exception prev = inner;
                            inner = inner.InnerException;
                            if (inner == null)
                            {
                                strm.WriteLine(String.Format("{0}Call Stack: {1}", spaces.ToString(), prev.StackTrace));
                            }
                        }
                    }
                    strm.Close();
                }
            }
        }

    }
}
