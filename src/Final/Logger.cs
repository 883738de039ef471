/*
 * Sends log messages to an external logging component reached through reflection on an interop
 * assembly, and optionally to Trace and the debugger output stream. Loading the assembly is
 * attempted only once per process and shared by all instances, while each instance creates its own
 * logger object and caches the reflected Context and File properties and the Log method. If the
 * load fails, messages go only to Trace or debug output when those are switched on. The static
 * helpers either reuse one shared instance or build a new one for each call.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using NinjaTrader.Cbi;
using System.IO;
using System.Diagnostics;

namespace Final
{
    /// <summary>
    /// Logger uses Interop to communicate with Paul Bunyan log server.
    /// You can use Log Watcher to monitor log events in real time.
    /// </summary>

    public class Logger
    {

        static Assembly interopAssembly = null;
        /// <summary>
        /// Set before the attempt, so a failed load is never retried.
        /// </summary>
        static bool loadAttempted = false;
        /// <summary>
        /// Created on first use by log or error and reused after that.
        /// </summary>
        static Logger sharedLogger = null;
        string m_context, m_file, m_component, m_module;
        MethodInfo logMethod = null;
        object pbLogger = null;
        PropertyInfo contextProperty = null;
        PropertyInfo fileProperty = null;
        /// <summary>
        /// Switched on only when a debug.txt file exists in the log folder, and checked only if the
        /// assembly loads.
        /// </summary>
        static bool debugOutput = false;  // out to debug
        public bool logToTrace = false;  // for local testing, out to trace

        [DllImport("kernel32.dll")]
        static extern void OutputDebugString(string lpOutputString);

        // Methods/Properties ---------------------
        // Interop.PaulBunyan.dll is a TLB interop assembly between C# and the Paul Bunyan logging dll


        public Logger(string module, string component, string context)
        {
            m_module = module;
            m_component = component;
            m_context = context;

            if (!loadAttempted)
            {
                loadAttempted = true;
                try
                {
                    interopAssembly = Assembly.LoadFile("C:\\WINDOWS\\system32\\Interop.PaulBunyan.dll");
                    // Skipped when LoadFile throws, so debug output stays off in that case.
                    debugOutput = (new FileInfo(NinjaTrader.Cbi.Core.UserDataDir + "\\log\\debug.txt")).Exists;

                }
                catch (Exception)
                {
                    interopAssembly = null;
                }
            }

            if (interopAssembly != null)
            {
                Type type = interopAssembly.GetType("PaulBunyan.PBLoggerClass");
                if (type != null)
                {
                    // Each instance gets its own logger object with its own module, component and
                    // context.
                    pbLogger = interopAssembly.CreateInstance("PaulBunyan.PBLoggerClass");
                    if (pbLogger != null)
                    {
                        // note - need to do it locale independant, so use System.Type GetProperty

                        PropertyInfo pi = type.GetProperty("Module");
                        pi.SetValue(pbLogger, module, null);
                        pi = type.GetProperty("Component");
                        pi.SetValue(pbLogger, component, null);
                        contextProperty = type.GetProperty("Context");
                        contextProperty.SetValue(pbLogger, context, null);
                        // Only cached here; File is given a value later through the File setter.
                        fileProperty = type.GetProperty("File");
                        // I am explicitly setting the property later...

                        // keep one around for Logging...
                        logMethod = type.GetMethod("Log");
                    }

                 }
            }
        }

        public String Context
        {
            set
            {
                // The local copy is always kept, so trace output shows the latest context even
                // without the external logger.
                if (contextProperty != null && pbLogger != null) // the log actually uses the Pb's Properties
                    contextProperty.SetValue(pbLogger, value, null);
                m_context = value;  // set it persistant here
            }
        }

        public String File
        {
            set
            {
                if (fileProperty != null && pbLogger != null) // the log actually uses the Pb's Properties
                    fileProperty.SetValue(pbLogger, value, null);
                m_file = value;  // set it persistant here
            }
        }

        public void LogMessage(string severity, string msg)
        {
            if (pbLogger != null)
            {
                // The trailing 0 is passed as the Log method's third argument.
                object[] parameters = new object[] { severity, msg, 0 };
                logMethod.Invoke(pbLogger, parameters);
            }
            if (logToTrace)
            {
                // Produces lines such as "LOG:module,component,context,file,Info,message".
                string traceOut = "LOG:{0},{1},{2},{3},{4},{5}";
                Trace.WriteLine(String.Format(traceOut, m_module, m_component, m_context, m_file, severity, msg));
            }

            if (debugOutput)
            {
                OutputDebugString(msg);
            }
        }

        public void LogException(string msg, Exception ex)
        {
            // Writes three entries: the caller's text, the exception's full text and its stack
            // trace.
            LogMessage("Error", String.Format("ERROR: {0}", msg));
            LogMessage("Error", String.Format("ERROR: {0}", ex.ToString()));
            LogMessage("Error", String.Format("ERROR: {0}", ex.StackTrace));
        }

        internal static void LogEntry(string module, string context, string component, string file, string msgType, string msg)
        {
            // A new instance is built per call, so File is set before the message is logged.
            Logger logger = new Logger(module, component, context);
            logger.File = file;
            logger.LogMessage(msgType, msg);
        }

        public static void log(string context, bool logToTrace, string msg, params object[] args)
        {
            if (sharedLogger == null)
                sharedLogger = new Logger("", "", "");

            // Overwriting the shared instance's flag and context means each call's settings remain
            // in effect until the next call.
            sharedLogger.logToTrace = logToTrace;
            sharedLogger.Context = context;
            sharedLogger.LogMessage("Info", String.Format(msg, args));
        }

        public static void error(string context, bool logToTrace, string msg, params object[] args)
        {
            if (sharedLogger == null)
                sharedLogger = new Logger("", "", "");

            sharedLogger.logToTrace = logToTrace;
            sharedLogger.Context = context;
            sharedLogger.LogMessage("Error", String.Format(msg, args));
        }

        public static void logEx(string module, string context, string component, string msgType, string msg)
        {
            Logger logger= new Logger(module,component,context);
            // Unlike LogEntry, no file is set on the new logger.
            logger.LogMessage(msgType, msg);
        }

        public static void LogException(string component, string msg, Exception ex)
        {
            // Each entry goes out with module "Exception" and context "Error".
            logEx("Exception", "Error", component, "Error", String.Format("ERROR: {0}", msg));
            logEx("Exception", "Error", component, "Error", String.Format("ERROR: {0}", ex.ToString()));
            logEx("Exception", "Error", component, "Error", String.Format("ERROR: {0}", ex.StackTrace));
        }






    }  // end of Logger class
	
}
