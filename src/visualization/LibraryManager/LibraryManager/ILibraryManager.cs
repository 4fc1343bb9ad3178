using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using torneTec.Common.ServiceProviderInterfaces;

using torneTec.Visualization.Automation;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// An element of an instrument library: one instrument type or custom instrument.
    /// </summary>
    public interface ILibraryElement
    {
        string Name { get; }

        string DisplayName { get; }

        IViInstrumentType AutomationObject { get; }
    }

    /// <summary>
    /// An element of the custom instrument library.
    /// </summary>
    public interface ICustomLibraryElement : ILibraryElement
    {
    }

    /// <summary>
    /// An instrument library, loaded from an ILB file.
    /// </summary>
    public interface IInstrumentLibrary
    {
        string Name { get; }

        ILibraryElement[] LibraryElements { get; }

        IViInstrumentLibrary AutomationObject { get; }
    }

    /// <summary>
    /// Defines the interface for adding custom libraries to instrument manager.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomInstrumentLibrary : IInstrumentLibrary
    {
        /// <summary>
        /// Adds a new element to the custom instrument library.
        /// </summary>
        /// <param name="instruments">The instruments.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="icon">The icon.</param>
        /// <returns>The new instance of <see cref="ICustomLibraryElement"/> with the parameters taken from the
        /// provided instrument. 
        /// <para>Do not access the members but use the instance as singature for adding as visual instrument.</para></returns>
        ICustomLibraryElement Add(IInstrumentCore[] instruments, string displayName, object icon);
    }


    /// <summary>
    /// <c>ILibraryManager</c> declares basic functions accessible via client interface and 
    /// is responsible for managing the available libraries.
    /// </summary>
    [ComVisible(true)]
    [Guid("BF240AD1-9CD9-4340-A7A6-07871CF64083")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILibraryManager : IClientComponent
    {
        /// <summary>
        /// This interface is declared through IUnknown with a fixed GUID, so COM clients bind by
        /// vtable slot. Reordering or removing these members, or changing the GUID, breaks them.
        /// </summary>
        void Initialize(string pathToIlbFiles, ISpServiceProvider serviceProvider);
        IInstrumentLibrary[] Libraries
        {
            get;
        }
    }
}
