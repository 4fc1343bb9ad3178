/*
 * Checks the custom instrument library. Every form of Add puts an element in and marks the library
 * dirty, and Remove takes out every occurrence of an element. Save writes the library so that the
 * next StartManager reads the elements back with their name, size, default flag, stream bytes,
 * icon and the attributes derived from their instruments. Save writes only while the library is
 * dirty, and it writes to the folder that IEnvironmentAccessor names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using CmnDsConfigurationInterfaces;
using torneTec.Common.DataTypes;
using torneTec.Common.Types.Utilities;
using torneTec.Visualization.Instruments;
using Xunit;
using static torneTec.Common.VariableAccessLib.VaVariableCharacteristicsConstants;

namespace torneTec.Visualization.Layouter.Tests
{
    public class CustomInstrumentLibraryTests : HostTest
    {
        [Fact]
        public void EveryAddJoinsTheLibraryAndMarksItDirty()
        {
            var library = StartManager().CustomLibrary;
            var gauge = new Gauge { Position = new Rectangle(10, 10, 30, 20) };
            var adds = new Action[]
            {
                () => library.Add(new SelectionList { gauge }, "Selection"),
                () => library.Add(new MultiAccessStream(), gauge.Position, typeof(Gauge), gauge, "Stream"),
                () => library.Add(NewCustomElement("Custom")),
                () => library.Add((LibraryElement)NewCustomElement("Element")),
                () => library.Add(new LibraryElement(typeof(Lamp))),
                () => ((ICustomInstrumentLibrary)library).Add(new IInstrumentCore[] { gauge }, "Instruments", typeof(CustomLibraryElement.GroupIcon)),
            };

            // IsDirty is reset before each add, so each form of Add must set it on its own.
            foreach (var add in adds)
            {
                library.IsDirty = false;
                add();
                Assert.True(library.IsDirty);
            }

            // The element made from typeof(Lamp) is listed as Lamp, its type name, while the
            // others carry the names given to Add.
            Assert.Equal(new[] { "Selection", "Stream", "Custom", "Element", "Lamp", "Instruments" }, library.LibraryElements.Select(element => element.DisplayName));
            Assert.All(library.LibraryElements.OfType<CustomLibraryElement>(), element => Assert.Same(library, element.Owner));
            // The last add was given an icon type, and the element keeps that type as its Icon and
            // has its attributes filled.
            Assert.Equal(typeof(CustomLibraryElement.GroupIcon), ((LibraryElement)library.LibraryElements.Last()).Icon);
            Assert.True(((LibraryElement)library.LibraryElements.Last()).AttributesFilled);
        }

        [Fact]
        public void SavedElementsComeBackWithTheNextInitialize()
        {
            // Three Displays, one of them disabled, and a Lamp. The assertions below expect the
            // loaded element to report four connections, Float64 data, this list of variable
            // characteristics and the group icon with connection assignment.
            var group = new GroupInstrumentCore { Position = new Rectangle(5, 5, 60, 40) };
            group.Childs.AddRange(new InstrumentCore[] { new Display(), new Display { Enabled = false }, new Lamp(), new Display() });
            var element = (CustomLibraryElement)StartManager().CustomLibrary.Add(new MultiAccessStream(), group.Position, typeof(GroupInstrumentCore), group, "Panel");
            element.DefaultInstrument = true;
            // A byte written to the stream after Add must still be saved; it comes back as the
            // stream's only content.
            element.InstrumentStream.WriteByte(42);
            element.Owner.Save();

            // A new manager reads the file that Save wrote, so every value below comes from the
            // saved form, not from the element made above.
            var loaded = (CustomLibraryElement)StartManager().CustomLibrary.LibraryElements.Single();

            Assert.Equal("Panel", loaded.Name);
            Assert.Equal(new Size(60, 40), loaded.DefaultSize);
            Assert.True(loaded.DefaultInstrument);
            Assert.Equal(new byte[] { 42 }, ((MemoryStream)loaded.InstrumentStream).ToArray());
            Assert.Same(IconHelper.IconMap[typeof(CustomLibraryElement.GroupConnectionAssignmentIcon)], loaded.Icon);
            Assert.Equal(4, loaded.MaxConnections);
            Assert.Equal(new[] { BaseType.Float64 }, loaded.SupportedDataTypes.SupportedTypes);
            Assert.Equal(
                new[] { VA_VARIABLE_IS_READABLE, VA_IDENTIFIER_CONTAINS_INDEX, VA_VARIABLE_IS_WRITEABLE, VA_EXPLICIT_VARIABLE_INITIAL_VALUE_READ_ACCESS, VA_EXPLICIT_VARIABLE_STIMULUS_IN_VISIBLE, VA_EXPLICIT_VARIABLE_STIMULUS_OUT_VISIBLE },
                loaded.SupportedVariableCharacteristics.VariableCharacteristics);
        }

        [Fact]
        public void SaveGoesToTheSettingsFolderOnlyWhenDirty()
        {
            // The environment points the settings path at SettingsFolder, which is where Save is
            // expected to write.
            ServiceAccess.RegisterService<IEnvironmentAccessor>(new SettingsEnvironment(SettingsFolder));
            var library = StartManager().CustomLibrary;
            library.Add(NewCustomElement("Pump"));
            // The target file is held open with FileShare.None, so this Save cannot write and the
            // library stays dirty.
            using (File.Open(Path.Combine(SettingsFolder, "CustomInstruments.ilb"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
            {
                library.Save();
            }
            Assert.True(library.IsDirty);
            // Save now succeeds. Valve is then added, but IsDirty is forced to false, so the next
            // Save writes nothing and a reload finds only Pump.
            library.Save();
            library.Add(NewCustomElement("Valve"));
            library.IsDirty = false;
            library.Save();

            // The file in Folder keeps length zero, which shows that Save wrote only to the
            // settings folder.
            Assert.Equal(0, new FileInfo(Path.Combine(Folder, "CustomInstruments.ilb")).Length);
            Assert.Equal(new[] { "Pump" }, StartManager().CustomLibrary.LibraryElements.Select(element => element.Name));
        }

        [Fact]
        public void RemoveTakesEveryOccurrenceOutOfTheCustomLibrary()
        {
            var library = StartManager().CustomLibrary;
            var element = NewCustomElement("Pump");
            // The same element is added twice, and a single Remove must take out both occurrences
            // and mark the library dirty.
            library.Add(element);
            library.Add(element);
            library.IsDirty = false;

            element.Remove();

            Assert.Empty(library.LibraryElements);
            Assert.True(library.IsDirty);
        }
    }
}
