/*
 * Exercises LibraryManager against the empty service registry and temporary folders that HostTest
 * prepares. The tests cover loading library files found in the folder and its subfolders,
 * registering the manager and its services, naming new custom instruments, and importing exported
 * libraries. Each test starts managers through StartManager, so Initialize runs on the test's own
 * Libraries folder. Library files are written with WriteLibrary before that call so the manager
 * finds them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CmnDsConfigurationInterfaces;
using torneTec.Common.Types.Utilities;
using torneTec.Visualization.Searching;
using Xunit;

namespace torneTec.Visualization.Layouter.Tests
{
    public class LibraryManagerTests : HostTest
    {
        [Fact]
        public void InitializeLoadsTheLibrariesOfTheFolder()
        {
            // Digital.ilb holds two serialized elements, but only the Gauge one is expected in the
            // library, so the element typed as string is left out. The library takes its name from
            // the file name without its extension.
            WriteLibrary(Path.Combine("Sub", "Digital.ilb"), new LibraryElement(typeof(Gauge)), new LibraryElement(typeof(string)));
            var searchManager = new SearchManager();
            // Registered before Initialize, so the manager can hand this search manager the
            // criterion types named by SupportedSearchCriteria on loaded instrument types, as
            // checked below.
            ServiceProvider.Instance.RegisterService(searchManager, typeof(ISearchCriteriaManager).GUID);

            var manager = StartManager();

            // The custom library comes after the libraries read from files, and Initialize writes
            // it to the folder as CustomInstruments.ilb.
            Assert.Equal(new[] { "Digital", "Custom Instruments" }, manager.Libraries.Select(library => library.Name));
            Assert.Equal(new[] { "Gauge" }, manager.Libraries[0].LibraryElements.Select(element => element.Name));
            Assert.Same(manager.CustomLibrary, manager.Libraries[1]);
            Assert.True(File.Exists(Path.Combine(Folder, "CustomInstruments.ilb")));
            Assert.Same(manager, ServiceProvider.Instance.GetService<ILibraryManager>());
            Assert.Same(manager.DefaultInstrumentsUDO, ServiceAccess.GetService<IDefaultInstrumentsUDO>());
            Assert.Equal(new[] { typeof(TagCriterion) }, searchManager.Registered);
        }

        [Fact]
        public void InitializeSkipsForeignFilesAndKeepsTheRegisteredManager()
        {
            // The file holds only a serialized string, so it yields no library, and Initialize
            // goes on without failing.
            WriteLibrary("Other.ilb", "not a library element");
            var first = StartManager();

            // A second Initialize leaves the first manager registered, and both managers hold the
            // same DefaultInstrumentsUDO object.
            var second = StartManager();

            Assert.Equal(new[] { "Custom Instruments" }, second.Libraries.Select(library => library.Name));
            Assert.Same(first, ServiceProvider.Instance.GetService<ILibraryManager>());
            Assert.Same(first.DefaultInstrumentsUDO, second.DefaultInstrumentsUDO);
        }

        [Fact]
        public void UniqueNamesTakeTheFirstFreeNumber()
        {
            var manager = StartManager();
            manager.CustomLibrary.Add(NewCustomElement("CustomGauge_1"));

            Assert.True(manager.InstrumentNameExists("CustomGauge_1"));
            Assert.False(manager.InstrumentNameExists("CustomGauge_2"));
            // The base name comes from the type in InstrumentAttributes (Gauge), not from the
            // instrument's own class, and Custom is put before it. With CustomGauge_1 taken, the
            // first free number is 2. A group yields Group, and an instrument without attributes
            // uses its Name, so Pump becomes CustomPump_1.
            Assert.Equal("CustomGauge_2", manager.GetUniqueInstrumentName(new Lamp { InstrumentAttributes = new LibraryElement(typeof(Gauge)) }));
            Assert.Equal("CustomGroup_1", manager.GetUniqueInstrumentName(new GroupInstrumentCore()));
            Assert.Equal("CustomPump_1", manager.GetUniqueInstrumentName(new Lamp { Name = "Pump" }));
        }

        [Fact]
        public void ImportReadsTheChosenFileBesideTheSavedCustomLibrary()
        {
            // Gives the manager a settings path inside the test's own folder before it starts.
            ServiceAccess.RegisterService<IEnvironmentAccessor>(new SettingsEnvironment(SettingsFolder));
            var manager = StartManager();
            manager.CustomLibrary.Add(NewCustomElement("Pump"));
            // Only Pump is saved; Valve stays in memory, yet the export below carries both.
            manager.CustomLibrary.Save();
            manager.CustomLibrary.Add(NewCustomElement("Valve"));
            string exported = Path.Combine(Folder, "Exported.ilb");
            using (var stream = File.Create(exported))
            {
                manager.CustomLibrary.Export(stream);
            }

            // Both names already exist in the custom library, so each imported element is renamed
            // with the suffix _1, appended after the existing ones, and owned by the custom
            // library.
            var imported = manager.Import(exported);

            Assert.Equal(new[] { "Pump_1", "Valve_1" }, imported.Select(element => element.DisplayName));
            Assert.Equal(new[] { "Pump", "Valve", "Pump_1", "Valve_1" }, manager.CustomLibrary.LibraryElements.Select(element => element.DisplayName));
            Assert.All(imported, element => Assert.Same(manager.CustomLibrary, ((CustomLibraryElement)element).Owner));
        }

        [Fact]
        public void ImportOfAFileWithoutLibraryElementsWarnsAndReturnsNothing()
        {
            var manager = StartManager();
            string file = WriteLibrary("Other.ilb", "not a library element");
            string warning = null;
            // Import warns with a modal dialog. The dialog's message loop still drives this
            // WinForms timer, which closes every open form after 200 ms and keeps the caption, so
            // Import returns instead of waiting for a click.
            using var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    warning = form.Text;
                    form.Close();
                }
            };
            timer.Start();

            var imported = manager.Import(file);

            Assert.Empty(imported);
            Assert.Empty(manager.CustomLibrary.LibraryElements);
            Assert.Equal(global::LibraryManager.Properties.Resource.MESSAGEBOX_NAME_STRING, warning);
        }
    }
}
