/*
 * Creates a single writer on first request and points both Console.Out and Console.Error at it.
 * Every string written to it goes to the debugger's log, and text is dropped while no debugger is
 * logging.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace AlveFen.FFrx.Diagnostics
{
    /// <summary>
    /// Hands the console output of a program without console (a window application) to the attached debugger
    /// </summary>
    public sealed class DebuggerOutput : TextWriter
    {
        private static DebuggerOutput instance;

        private DebuggerOutput()
        {
        }

        public override Encoding Encoding => Encoding.Unicode;

        public static DebuggerOutput GetInstance()
        {
            if (instance == null)
            {
                instance = new DebuggerOutput();
                Console.SetOut(instance);
                Console.SetError(instance);
            }
            return instance;
        }

        public override void Write(char value)
        {
            // Single characters go through the string overload, so each character becomes its own
            // log call.
            Write(value.ToString());
        }

        public override void Write(string value)
        {
            if (Debugger.IsLogging())
                Debugger.Log(0, null, value);
        }
    }
}
