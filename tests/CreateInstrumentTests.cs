/*
 * Checks how library elements turn into instruments of an InstrumentManager. A plain element
 * creates one instrument, whether named, placed or at its default size. An element that requires
 * an array instrument gets a parent, and a custom element rebuilds its saved instruments inside
 * the requested rectangle. Creating a group is recorded for undo, and a failed creation yields
 * null and one error message. The last test queues requests through CreateInstrumentWorker on a
 * loop thread and checks that they are created in order on that thread. Instruments land in
 * manager.Instruments because the layouter's creation and deserialization calls append to that
 * list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using torneTec.Visualization.Messages;
using Xunit;

namespace torneTec.Visualization.Layouter.Tests
{
    public class CreateInstrumentTests : HostTest
    {
        /// <summary>
        /// Writes the elements as the Basic library, starts a manager, and returns the last element
        /// loaded with the base class's handler attached to its CreateInstrumentEvent. Taking the
        /// last element matters in the array test, where LampArray must come first so that the
        /// library holds it.
        /// </summary>
        private LibraryElement LoadElement(params LibraryElement[] elements)
        {
            WriteLibrary("Basic.ilb", elements);
            var element = (LibraryElement)StartManager().Libraries[0].LibraryElements.Last();
            element.CreateInstrumentEvent += CreateInstrumentHandler;
            return element;
        }

        [Fact]
        public void LibraryElementCreatesTheInstrumentInTheManager()
        {
            var element = LoadElement(new LibraryElement(typeof(Gauge)));
            // Default size 40×30 is what the overload without a rectangle uses: with null it gives
            // Rectangle(0, 0, 40, 30).
            element.DefaultWidth = 40;
            element.DefaultHeight = 30;
            var manager = new InstrumentManager();

            var named = (Gauge)element.CreateInstrument(manager, "Speed", new Rectangle(5, 5, 40, 30), null);
            var placed = (Gauge)element.CreateInstrument(manager, new Rectangle(50, 5, 40, 30), null);
            var byDefault = (Gauge)element.CreateInstrument(manager, null);
            // The overload with false still adds the instrument; the assertion below expects it
            // last, after the other three in call order.
            var unfocused = (Gauge)element.CreateInstrument(manager, null, false);

            Assert.Equal("Speed", named.Name);
            Assert.Equal(new Rectangle(50, 5, 40, 30), placed.Position);
            Assert.Equal(new Rectangle(0, 0, 40, 30), byDefault.Position);
            Assert.Equal(new InstrumentCore[] { named, placed, byDefault, unfocused }, manager.Instruments);
        }

        [Fact]
        public void AnArrayInstrumentGetsItsParentFromTheGivenOneOrTheLibrary()
        {
            var element = LoadElement(new LibraryElement(typeof(LampArray)), new LibraryElement(typeof(Lamp)));
            // The element now requires a LampArray parent. A LampArray passed in becomes that
            // parent, while a Gauge, which is no LampArray, leads to a new LampArray as the
            // parent.
            element.RequiredArrayInstrument = nameof(LampArray);
            var manager = new InstrumentManager();
            var givenArray = new LampArray();

            var withGivenArray = (Lamp)element.CreateInstrument(manager, givenArray);
            var withNewArray = (Lamp)element.CreateInstrument(manager, new Gauge());

            Assert.Same(givenArray, withGivenArray.Parent);
            Assert.IsType<LampArray>(withNewArray.Parent);
        }

        [Fact]
        public void CustomElementCreatesItsInstrumentsAtTheRequestedPlace()
        {
            var instruments = new IInstrumentCore[] { new Gauge { Position = new Rectangle(10, 10, 20, 20) }, new Lamp { Position = new Rectangle(40, 10, 20, 20) } };
            // Adds two instruments as Panel and saves them, then starts a fresh manager, so the
            // element under test is the one read back from the saved library.
            var library = StartManager().CustomLibrary;
            ((ICustomInstrumentLibrary)library).Add(instruments, "Panel", null);
            library.Save();
            var element = (CustomLibraryElement)StartManager().CustomLibrary.LibraryElements.Single();
            var manager = new InstrumentManager();

            // The saved instruments span from (10,10) to (60,30), a 50×20 box. The requested box
            // has the same size, so the instruments are only shifted by (90,190): Gauge goes to
            // (100,200) and Lamp to (130,200), each keeping its 20×20 size.
            var created = (List<InstrumentCore>)element.CreateInstrument(manager, "Panel1", new Rectangle(100, 200, 50, 20), null);

            Assert.Equal(new[] { typeof(Gauge), typeof(Lamp) }, created.Select(instrument => instrument.GetType()));
            Assert.Equal(new[] { new Rectangle(100, 200, 20, 20), new Rectangle(130, 200, 20, 20) }, created.Select(instrument => instrument.Position));
            // Every rebuilt instrument takes the requested name, Panel1.
            Assert.All(created, instrument => Assert.Equal("Panel1", instrument.Name));
            Assert.Equal(created, manager.Instruments);
        }

        [Fact]
        public void CreatingAGroupIsRecordedForUndoAndAFailureIsReported()
        {
            // A group of one Lamp whose Parent points back at the group; it is added to the custom
            // library through a SelectionList.
            var group = new GroupInstrumentCore { Position = new Rectangle(0, 0, 40, 40) };
            group.Childs.Add(new Lamp { Position = new Rectangle(10, 10, 10, 10), Parent = group });
            var element = (CustomLibraryElement)StartManager().CustomLibrary.Add(new SelectionList { group }, "Group");
            var manager = new InstrumentManager();
            // The message handler is a shared instance, so it is cleared for the single-message
            // assertion below to see only this test's failure.
            MessageHandlerAccess.Instance.Messages.Clear();

            var created = (GroupInstrumentCore)element.CreateInstrument(manager, "Group1", new Rectangle(10, 10, 40, 40), null);
            // The freshly made element Broken fails to create. CreateInstrument gives null instead
            // of throwing and reports the failure as an ErrorInstrumentCreation message.
            var failed = NewCustomElement("Broken").CreateInstrument(manager, "Broken1", new Rectangle(0, 0, 10, 10), null);

            Assert.Equal("Group1", created.Name);
            Assert.IsType<Lamp>(Assert.Single(created.Childs));
            // The first undo command started in the manager holds exactly one
            // InstrumentCreateObject, and that record points at the created group.
            Assert.Same(created, ((InstrumentCreateObject)Assert.Single(manager.UndoStack[0])).Instrument);
            Assert.Null(failed);
            Assert.IsType<ErrorInstrumentCreation>(Assert.Single(MessageHandlerAccess.Instance.Messages));
        }

        [Fact]
        public void QueuedRequestsAreCreatedTogetherOnThePostingContext()
        {
            var element = LoadElement(new LibraryElement(typeof(Lamp)));
            var creatingThreads = new List<Thread>();
            element.CreateInstrumentEvent += e => creatingThreads.Add(Thread.CurrentThread);
            var manager = new InstrumentManager();
            using var loop = new LoopContext();

            // All three requests are made from the loop thread, and the first two follow each
            // other at once.
            loop.Send(state =>
            {
                CreateInstrumentWorker.AddInstrument(element, manager, new Rectangle(0, 0, 10, 10), null);
                CreateInstrumentWorker.AddInstrument(element, manager, new Rectangle(20, 0, 10, 10), null);
                Thread.Sleep(200); // the worker posts; a request now starts a second worker, whose post comes after the first
                CreateInstrumentWorker.AddInstrument(element, manager, new Rectangle(40, 0, 10, 10), null);
                Thread.Sleep(200);
            }, null);
            // Waits up to ten seconds for the three instruments, because the creation runs later
            // through the loop rather than inside AddInstrument.
            SpinWait.SpinUntil(() => manager.Instruments.Count == 3, 10000);
            // An empty Send returns only after the loop has run it, letting the loop finish the
            // work queued ahead of it before the assertions read the results.
            loop.Send(state => { }, null);

            // PostError stays null only if no posted callback threw.
            Assert.Null(loop.PostError);
            Assert.Equal(new[] { new Rectangle(0, 0, 10, 10), new Rectangle(20, 0, 10, 10), new Rectangle(40, 0, 10, 10) }, manager.Instruments.Select(instrument => instrument.Position));
            Assert.Equal(new[] { loop.Thread, loop.Thread, loop.Thread }, creatingThreads);
            // Window layering and invalidation are both on again once the queued creations are
            // done.
            Assert.True(manager.AllowWindowLayering);
            Assert.True(manager.ContainerWindow.TransparentWindow.AllowInvalidate);
        }
    }
}
