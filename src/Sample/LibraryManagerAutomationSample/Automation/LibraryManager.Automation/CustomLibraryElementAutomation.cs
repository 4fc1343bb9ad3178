/*
 * Exposes a custom library element to COM automation as an IViCustomInstrumentType, adding Delete
 * to what the base wrapper offers. Each public member checks its STAInvoker. When a thread switch
 * is needed, it hands a call back to itself to the invoker; otherwise it sets an AutomationFlag
 * for the call and runs the internal implementation. Delete proceeds only for elements whose owner
 * library is named "Custom Instruments", and then asks that owner to raise its delete
 * notification.
 */
using torneTec.Common.Automation;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using System;
using System.Runtime.InteropServices;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an automation wrapper for the <see cref="CustomLibraryElement"/> class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IViCustomInstrumentType))]
    public class CustomLibraryElementAutomation : LibraryElementAutomation, IViCustomInstrumentType, ICustomInstrumentTypeInternal
    {
        /// <summary>
        /// The base class keeps this object only as a private LibraryElement, so the typed
        /// reference is stored again for Delete, which needs the custom element's owner.
        /// </summary>
        private readonly CustomLibraryElement customLibraryElement;

        /// <summary>
        /// Each wrapper has its own invoker. It is consulted before every public member does its
        /// work.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLibraryElementAutomation"/> class.
        /// </summary>
        /// <param name="customLibraryElement">The custom library element.</param>
        public CustomLibraryElementAutomation(CustomLibraryElement customLibraryElement)
            : base(customLibraryElement)
        {
            this.customLibraryElement = customLibraryElement;
        }

        /// <summary>
        /// Gets the custom instrument's name.
        /// </summary>
        string IViCustomInstrumentType.Name
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The lambda calls this getter again through the public interface rather than
                    // the internal Name, so the AutomationFlag is set on whichever thread the
                    // invoker runs it on.
                    STAInvoker.STACallWrapper<string> staCall = new STAInvoker.STACallWrapper<string>(() => ((IViCustomInstrumentType)this).Name);
                    return m_STAInvoker.Call(staCall);
                }
                else
                {
                    using AutomationFlag automationFlag = new(true);
                    // Resolves to the base class's explicit internal Name, which returns the
                    // element's UniqName.
                    return ((IInstrumentTypeInternal)this).Name;
                }
            }
        }


        /// <summary>
        /// Deletes the custom instruments.
        /// </summary>
        void IViCustomInstrumentType.Delete()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid staCall = new STAInvoker.STACallWrapperVoid(((IViCustomInstrumentType)this).Delete);
                m_STAInvoker.Call(staCall);
            }
            else
            {
                using AutomationFlag automationFlag = new(true);
                ((ICustomInstrumentTypeInternal)this).Delete();
            }
        }

        /// <summary>
        /// Deletes the custom instrument.
        /// </summary>
        void ICustomInstrumentTypeInternal.Delete()
        {
            InstrumentLibrary parentLibrary = customLibraryElement.Owner;

            // The literal must match the name CustomInstrumentLibrary gives itself in its
            // constructor. An element with no owner, or from any other library, throws below.
            if (parentLibrary != null && parentLibrary.Name == "Custom Instruments")
            {
                customLibraryElement.Owner.OnDeleteCustomInstrument(customLibraryElement);
            }
            else
            {
                throw new InvalidOperationException("Only instruments from the Custom Instruments library can be deleted.");
            }
        }
    }
}
