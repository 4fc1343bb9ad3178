// Stand-in for the host application's automation plumbing: the COM automation interfaces, and the
// STAInvoker that runs a call on the thread that created it, through that thread's SynchronizationContext.
using System;
using System.Collections;
using System.Threading;

namespace torneTec.Visualization.Automation
{
    public interface IViInstrumentType
    {
        string Name { get; }
    }

    public interface IViCustomInstrumentType
    {
        string Name { get; }

        void Delete();
    }

    public interface IViInstrumentLibrary
    {
        int Count { get; }

        string Name { get; }

        bool Contains(object Index);

        IEnumerator GetEnumerator();

        IViInstrumentType Item(object Index);
    }

    public interface IViInstrumentLibraries
    {
        int Count { get; }

        bool Contains(object Index);

        IEnumerator GetEnumerator();

        IViInstrumentLibrary Item(object Index);
    }
}

namespace torneTec.Visualization.Automation.Internal
{
    public interface IInstrumentTypeInternal
    {
        string Name { get; }
    }

    public interface ICustomInstrumentTypeInternal
    {
        void Delete();
    }

    public interface IInstrumentLibraryInternal
    {
        int Count { get; }

        string Name { get; }

        bool Contains(object index);

        IEnumerator GetEnumerator();

        IViInstrumentType Item(object index);
    }

    public interface IInstrumentLibrariesInternal
    {
        int Count { get; }

        bool Contains(object index);

        IEnumerator GetEnumerator();

        IViInstrumentLibrary Item(object index);
    }
}

namespace torneTec.Common.Automation
{
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();

        public delegate T STACallWrapper<T, TArg>(TArg arg);

        public delegate void STACallWrapperVoid();

        private readonly Thread creatingThread = Thread.CurrentThread;

        private readonly SynchronizationContext creatingContext = SynchronizationContext.Current;

        public bool InvokeRequired => creatingContext != null && Thread.CurrentThread != creatingThread;

        public T Call<T>(STACallWrapper<T> call)
        {
            T result = default;
            creatingContext.Send(state => result = call(), null);
            return result;
        }

        public T Call<T, TArg>(STACallWrapper<T, TArg> call, TArg arg)
        {
            return Call(new STACallWrapper<T>(() => call(arg)));
        }

        public void Call(STACallWrapperVoid call)
        {
            creatingContext.Send(state => call(), null);
        }
    }

    public sealed class AutomationFlag : IDisposable
    {
        public AutomationFlag(bool isAutomationCall)
        {
        }

        public void Dispose()
        {
        }
    }
}
