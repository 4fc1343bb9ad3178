// Stand-in for the host application's undo service, diagnostics, messages and Win32 interop
// (there is no user32 on this runtime: SendMessage does nothing).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace torneTec.Common.UndoService
{
    /// <summary>
    /// The undo records of one command.
    /// </summary>
    public class UndoCommand : List<object>
    {
        public void StopRecording()
        {
        }
    }
}

namespace torneTec.Diagnostics
{
    public class Logger
    {
        public static Logger Instance { get; } = new Logger();

        public IDisposable TimedTraceInfo(string message)
        {
            Trace.TraceInformation(message);
            return new TimedTrace(message);
        }

        public void TraceWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        private sealed class TimedTrace : IDisposable
        {
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            private readonly string message;

            public TimedTrace(string message)
            {
                this.message = message;
            }

            public void Dispose()
            {
                Trace.TraceInformation(message + " took " + stopwatch.ElapsedMilliseconds + " ms");
            }
        }
    }
}

namespace torneTec.Visualization.Messages
{
    public class MessageHandlerAccess
    {
        public static MessageHandlerAccess Instance { get; } = new MessageHandlerAccess();

        public List<object> Messages { get; } = new List<object>();

        public void SubmitMessage(object message)
        {
            Messages.Add(message);
        }
    }

    public class ErrorInstrumentCreation
    {
    }
}

namespace torneTec.Common.Interop.Win32Native
{
    public enum WindowsMessages
    {
        WM_SETREDRAW = 0x000B
    }

    public static class User32
    {
        /// <summary>
        /// Sends nothing and always returns zero in this stub, unlike Win32 SendMessage, which
        /// passes the message to the window's procedure and returns its result, so a WM_SETREDRAW
        /// sent here leaves redrawing unchanged.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }
    }
}
