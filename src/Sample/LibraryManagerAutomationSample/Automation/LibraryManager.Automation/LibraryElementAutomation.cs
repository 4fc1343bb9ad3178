using torneTec.Common.Automation;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation wrapper for the <see cref="LibraryElement"/> class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IViInstrumentType))]
    public class LibraryElementAutomation : IViInstrumentType, IInstrumentTypeInternal
    {
        /// <summary>
        /// This is the wrapped element. Name and the LibraryElement property both read from it.
        /// </summary>
        private readonly LibraryElement libraryElement;

        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryElementAutomation"/> class.
        /// </summary>
        /// <param name="libraryElement">The library element.</param>
        public LibraryElementAutomation(LibraryElement libraryElement)
        {
            this.libraryElement = libraryElement;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string IViInstrumentType.Name
        {
            get
            {
                // When InvokeRequired is true, the call re-enters this getter through the invoker.
                // Otherwise the read runs under AutomationFlag.
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> staCall = new STAInvoker.STACallWrapper<string>(() => ((IViInstrumentType)this).Name);
                    return m_STAInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    return ((IInstrumentTypeInternal)this).Name;
                }
            }
        }

        /// <summary>
        /// This exposes UniqName, so the name reported here can differ from the DisplayName that
        /// the library's Item(string) matches.
        /// </summary>
        string IInstrumentTypeInternal.Name => libraryElement.UniqName;

        /// <summary>
        /// Get the wrapped <see cref="LibraryElement"/> object.
        /// </summary>
        public LibraryElement LibraryElement => libraryElement;
    }
}
