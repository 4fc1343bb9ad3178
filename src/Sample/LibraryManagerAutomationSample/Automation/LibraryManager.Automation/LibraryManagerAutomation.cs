/*
 * Exposes the library manager's libraries to COM automation as an indexed, countable, enumerable
 * collection. Each public IViInstrumentLibraries member first checks the STAInvoker and, if a
 * thread switch is needed, hands a call back to itself to the invoker. Otherwise it sets an
 * AutomationFlag for the duration and forwards to the matching explicit
 * IInstrumentLibrariesInternal member. Those internal members read libraryManager directly and
 * return each library's AutomationObject, so callers receive library wrappers. Count and
 * enumeration use LibrariesInternal, while lookup by index or name uses Libraries.
 */
using torneTec.Common.Automation;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation class for managing libraries.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IViInstrumentLibraries))]
    public class LibraryManagerAutomation : IViInstrumentLibraries, IInstrumentLibrariesInternal
    {
        private readonly LibraryManager libraryManager;

        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryManagerAutomation"/> class.
        /// </summary>
        /// <param name="libraryManager">The library manager.</param>
        public LibraryManagerAutomation(LibraryManager libraryManager)
        {
            this.libraryManager = libraryManager;
        }

        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        int IViInstrumentLibraries.Count
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<int> staCall = new STAInvoker.STACallWrapper<int>(() => ((IViInstrumentLibraries)this).Count);
                    return m_STAInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    return ((IInstrumentLibrariesInternal)this).Count;
                }
            }
        }

        /// <summary>
        /// Returns True if an element with the specified index or name exists, else returns False.
        /// </summary>
        bool IViInstrumentLibraries.Contains(object Index)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool, object> staCall = new STAInvoker.STACallWrapper<bool, object>(((IViInstrumentLibraries)this).Contains);
                return m_STAInvoker.Call(staCall, Index);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibrariesInternal)this).Contains(Index);
            }
        }

        /// <summary>
        /// Gets an enumerator for for each support.
        /// </summary>
        IEnumerator IViInstrumentLibraries.GetEnumerator()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<IEnumerator> staCall = new STAInvoker.STACallWrapper<IEnumerator>(((IViInstrumentLibraries)this).GetEnumerator);
                return m_STAInvoker.Call(staCall);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibrariesInternal)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Gets the object at the specified index (default parameter).
        /// </summary>
        IViInstrumentLibrary IViInstrumentLibraries.Item(object Index)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<IViInstrumentLibrary, object> staCall = new STAInvoker.STACallWrapper<IViInstrumentLibrary, object>(((IViInstrumentLibraries)this).Item);
                return m_STAInvoker.Call(staCall, Index);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibrariesInternal)this).Item(Index);
            }
        }

        int IInstrumentLibrariesInternal.Count => libraryManager.LibrariesInternal.Count;

        bool IInstrumentLibrariesInternal.Contains(object index)
        {
            try
            {
                // Calls the public Item, so the lookup passes the invoker check again and sets a
                // nested AutomationFlag. An unmatched name yields null and so false, as does an
                // IndexOutOfRangeException. The ArgumentException that Item throws for an
                // unconvertible index, or any other exception, reaches the caller.
                return ((IViInstrumentLibraries)this).Item(index) != null;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        IEnumerator IInstrumentLibrariesInternal.GetEnumerator()
        {
            // The enumerator receives the LibrariesInternal list itself and starts before its
            // first entry, so MoveNext must be called before Current is read.
            return new LibraryManagerAutomationEnumerator(libraryManager.LibrariesInternal);
        }

        IViInstrumentLibrary IInstrumentLibrariesInternal.Item(object index)
        {
            TypeCode indexTypeCode = Convert.GetTypeCode(index);
            // Strings are matched only by name, so "1" looks for a library named "1", not index 1.
            // Every other value, null included, goes to the numeric branch.
            if (TypeCode.String == indexTypeCode)
            {
                string name = (string)index;
                foreach (IInstrumentLibrary instLibrary in libraryManager.Libraries)
                {
                    // Case-sensitive ordinal comparison. With duplicate names, the first matching
                    // library in Libraries wins.
                    if (instLibrary.Name == name)
                    {
                        return instLibrary.AutomationObject;
                    }
                }
            }
            else
            {
                try
                {
                    // ChangeType rounds non-integral numbers, so 2.0 selects index 2. A value
                    // outside the int range raises an OverflowException, which is not caught here.
                    int idx = (int)Convert.ChangeType(index, typeof(int));
                    return libraryManager.Libraries[idx].AutomationObject;
                }
                catch (InvalidCastException)
                {
                    // Null, or an object with no integer conversion, makes ChangeType throw
                    // InvalidCastException. That exception is reported to automation clients as an
                    // ArgumentException.
                    throw new ArgumentException();
                }
            }

            // Reached only when no library has the requested name.
            return null;
        }
    }
}
