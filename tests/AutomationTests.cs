/*
 * Checks what an automation client sees of a started library manager. Libraries and their
 * instrument types are reached by name, by index and by foreach. Delete on a custom instrument
 * type raises the custom library's DeleteCustomInstrument event with the element that was added.
 * Delete and Item refuse what they cannot serve. The last test makes the automation object on a
 * loop thread and checks that a Delete called from the test thread runs on that loop thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using torneTec.Visualization.Automation;
using Xunit;

namespace torneTec.Visualization.Layouter.Tests
{
    public class AutomationTests : HostTest
    {
        [Fact]
        public void LibrariesAndTheirTypesAreReachedByNameIndexAndForEach()
        {
            // One library file is written, so the started manager holds two libraries: Basic from
            // the file and the custom library.
            WriteLibrary("Basic.ilb", new LibraryElement(typeof(Gauge)), new LibraryElement(typeof(Lamp)));
            var manager = StartManager();
            var pumpElement = NewCustomElement("Pump");
            manager.CustomLibrary.Add(pumpElement);
            CustomLibraryElement deleted = null;
            manager.CustomLibrary.DeleteCustomInstrument += (sender, e) => deleted = e.CustomLibraryElement;

            var libraries = manager.AutomationObject;
            var basic = libraries.Item("Basic");
            // Index 1 reaches the custom library, since the enumeration checked below lists Basic
            // first and Custom Instruments second.
            var pump = (IViCustomInstrumentType)libraries.Item(1).Item("Pump");
            pump.Delete();
            var names = new List<string>();
            foreach (IViInstrumentLibrary library in libraries)
            {
                names.Add(library.Name);
            }
            foreach (IViInstrumentType type in basic)
            {
                names.Add(type.Name);
            }

            // Contains accepts a library name or a position; with two libraries, position 2 is
            // past the end and gives false rather than an exception.
            Assert.Equal(2, libraries.Count);
            Assert.True(libraries.Contains("Custom Instruments"));
            Assert.True(libraries.Contains(0));
            Assert.False(libraries.Contains("Missing"));
            Assert.False(libraries.Contains(2));
            Assert.Equal(2, basic.Count);
            Assert.True(basic.Contains("Lamp"));
            // Pump went into the custom library, not into Basic, and the out-of-range position -1
            // also gives false.
            Assert.False(basic.Contains("Pump"));
            Assert.False(basic.Contains(-1));
            Assert.Equal("Gauge", basic.Item(0).Name);
            Assert.Equal(new[] { "Basic", "Custom Instruments", "Gauge", "Lamp" }, names);
            Assert.Equal("Pump", pump.Name);
            // The event carries the very element that was added to the custom library, not another
            // element of the same name.
            Assert.Same(pumpElement, deleted);
        }

        [Fact]
        public void DeleteRefusesAnElementOfAnotherLibraryAndItemRefusesAnIndexOfNoUse()
        {
            WriteLibrary("Basic.ilb", NewCustomElement("Shipped"));
            var libraries = StartManager().AutomationObject;

            var shipped = (IViCustomInstrumentType)libraries.Item("Basic").Item("Shipped");

            // Shipped is a custom element, but it sits in a loaded library rather than in the
            // custom library, so its Delete throws.
            Assert.Throws<InvalidOperationException>(() => shipped.Delete());
            // An index of plain type object is neither a name nor a position, so both the
            // libraries and a library's types throw ArgumentException.
            Assert.Throws<ArgumentException>(() => libraries.Item(new object()));
            Assert.Throws<ArgumentException>(() => libraries.Item(0).Item(new object()));
        }

        [Fact]
        public void CallsFromAnotherThreadRunOnTheThreadThatMadeTheAutomationObject()
        {
            var manager = StartManager();
            manager.CustomLibrary.Add(NewCustomElement("Pump"));
            Thread deletingThread = null;
            // The handler records the thread on which the delete actually reaches the library.
            manager.CustomLibrary.DeleteCustomInstrument += (sender, e) => deletingThread = Thread.CurrentThread;
            using var loop = new LoopContext();
            IViInstrumentLibraries libraries = null;
            // The automation object is made inside Send, so it belongs to the loop's thread, while
            // the Delete that follows is called from the test thread itself.
            loop.Send(state => libraries = manager.AutomationObject, null);

            ((IViCustomInstrumentType)libraries.Item("Custom Instruments").Item("Pump")).Delete();

            Assert.Same(loop.Thread, deletingThread);
        }
    }
}
