/*
 * Both Log overloads build a kind and a message and pass them to Write, and every line carries the
 * module name from the most recent Set call.
 */
using System;

namespace REX.Common
{
    /// <summary>Writes each line to the error output, with the module that Set named.</summary>
    public static class REXLogger
    {
        public enum Level { ERROR }
        public enum LogCategory { CRITICAL }

        static string Module = "";

        public static void Set(string Module)
        {
            REXLogger.Module = Module;
        }

        public static void Log(Level Level, string Message, LogCategory Category)
        {
            Write(Level + " " + Category, Message);
        }

        public static void Log(Level Level, string Message, Exception Ex)
        {
            Write(Level.ToString(), Message + " " + Ex.Message);
        }

        static void Write(string Kind, string Message)
        {
            // With no module set, Log(ERROR, "x", CRITICAL) prints "REX ERROR CRITICAL: x".
            Console.Error.WriteLine("REX " + Kind + (Module == "" ? "" : " [" + Module + "]") + ": " + Message);
        }
    }
}
