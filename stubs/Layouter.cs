// Stand-in for the host application's layouter: the instrument manager with its container window, the
// instrument lists, the stream of serialized instruments, the deserialization binder and the creation events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using torneTec.Common.UndoService;
using torneTec.Visualization.Instruments;

namespace torneTec.Visualization.Layouter
{
    public interface IInstrumentManager
    {
    }

    public interface IInstrumentContainerSite
    {
        void InstrumentCreationCompleted(IInstrumentCore instrument);

        void InstrumentCreationCompleted(List<InstrumentCore> instruments);

        void InstrumentCreationCompleted();
    }

    /// <summary>
    /// Holds the instruments of a layout.
    /// </summary>
    public class InstrumentManager : IInstrumentManager, IInstrumentContainerSite
    {
        public List<InstrumentCore> Instruments { get; } = new List<InstrumentCore>();

        public List<UndoCommand> UndoStack { get; } = new List<UndoCommand>();

        public bool AllowWindowLayering { get; set; } = true;

        public ContainerWindow ContainerWindow { get; } = new ContainerWindow();

        public void ConnectToLibrary(object libraryElement, bool isCustom)
        {
        }

        public void DisconnectFromLibrary(object libraryElement)
        {
        }

        public UndoCommand StartUndoStack(string description)
        {
            var command = new UndoCommand();
            UndoStack.Add(command);
            return command;
        }

        /// <summary>
        /// Adds the deserialized instruments to the layout; the flags are the host's options, which the stand-in does not use.
        /// </summary>
        public void DeserializeList(List<InstrumentCore> instruments, ref MultiAccessStream stream, bool option1, bool option2, bool option3, bool option4)
        {
            Instruments.AddRange(instruments);
        }

        public void ApplyWindowLayering(Rectangle area)
        {
        }

        public void FireInstrumentCreated(InstrumentCore instrument, bool isPasted, bool setFocus, bool option)
        {
            Instruments.Add(instrument);
        }

        void IInstrumentContainerSite.InstrumentCreationCompleted(IInstrumentCore instrument)
        {
        }

        void IInstrumentContainerSite.InstrumentCreationCompleted(List<InstrumentCore> instruments)
        {
        }

        void IInstrumentContainerSite.InstrumentCreationCompleted()
        {
        }
    }

    public class ContainerWindow
    {
        public TransparentWindow TransparentWindow { get; } = new TransparentWindow();

        public IntPtr WindowHandle => IntPtr.Zero;

        public void Refresh()
        {
        }
    }

    public class TransparentWindow
    {
        public bool AllowInvalidate { get; set; } = true;
    }

    public interface IInstrumentList : IEnumerable
    {
    }

    [Serializable]
    public class InstrumentList : List<InstrumentCore>, IInstrumentList
    {
        public InstrumentList()
        {
        }

        public InstrumentList(IEnumerable<InstrumentCore> instruments) : base(instruments)
        {
        }
    }

    public interface ISelectionList
    {
        int Count { get; }

        Rectangle Position { get; }

        object GetItem(int index);

        InstrumentCore[] ToArray();
    }

    [Serializable]
    public class SelectionList : InstrumentList, ISelectionList
    {
        public Rectangle Position => this.GetPosition();

        public IInstrumentList ByZOrder => this;

        public object GetItem(int index)
        {
            return this[index];
        }
    }

    [Serializable]
    public class MultiAccessStream : MemoryStream
    {
    }

    /// <summary>
    /// Binds a serialized type to the type of that name in the loaded assembly of that name, whatever its version.
    /// </summary>
    public class InstrumentDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            string name = new AssemblyName(assemblyName).Name;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            return assembly?.GetType(typeName);
        }
    }

    public interface IInstrumentCreateEventArgs
    {
        object CreatedInstrument { get; set; }

        Type InstrumentType { get; }

        Rectangle Position { get; }

        object ParentInstrument { get; }
    }

    public delegate void InstrumentCreateEventHandler(IInstrumentCreateEventArgs e);

    /// <summary>
    /// Undo record of an instrument created in an instrument manager.
    /// </summary>
    public class InstrumentCreateObject
    {
        public InstrumentCreateObject(InstrumentManager manager, InstrumentCore instrument)
        {
            Instrument = instrument;
        }

        public InstrumentCore Instrument { get; }
    }
}
