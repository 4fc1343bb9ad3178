using torneTec.Common.Automation;
using System.Collections;
using System.Collections.Generic;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation wrapper enumerator for the <see cref="InstrumentLibraryAutomation"/> class.
    /// </summary>
    public class InstrumentLibraryAutomationEnumerator : IEnumerator
    {
        /// <summary>
        /// This is the library's own list, not a snapshot. Elements are read by position, so
        /// additions or removals during a loop shift what Current returns.
        /// </summary>
        private readonly List<ILibraryElement> libraryElementList;
        private readonly STAInvoker staInvoker = new STAInvoker();
        /// <summary>
        /// The value -1 means "before the first element". Current is only valid after MoveNext has
        /// returned true.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentLibraryAutomationEnumerator"/> class.
        /// </summary>
        /// <param name="libraryElementList">The library element list.</param>
        public InstrumentLibraryAutomationEnumerator(List<ILibraryElement> libraryElementList)
        {
            this.libraryElementList = libraryElementList;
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
                    return staInvoker.Call<object>(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    // Reading Current before the first MoveNext, or after MoveNext has returned
                    // false, makes the list indexer throw.
                    return libraryElementList[currentIndex].AutomationObject;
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
                return (staInvoker.Call(staCall));
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                // The index keeps increasing on every call, even past the end. Once it reaches
                // Count, all later calls return false.
                currentIndex += 1;
                return currentIndex < libraryElementList.Count;
            }
        }

        /// <summary>
        /// Resets the enumeration.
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
                // Resetting to -1 makes the next MoveNext start again at position 0.
                currentIndex = -1;
            }
        }
    }
}
