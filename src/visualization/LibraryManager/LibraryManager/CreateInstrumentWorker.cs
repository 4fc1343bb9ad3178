/*
 * Batches instrument-creation requests so that several can be created in one pass while the
 * container window's redraw is suspended. AddInstrument queues each request in a shared static
 * list and starts a background thread if none is running. That thread waits until no new requests
 * arrive between two 1 ms polls. It then posts the list back through a captured synchronization
 * context, where post creates every queued instrument and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;


using torneTec.Common.ServiceProviderInterfaces;

using torneTec.Visualization.Layouter;
using torneTec.Visualization.Automation;

using torneTec.Common.Interop.Win32Native;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Static holder for the service provider, read and written through ServiceProvider.
    /// </summary>
    internal static class ServiceProviderAccess
    {
        static ISpServiceProvider m_spServiceProvider = null;
        public static ISpServiceProvider ServiceProvider
        {
            get { return m_spServiceProvider; }
            set { m_spServiceProvider = value; }
        }
    }

    /// <summary>
    /// One pending request, holding the arguments later passed unchanged to
    /// LibraryElement.CreateInstrument.
    /// </summary>
    public struct CreateInstrumentStore
    {
        public LibraryElement le;
        public object container;
        public Rectangle rect;
        public object createParent;
    }

    internal delegate object CreateInstrumentDelegate(object container, Rectangle rectPos, object createParent);

    internal static class CreateInstrumentWorker
    {
        public static void AddInstrument(LibraryElement le, object container, Rectangle rect, object createParent)
        {
            CreateInstrumentStore createInstStore = new CreateInstrumentStore();
            createInstStore.le = le;
            createInstStore.container = container;
            createInstStore.rect = rect;
            createInstStore.createParent = createParent;

            Worker.m_CreateList.Add(createInstStore);
            Worker.Start();

        }
    }

    public static class Worker
    {
        public static List<CreateInstrumentStore> m_CreateList = new List<CreateInstrumentStore>();
        static volatile bool _shouldStop;
        static Thread workerThread = null;
        /// <summary>
        /// Captures the SynchronizationContext current on the thread that first uses Worker, so
        /// post runs there rather than on the worker thread.
        /// </summary>
        static AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

        public static void Start()
        {
            // A single polling thread serves all requests queued while it runs; it resets this
            // field when it finishes.
            if (workerThread == null)
            {
                workerThread = new Thread(DoWork);
                workerThread.Start();
            }
        }

        private static void DoWork()
        {
            int oldCount = m_CreateList.Count;
            bool loop = true;
            do
            {
                Thread.Sleep(1);
                // Stops once a 1 ms sleep passes with no new request. Example: if the count goes 1
                // to 3, polling continues; the next check sees 3 to 3, ends, and one post handles
                // all three.
                if ((m_CreateList.Count - oldCount) == 0)
                    loop = false;

                oldCount = m_CreateList.Count;
            }
            while (loop == true);

            // Passes the shared list itself rather than a copy, so requests added before post runs
            // are created too.
            asyncOp.Post(post, m_CreateList);
            workerThread = null;
        }

        private static void post(object o)
        {
            // an earlier post has already created and cleared what this worker saw queued
            if (m_CreateList.Count == 0)
                return;

            // save the current cursor indicator
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            long ticks = DateTime.Now.Ticks;

            // Treats the first request's container as the InstrumentManager for the whole batch;
            // the cast throws if it is another type.
            InstrumentManager insManager = (InstrumentManager)m_CreateList[0].container;
            insManager.AllowWindowLayering = false;
            insManager.ContainerWindow.TransparentWindow.AllowInvalidate = false;

            IntPtr h = insManager.ContainerWindow.WindowHandle;
            // wParam 0 suspends painting of the container window until the matching call below
            // passes 1.
            User32.SendMessage(h, (int)WindowsMessages.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);  //locking set redraw of window, use this with this hack only

            List<CreateInstrumentStore> createList = (List<CreateInstrumentStore>)o;
            foreach (CreateInstrumentStore cep in createList)
                cep.le.CreateInstrument(cep.container, cep.rect, cep.createParent);

            // cleanup    
            m_CreateList.Clear();

            insManager.ContainerWindow.TransparentWindow.AllowInvalidate = true;

            User32.SendMessage(h, (int)WindowsMessages.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);   //unlocking set redraw of window                        

            insManager.AllowWindowLayering = true;
            // Layering was turned off during creation, so it is reapplied to this fixed area
            // before the final refresh.
            insManager.ApplyWindowLayering(new Rectangle(0, 0, 1000, 900));
            insManager.ContainerWindow.Refresh();

            long etime = DateTime.Now.Ticks - ticks;

            // restore the last cursor indicator
            Cursor.Current = oldCursor;

            // Elapsed creation time, converted from ticks, goes to the trace output.
            double seconds = TimeSpan.FromTicks(etime).TotalSeconds;
            Trace.WriteLine("Needed: " + seconds + " seconds");
        }

        public static void RequestStop()
        {
            _shouldStop = true;
        }

    }
}
