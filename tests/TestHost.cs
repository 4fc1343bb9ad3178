/*
 * Supplies the host side that LibraryManager needs in tests: small instrument types carrying the
 * attributes the manager reads, recording implementations of the search and environment services,
 * a synchronization context running on a thread of its own, and the HostTest base class. HostTest
 * clears the registry entries the manager uses, creates a fresh pair of folders per test, and
 * deletes them in Dispose, which xUnit calls after each test. Because the registry is a shared
 * singleton, test parallelization is switched off for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using CmnDsConfigurationInterfaces;
using torneTec.Common.DataTypes;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments;
using torneTec.Visualization.Searching;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Visualization.Layouter.Tests
{
    public class TagCriterion
    {
    }

    /// <summary>
    /// Its SupportedSearchCriteria attribute is what leads Initialize to register TagCriterion with
    /// the search manager.
    /// </summary>
    [Serializable]
    [SupportedSearchCriteria(typeof(TagCriterion))]
    public class Gauge : InstrumentCore
    {
    }

    [Serializable]
    public class Lamp : InstrumentCore
    {
    }

    [Serializable]
    public class LampArray : InstrumentCore
    {
    }

    /// <summary>
    /// The only connectable instrument here. Its attributes give variable characteristics and a
    /// Float64 data type; Enabled decides whether connection assignment is allowed, and the
    /// assignments offered are Value and Unit.
    /// </summary>
    [Serializable]
    [VariableCharacteristic(VaVariableCharacteristicsConstants.VA_VARIABLE_IS_READABLE, VaVariableCharacteristicsConstants.VA_IDENTIFIER_CONTAINS_INDEX)]
    [SupportedDataType(BaseType.Float64)]
    public class Display : InstrumentCore, IConnectableInstrument
    {
        public bool Enabled { get; set; } = true;

        public bool IsConnectionAssignmentEnabled() => Enabled;

        public IEnumerable<object> GetConnectionAssignments() => new object[] { "Value", "Unit" };
    }

    public class SearchManager : ISearchCriteriaManager, IRegisterSearchCriterion
    {
        /// <summary>
        /// Keeps criterion types in registration order, duplicates included, so a test can compare
        /// the whole list.
        /// </summary>
        public List<Type> Registered { get; } = new List<Type>();

        public void RegisterSearchCriterion(Type searchCriterionType) => Registered.Add(searchCriterionType);
    }

    public class SettingsEnvironment : IEnvironmentAccessor
    {
        /// <summary>
        /// Points ApplicationSettingsPath at whatever folder the test passes in.
        /// </summary>
        public SettingsEnvironment(string applicationSettingsPath) => ApplicationSettingsPath = applicationSettingsPath;

        public string ApplicationSettingsPath { get; }
    }

    /// <summary>
    /// A thread that runs what is sent or posted to its synchronization context, as the host's UI thread does.
    /// </summary>
    public sealed class LoopContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public LoopContext()
        {
            // The loop thread installs this context as its own, so queued code that captures
            // SynchronizationContext.Current posts back to the same thread. GetConsumingEnumerable
            // blocks while the queue is empty and ends once Dispose has completed adding and the
            // queue has drained.
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>
        /// Gets what the last posted callback that failed threw.
        /// </summary>
        public Exception PostError { get; private set; }

        /// <summary>
        /// Returns at once, and a failing callback does not stop the loop; PostError holds only the
        /// latest exception.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() =>
        {
            try { d(state); } catch (Exception e) { PostError = e; }
        });

        /// <summary>
        /// Blocks the caller until the loop thread has run the callback, then rethrows on the
        /// caller's thread whatever the callback threw. The error is read only after the loop
        /// thread has set done.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                try { d(state); } catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// After this call, BlockingCollection throws InvalidOperationException for any further
        /// Post or Send.
        /// </summary>
        public void Dispose() => queue.CompleteAdding();
    }

    /// <summary>
    /// Does the host's part around each test: an empty service registry, and folders of its own for libraries and settings.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance, written as 32 hex digits in format N, keeps each test's
        /// files apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "LibraryManagerTests", Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            foreach (var service in new[] { typeof(ILibraryManager), typeof(IDefaultInstrumentsUDO), typeof(IEnvironmentAccessor), typeof(ISearchCriteriaManager) })
            {
                // Registering null under each GUID clears what an earlier test left in the shared
                // ServiceProvider singleton, so Initialize finds no manager already registered.
                ServiceProvider.Instance.RegisterService(null, service.GUID);
            }
            Folder = Directory.CreateDirectory(Path.Combine(root, "Libraries")).FullName;
            SettingsFolder = Directory.CreateDirectory(Path.Combine(root, "Settings")).FullName;
        }

        protected string Folder { get; }

        protected string SettingsFolder { get; }

        /// <summary>
        /// Removes both folders and everything written into them, including the custom library
        /// files.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);

        protected LibraryManager StartManager()
        {
            var manager = new LibraryManager();
            manager.Initialize(Folder, ServiceProvider.Instance);
            return manager;
        }

        protected string WriteLibrary(string name, params object[] items)
        {
            string path = Path.Combine(Folder, name);
            // Creates any subfolder in the name, as with Sub/Digital.ilb.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var stream = File.Create(path);
            // Items are serialized one after another into the same stream, so a library file is a
            // sequence of objects. Items of any type can be written, which the tests use to make
            // foreign files.
            foreach (var item in items)
            {
                new BinaryFormatter().Serialize(stream, item);
            }
            return path;
        }

        /// <summary>
        /// Builds an element with an empty stream, a 30 by 20 rectangle at the origin, null as the
        /// third argument and the given name.
        /// </summary>
        protected static CustomLibraryElement NewCustomElement(string name) => new CustomLibraryElement(new MultiAccessStream(), new Rectangle(0, 0, 30, 20), null, name);

        /// <summary>
        /// The host's handler of CreateInstrumentEvent: makes an instrument of the requested type.
        /// </summary>
        protected static void CreateInstrumentHandler(IInstrumentCreateEventArgs e)
        {
            // With no requested type nothing is created, and CreatedInstrument keeps whatever
            // value it had.
            if (e.InstrumentType != null)
            {
                var instrument = (InstrumentCore)Activator.CreateInstance(e.InstrumentType);
                instrument.Position = e.Position;
                // A parent that is not an InstrumentCore becomes null through the as cast.
                instrument.Parent = e.ParentInstrument as InstrumentCore;
                e.CreatedInstrument = instrument;
            }
        }
    }
}
