using torneTec.Common.Automation;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation wrapper for the <see cref="InstrumentLibrary"/> class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IViInstrumentLibrary))]
    public class InstrumentLibraryAutomation : IViInstrumentLibrary, IInstrumentLibraryInternal
    {
        /// <summary>
        /// The wrapper keeps a reference and never copies, so every read reflects the library's
        /// current list.
        /// </summary>
        private readonly InstrumentLibrary instrumentLibrary;

        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentLibraryAutomation"/> class.
        /// </summary>
        /// <param name="instrumentLibrary">The instrument library.</param>
        public InstrumentLibraryAutomation(InstrumentLibrary instrumentLibrary)
        {
            this.instrumentLibrary = instrumentLibrary;
        }

        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        int IViInstrumentLibrary.Count
        {
            get
            {
                // Every public member follows the same pattern. If InvokeRequired is true, the
                // call is routed through the invoker and re-enters the same member. Otherwise the
                // internal implementation runs inside an AutomationFlag scope.
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<int> staCall = new STAInvoker.STACallWrapper<int>(() => ((IViInstrumentLibrary)this).Count);
                    return m_STAInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    return ((IInstrumentLibraryInternal)this).Count;
                }
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string IViInstrumentLibrary.Name
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> staCall = new STAInvoker.STACallWrapper<string>(() => ((IViInstrumentLibrary)this).Name);
                    return m_STAInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    return ((IInstrumentLibraryInternal)this).Name;
                }
            }
        }

        /// <summary>
        /// Returns True if an element with the specified index or name exists, else returns False.
        /// </summary>
        bool IViInstrumentLibrary.Contains(object Index)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The method group is wrapped, and Index is passed to the invoker as the argument.
                STAInvoker.STACallWrapper<bool, object> staCall = new STAInvoker.STACallWrapper<bool, object>(((IViInstrumentLibrary)this).Contains);
                return m_STAInvoker.Call(staCall, Index);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibraryInternal)this).Contains(Index);
            }
        }

        /// <summary>
        /// Gets an enumerator for for each support.
        /// </summary>
        IEnumerator IViInstrumentLibrary.GetEnumerator()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The enumerator is created here, but its own members check the invoker again on
                // every call.
                STAInvoker.STACallWrapper<IEnumerator> staCall = new STAInvoker.STACallWrapper<IEnumerator>(((IViInstrumentLibrary)this).GetEnumerator);
                return m_STAInvoker.Call(staCall);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibraryInternal)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Gets the object at the specified index (default parameter).
        /// </summary>
        IViInstrumentType IViInstrumentLibrary.Item(object Index)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<IViInstrumentType, object> staCall = new STAInvoker.STACallWrapper<IViInstrumentType, object>(((IViInstrumentLibrary)this).Item);
                return m_STAInvoker.Call(staCall, Index);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                return ((IInstrumentLibraryInternal)this).Item(Index);
            }
        }

        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        int IInstrumentLibraryInternal.Count => instrumentLibrary.LibraryElementList.Count;

        /// <summary>
        /// Gets the name.
        /// </summary>
        string IInstrumentLibraryInternal.Name => instrumentLibrary.Name;

        /// <summary>
        /// Returns True if an element with the specified index or name exists, else returns False.
        /// </summary>
        bool IInstrumentLibraryInternal.Contains(object index)
        {
            // This goes back through the public Item, so the invoker check and AutomationFlag
            // apply again, nested inside the caller's. An unknown name yields null, which gives
            // false. An index outside the list makes List's indexer throw
            // ArgumentOutOfRangeException, which also gives false. Any other exception, such as
            // ArgumentException for an unconvertible key, propagates.
            try
            {
                return ((IViInstrumentLibrary)this).Item(index) != null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets an enumerator for for each support.
        /// </summary>
        IEnumerator IInstrumentLibraryInternal.GetEnumerator()
        {
            return new InstrumentLibraryAutomationEnumerator(instrumentLibrary.LibraryElementList);
        }

        /// <summary>
        /// Gets the object at the specified index (default parameter).
        /// </summary>
        IViInstrumentType IInstrumentLibraryInternal.Item(object index)
        {
            IViInstrumentType element = null;
            // A string key is looked up by name. Any other key, including null, is converted to an
            // int position.
            TypeCode indexTypeCode = Convert.GetTypeCode(index);
            if (TypeCode.String == indexTypeCode)
            {
                string name = (string)index;
                // The first element whose DisplayName matches wins. If nothing matches, null is
                // returned. The lookup uses DisplayName, not the UniqName that an element's Name
                // property reports.
                foreach (ILibraryElement libraryElement in instrumentLibrary.LibraryElementList)
                {
                    // Every element in the list must implement IInstrumentAttributes. Otherwise
                    // this cast throws InvalidCastException, which is not caught here.
                    IInstrumentAttributes instrumentAttributes = (IInstrumentAttributes)libraryElement;
                    if (instrumentAttributes.DisplayName == name)
                    {
                        element = libraryElement.AutomationObject;
                        break;
                    }
                }
            }
            else
            {
                try
                {
                    // Floating-point keys are rounded to the nearest even integer, so 2.5 selects
                    // 2 and 3.5 selects 4. A null key throws InvalidCastException and becomes
                    // ArgumentException. OverflowException is not caught here.
                    int idx = (int)Convert.ChangeType(index, typeof(int));
                    element = instrumentLibrary.LibraryElementList[idx].AutomationObject;
                }
                catch (InvalidCastException)
                {
                    // Only InvalidCastException is mapped to ArgumentException.
                    throw new ArgumentException();
                }
            }

            return element;
        }
    }
}
