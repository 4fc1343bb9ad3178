using CmnDsConfigurationInterfaces;
using torneTec.Visualization;
using torneTec.Visualization.Instruments;
using LibraryManager;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// Defines an instrument library for custom libraries.
    /// </summary>
    [Serializable]
    public class CustomInstrumentLibrary : InstrumentLibrary, ICustomInstrumentLibrary
    {
        /// <summary>
        /// Marks unsaved changes. SaveInternal writes only while this is true and clears it only
        /// after a complete write.
        /// </summary>
        private bool isDirty = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomInstrumentLibrary"/> class.
        /// </summary>
        /// <param name="pathToIlbFile">The path to the ILB file.</param>
        public CustomInstrumentLibrary(string pathToIlbFile)
            : base(pathToIlbFile)
        {
            // This exact name is what CustomLibraryElementAutomation.Delete compares against. If
            // it is renamed, deletion through automation is refused.
            Name = "Custom Instruments";
        }

        /// <summary>
        /// Occurs when a custom instrument has to be deleted.
        /// </summary>
        public event EventHandler<DeleteCustomInstrumentEventArgs> DeleteCustomInstrument;

        /// <summary>
        /// Gets a value indicating whether this instument library is dirty.
        /// </summary>
        public bool IsDirty
        {
            get => IsDirtyInternal;
            set => IsDirtyInternal = value;
        }

        /// <inheritdoc/>
        protected override bool IsDirtyInternal
        {
            get => isDirty;

            set => isDirty = value;
        }

        /// <summary>
        /// Adds the instruments from the specified selection list to the library.
        /// </summary>
        /// <param name="instruments">The instruments to add.</param>
        /// <param name="displayName">The name of the instruments in the library.</param>
        /// <returns>A <see cref="ICustomLibraryElement"/> instance.</returns>
        public ICustomLibraryElement Add(ISelectionList instruments, string displayName)
        {
            // Owner is set before the element is added, so the deletion path can reach this
            // library through it.
            var libraryElement = new CustomLibraryElement(instruments, displayName)
            {
                Owner = this
            };

            LibraryElementList.Add(libraryElement);
            IsDirty = true;

            return libraryElement;
        }

        /// <summary>
        /// Adds the instruments from the specified instrumental items to the library.
        /// </summary>
        /// <param name="instrumentStream">The stream containing the instruments.</param>
        /// <param name="defaultPosition">The default position.</param>
        /// <param name="instrumentType">Type of the instrument.</param>
        /// <param name="instrument">The instrument.</param>
        /// <param name="displayName"> The name of the instruments in the library.</param>
        /// <returns>A <see cref="ICustomLibraryElement"/> instance.</returns>
        public ICustomLibraryElement Add(Stream instrumentStream, Rectangle defaultPosition, Type instrumentType, IInstrumentCore instrument, string displayName)
        {
            var libraryElement = new CustomLibraryElement(instrumentStream, defaultPosition, instrumentType, instrument, displayName)
            {
                Owner = this
            };

            LibraryElementList.Add(libraryElement);
            IsDirty = true;

            return libraryElement;
        }

        /// <inheritdoc/>
        public ICustomLibraryElement Add(IInstrumentCore[] instruments, string displayName, object icon)
        {
            // This overload sets only Icon, then defers to Add(CustomLibraryElement), which sets
            // Owner and marks the library dirty.
            var libraryElement = new CustomLibraryElement(instruments, displayName)
            {
                Icon = icon
            };

            Add(libraryElement);

            return libraryElement;
        }

        /// <summary>
        /// Adds the specified library element to the library.
        /// </summary>
        /// <param name="libraryElement">The library element.</param>
        public void Add(CustomLibraryElement libraryElement)
        {
            libraryElement.Owner = this;
            LibraryElementList.Add(libraryElement);
            IsDirty = true;
        }

        /// <summary>
        /// Adds the specified library element.
        /// </summary>
        /// <param name="libraryElement">The library element.</param>
        public void Add(LibraryElement libraryElement)
        {
            // Custom elements are routed to the typed overload so they get an Owner. Plain
            // LibraryElement instances are added without one.
            var customLibraryElement = libraryElement as CustomLibraryElement;

            if (customLibraryElement != null)
            {
                Add(customLibraryElement);
                return;
            }

            LibraryElementList.Add(libraryElement);
            IsDirty = true;
        }

        /// <summary>
        /// Exports the library elements to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Export(Stream stream)
        {
            // With the Simple assembly style, types are recorded by assembly name only. Elements
            // are written back to back with no count or header, so a reader has to deserialize
            // until the stream ends. The stream is neither flushed nor closed here, and IsDirty is
            // left unchanged.
            BinaryFormatter formatter = new BinaryFormatter()
            {
                AssemblyFormat = FormatterAssemblyStyle.Simple
            };

            foreach (var instrument in LibraryElements)
            {
                var libraryElement = instrument as LibraryElement;

                if (libraryElement != null)
                {
                    formatter.Serialize(stream, libraryElement);
                }
            }
        }

        /// <summary>
        /// Saves the custom instruments to the configured domain and instruments folder in the Appdat. If the folder could not be determined, if will try to save it to the built-in instruments folder. Only if it is dirty.
        /// </summary>
        /// <remarks>Handy to save custom instruments to a special folder and not to the built in instruments folder.</remarks>
        public void Save()
        {
            SaveInternal();
        }

        /// <summary>
        /// Calls <see cref="DeleteCustomInstrument"/>.
        /// </summary>
        /// <param name="customLibraryElement">The custom library element to delete.</param>
        internal void OnDeleteCustomInstrument(CustomLibraryElement customLibraryElement)
        {
            // With no subscribers, nothing happens and the element stays in the library.
            DeleteCustomInstrument?.Invoke(this, new DeleteCustomInstrumentEventArgs(customLibraryElement));
        }

        /// <summary>
        /// Removes the specified element from the library.
        /// </summary>
        /// <param name="element">The element to remove.</param>
        internal void RemoveElement(CustomLibraryElement element)
        {
            RemoveElementInternal(element);
        }

        /// <inheritdoc/>
        protected internal override void Load()
        {
            // The file is resolved in this order: CustomInstruments.ilb in the application
            // settings path if that file exists, otherwise ILBFilePath.
            string ilbFile = string.Empty;

            try
            {
                IEnvironmentAccessor environment = ServiceProvider.Instance.GetService<IEnvironmentAccessor>();

                if (environment != null)
                {
                    ilbFile = environment.ApplicationSettingsPath;
                    ilbFile = Path.Combine(ilbFile, "CustomInstruments.ilb");

                    if (!File.Exists(ilbFile))
                    {
                        ilbFile = string.Empty;
                    }
                }

                if (ilbFile == string.Empty)
                {
                    ilbFile = ILBFilePath;
                }

                Type iconType = typeof(CustomLibraryElement.GroupConnectionAssignmentIcon);

                // The ContainsKey guard keeps repeated loads from adding the same icon key to the
                // shared map twice.
                if (!IconHelper.IconMap.ContainsKey(iconType))
                {
                    Icon icon = ((IInstrumentIcon)Activator.CreateInstance(iconType))?.Icon;

                    IconHelper.IconMap.Add(iconType, icon);
                }

                // Only FileNotFoundException is swallowed, which leaves the library as it was.
                // Other exceptions from Load propagate.
                Load(ilbFile);
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <inheritdoc/>
        protected override void RemoveElementInternal(LibraryElement element)
        {
            var index = LibraryElementList.IndexOf(element);

            // Every occurrence is removed, so an element added twice is fully gone. The library is
            // marked dirty even if the element was not found.
            while (index != -1)
            {
                LibraryElementList.RemoveAt(index);
                index = LibraryElementList.IndexOf(element);
            }

            IsDirty = true;
        }

        /// <inheritdoc/>
        protected override void SaveInternal()
        {
            // A save is a no-op unless something has changed since the last successful write.
            if (IsDirty)
            {
                try
                {
                    string ilbFile = string.Empty;

                    IEnvironmentAccessor environment = ServiceProvider.Instance.GetService<IEnvironmentAccessor>();

                    if (environment != null)
                    {
                        ilbFile = environment.ApplicationSettingsPath;
                        ilbFile = Path.Combine(ilbFile, "CustomInstruments.ilb");

                        if (!File.Exists(ilbFile))
                        {
                            // An empty file is created in the settings folder so the library is
                            // saved there. If creation fails for any reason, the built-in
                            // ILBFilePath is used instead.
                            try
                            {
                                File.Create(ilbFile).Close();
                            }
                            catch (Exception)
                            {
                                ilbFile = string.Empty;
                            }
                        }
                    }

                    if (ilbFile == string.Empty)
                    {
                        ilbFile = ILBFilePath;
                    }

                    // The read-only attribute is cleared first so that opening the file for
                    // writing does not fail on it.
                    FileAttributes attributes = File.GetAttributes(ilbFile);
                    attributes &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(ilbFile, attributes);
                    // FileMode.Create truncates the file, so it holds only the elements written
                    // below.
                    Stream stream = File.Open(ilbFile, FileMode.Create, FileAccess.Write);
                    BinaryFormatter formatter = new BinaryFormatter()
                    {
                        AssemblyFormat = FormatterAssemblyStyle.Simple
                    };

                    foreach (var instrument in LibraryElements)
                    {
                        var libraryElement = instrument as LibraryElement;

                        if (libraryElement != null)
                        {
                            formatter.Serialize(stream, libraryElement);
                        }
                    }

                    stream.Flush();
                    stream.Close();
                    // Any exception in this block is swallowed. In that case isDirty stays true,
                    // so a later Save attempts the write again.
                    isDirty = false;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
