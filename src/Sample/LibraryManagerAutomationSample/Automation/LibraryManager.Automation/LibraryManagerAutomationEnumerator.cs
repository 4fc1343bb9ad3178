using torneTec.Common.Automation;
using System.Collections;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation wrapper enumerator for the <see cref="LibraryManagerAutomation"/> class.
    /// </summary>
    public class LibraryManagerAutomationEnumerator : IEnumerator
    {
        /// <summary>
        /// This is the manager's list itself, not a copy. Items are read by position, so changes
        /// made during a loop are visible.
        /// </summary>
        private readonly List<IInstrumentLibrary> instrumentLibraryList;
        private readonly STAInvoker staInvoker = new STAInvoker();
        /// <summary>
        /// The value -1 means "before the first library". Current is valid only after MoveNext has
        /// returned true.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryManagerAutomationEnumerator"/> class.
        /// </summary>
        /// <param name="instrumentLibraryList">The instrument library list.</param>
        public LibraryManagerAutomationEnumerator(List<IInstrumentLibrary> instrumentLibraryList)
        {
            this.instrumentLibraryList = instrumentLibraryList;
        }

        /// <summary>
        /// Gets the current enumerator item.
        /// </summary>
        public object Current
        {
            get
            {
                if (staInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<object> staCall = new STAInvoker.STACallWrapper<object>(() => Current);
                    return staInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    // Reading before the first MoveNext or after the end makes the list indexer
                    // throw.
                    return instrumentLibraryList[currentIndex].AutomationObject;
                }
            }
        }

        /// <summary>
        /// Moves the enumerator object.
        /// </summary>
        /// <returns><see langword="true"/> if the enumerator was moved else <see langword="false"/>.</returns>
        public bool MoveNext()
        {
            if (staInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool> staCall = new STAInvoker.STACallWrapper<bool>(MoveNext);
                return staInvoker.Call(staCall);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                // The index is incremented unconditionally. After it passes Count, every later
                // call keeps returning false.
                currentIndex += 1;
                return currentIndex < instrumentLibraryList.Count;
            }
        }

        /// <summary>
        /// Resets the enumerator object.
        /// </summary>
        public void Reset()
        {
            if (staInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid staCall = new STAInvoker.STACallWrapperVoid(Reset);
                staInvoker.Call(staCall);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                // After a reset, the next MoveNext returns the library at position 0 again.
                currentIndex = -1;
            }
        }
    }
}
