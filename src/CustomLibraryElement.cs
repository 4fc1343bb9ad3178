using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using torneTec.Common.DataTypes;
using torneTec.Common.UndoService;
using torneTec.Common.VariableAccessLib;
using torneTec.Diagnostics;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Instruments;
using Resources = LibraryManager.Properties.Resource;
using torneTec.Visualization.Messages;

namespace torneTec.Visualization.Layouter
{
    /// <summary>
    /// This class is used to create and configure a custom library element.
    /// It is used to fill library in the instrument container or instrument browser.
    /// </summary>
    [Serializable]
    public sealed class CustomLibraryElement : LibraryElement, ICustomLibraryElement
    {
        /// <summary>
        /// Stores the version of the <see cref="CustomLibraryElement"/> class.
        /// </summary>
        private static readonly int Version = 4;
        /// <summary>
        /// These lists are filled only by the array constructor. GetObjectData does not write them,
        /// so after deserialization they are empty and InstrumentTypes returns an empty array.
        /// </summary>
        private List<InstrumentCore> instrumentCoreList = new List<InstrumentCore>();
        private List<Rectangle> instrumentPositionList = new List<Rectangle>();
        private List<Type> instrumentTypeList = new List<Type>();


        /// <summary>
        /// Kept so that the connection-assignment data survives serialization. They are set only by
        /// UpdateConnectionAssignmentParameter or by deserialization.
        /// </summary>
        private int? customMaxConnections;
        private BaseType[] customSupportedBaseType;
        private VaVariableCharacteristicsConstants[] customSupportedVariableCharacteristics;

        private bool supportsConnectionAssignment;

        private CustomLibraryElementAutomation automationObject;
/// <summary>
        /// Initializes a new instance of the <see cref="CustomLibraryElement"/> class.
        /// </summary>
        /// <param name="instrumentStream">Contains the data of the instrument type used in the layouter..</param>
        /// <param name="position">Specifies the position of this class in the Layouter.</param>
        /// <param name="instrumentType">Specifies the type of the underlying instrument.</param>
        /// <param name="name">Specifies the instrument type's name.</param>
        public CustomLibraryElement(Stream instrumentStream, Rectangle position, Type instrumentType, string name) : base(instrumentType)
        {
            // A null type falls back to this class, so InstrumentType is never null.
            InstrumentType = instrumentType != null ? instrumentType : typeof (CustomLibraryElement);
            InstrumentTypeInternal = InstrumentType;
            Name = name;
            DisplayName = name;
            DefaultWidth = position.Size.Width;
            DefaultHeight = position.Size.Height;
            InstrumentStream = instrumentStream;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLibraryElement"/> class.
        /// </summary>
        /// <param name="selectionList">Contains all instruments that are selected in the VisualStateEditor.</param>
        /// <param name="name">Specifies the instrument type's name.</param>
        public CustomLibraryElement(ISelectionList selectionList, string name) : base((Type) null)
        {
            // Only a selection of exactly one InstrumentCore takes that instrument's type and
            // connection-assignment data. Anything else uses this class as the instrument type.
            if (selectionList.Count == 1)
            {
                var instrument = selectionList.GetItem(0) as InstrumentCore;
                if (instrument != null)
                {
                    InstrumentType = instrument.GetType();
                    Initialize(InstrumentType);
                    UpdateConnectionAssignmentParameter(instrument);
                }
                else
                {
                    InstrumentType = typeof(CustomLibraryElement);
                }
            }
            else
            {
                InstrumentType = typeof (CustomLibraryElement);
            }
            InstrumentTypeInternal = InstrumentType;

            var formatter = new BinaryFormatter();
            var multiAccessStream = new MultiAccessStream();
            
            // The stream holds two sections in sequence: first the formatter graph of the
            // instruments in Z order, then the property-exchange data that SerializeList appends.
            // CreateInstrument reads them back in the same order from the same stream, so these
            // two calls must not be swapped or separated.
            formatter.Serialize(multiAccessStream, ((SelectionList)selectionList).ByZOrder);            
            SerializeList(((SelectionList)selectionList).ByZOrder, ref multiAccessStream);            
            
            DefaultWidth = selectionList.Position.Size.Width;
            DefaultHeight = selectionList.Position.Size.Height;
            Name = name;
            DisplayName = name;
            InstrumentStream = multiAccessStream;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLibraryElement"/> class.
        /// </summary>
        /// <param name="instruments">The instruments that are selected in the layouter.</param>
        /// <param name="name">Specifies the instrument type's name.</param>
        public CustomLibraryElement(IInstrumentCore[] instruments, string name) : base((Type) null)
        {
            // The bounding box of all instruments becomes the element size, and each position is
            // stored relative to its top-left corner. For example, (10,20,30,40) and (50,60,10,10)
            // give a box of (10,20,50,50), relative positions (0,0,30,40) and (40,40,10,10), and a
            // default size of 50×50. An empty array gives a size of 0×0.
            var size = Rectangle.Empty;
            if (instruments.Length > 0)
            {
                size = instruments[0].Position;
                for (int i = 1; i < instruments.Length; i++)
                {
                    size = Rectangle.Union(size, instruments[i].Position);
                }
            }
            foreach (var inst in instruments)
            {
                var position = inst.Position;
                position.Location = new Point(position.X - size.X, position.Y - size.Y);
                instrumentPositionList.Add(position);
                instrumentTypeList.Add(inst.GetType());
                instrumentCoreList.Add((InstrumentCore)inst);
            }
            if (instruments.Length == 1)
            {
                InstrumentType = instrumentTypeList[0];
                Initialize(InstrumentType);
            }
            else
            {
                InstrumentType = typeof(CustomLibraryElement);
            }
            InstrumentTypeInternal = InstrumentType;

            var multiAccessStream = new MultiAccessStream();
            // This writes a List of InstrumentCore, while the selection constructor writes an
            // ISelectionList. CreateInstrument accepts both shapes, so a change to either writer
            // must keep that reader in step.
            new BinaryFormatter().Serialize(multiAccessStream, instrumentCoreList);
            SerializeList(new InstrumentList(instrumentCoreList), ref multiAccessStream);
            InstrumentStream = multiAccessStream;
            Name = name;
            DisplayName = name;
            DefaultWidth = size.Size.Width;
            DefaultHeight = size.Size.Height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLibraryElement"/> class.
        /// </summary>
        /// <param name="instrumentStream">Contains the data of the instrument type used in the layouter.</param>
        /// <param name="position">Specifies the position of this class in the Layouter.</param>
        /// <param name="instrumentType">Specifies the type of the underlying instrument.</param>
        /// <param name="instrument">The instrument the element is created from.</param>
        /// <param name="name">Specifies the instrument type's name.</param>
        internal CustomLibraryElement(Stream instrumentStream, Rectangle position, Type instrumentType, IInstrumentCore instrument, string name) : base(instrumentType)
        {
            InstrumentType = instrumentType != null ? instrumentType : typeof (CustomLibraryElement);
            InstrumentTypeInternal = InstrumentType;
            Name = name;
            DisplayName = name;
            DefaultWidth = position.Size.Width;
            DefaultHeight = position.Size.Height;
            InstrumentStream = instrumentStream;
            if (instrument is IGroupInstrumentCore)
            {
                Icon = typeof(GroupIcon);
            }
            UpdateConnectionAssignmentParameter(instrument);
        }

        /// <summary>
        /// Gets a copy of the value of the serializable object that belongs to the automation object.
        /// </summary>
        public override IViInstrumentType AutomationObject
        {
            // Created on first access and then reused for the lifetime of this element.
            get { return automationObject ?? (automationObject = new CustomLibraryElementAutomation(this)); }
        }

        public Stream InstrumentStream { get; set; }

        public Type[] InstrumentTypes {get { return instrumentTypeList.ToArray(); }}
        
        /// <summary>
        /// It is a reference to the library which owns this custom library element.
        /// </summary>
        public CustomInstrumentLibrary Owner
        {
            get
            {        
                // The owner is resolved lazily: only when it is not already a custom library and
                // the element is marked as user-defined. In that case the first
                // CustomInstrumentLibrary from the library manager is taken. The result stays null
                // if there is no manager or no such library.
                if (!(OwnerInternal is CustomInstrumentLibrary) && UserCustomLibraryElement)
                {
                    var libManager = ServiceProvider.Instance.GetService<ILibraryManager>();
                    if(libManager != null)
                    {
                        var libVal = libManager.Libraries.FirstOrDefault(i => i is CustomInstrumentLibrary) as InstrumentLibrary;
                        OwnerInternal = libVal;
                    }
                }
                return OwnerInternal as CustomInstrumentLibrary;
            }
            set { OwnerInternal = value; }
        }

        public InstrumentLibrary  OwnerInternal { get; set; }

        /// <summary>
        /// Gets the universal and unique name of the library element (class).
        /// </summary>
        /// <returns>
        /// The name of the library element (class).
        /// </returns>
        public override string UniqName
        {
            // The display name doubles as the unique name, so two elements with the same display
            // name share one.
            get { return DisplayName; }
        }

        internal bool UserCustomLibraryElement { get; set; }

        #region ISerialize Members
        /// <summary>
        /// Used to deserialize this object.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Internal information.</param>
        private CustomLibraryElement(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Name = DisplayName = info.GetString("DisplayName");
            var size = info.GetValue<Size>("DefaultSize");
            DefaultWidth = size.Width;
            DefaultHeight = size.Height;
            object val;
            // "Icon" may hold a type name, written for type-based icons, or an Icon object. A name
            // is matched against IconHelper.IconMap keys by simple type name, and the last match
            // wins. With no match, the icon stays as the base set it.
            info.TryGetValue("Icon", typeof(object), out val);
            if (val != null)
            {
                var iconTypeString = val as string;
                if (iconTypeString != null)
                {
                    foreach (var item in
                        IconHelper.IconMap.Where(item => item.Key.Name == iconTypeString))
                    {
                        Icon = item.Value;
                    }
                }
                else
                {
                    Icon = val;
                }
            }
            InstrumentStream = info.GetValue<Stream>("m_CustomInstrumentStream");
            info.TryGetValue("CustomSupportedBaseType", out customSupportedBaseType);
            info.TryGetValue("CustomSupportedVariableCharacteristics", out customSupportedVariableCharacteristics);
            info.TryGetValue("CustomMaxConnections", out customMaxConnections);
            info.TryGetValue("SupportsConnectionAssignment", out supportsConnectionAssignment);
            // Connection-assignment attributes are restored only when all four values are present
            // and the flag is true. Otherwise the attributes from the base deserialization are
            // kept.
            if (supportsConnectionAssignment && customSupportedBaseType != null && customSupportedVariableCharacteristics != null && customMaxConnections.HasValue)
            {
                SupportedVariableCharacteristics =
                    new VariableCharacteristicAttribute(customSupportedVariableCharacteristics);
                SupportedMainVariable =
                    new SupportedMainVariableAttribute(customSupportedVariableCharacteristics);
                SupportedDataTypes = new SupportedDataTypeAttribute(customSupportedBaseType);
                MaxConnections = customMaxConnections.Value;
            }
            int ver;
            // Fields are gated by the stored version: DefaultInstrument exists from version 3 and
            // UserCustomLibraryElement from version 4. Without a version entry, both keep their
            // defaults.
            if (info.TryGetValue("CustomLibraryElement.Version", out ver))
            {
                if (ver >= 3)
                {
                    DefaultInstrument = info.GetBoolean("DefaultInstrument");
                }
                if (ver >= 4)
                {
                    UserCustomLibraryElement = info.GetBoolean("UserCustomLibraryElement");
                }
            }
        }

        /// <summary>
        /// Creates the default instrument.
        /// </summary>
        /// <param name="container">A reference to the container where to create the instrument.</param>
        /// <param name="name">The name of the new instrument.</param>
        /// <param name="rectPos">The position of the new instrument.</param>
        /// <param name="createParent">Parent needed to create this instrument.</param>
        /// <returns>A reference to the instrument.</returns>
        public override object CreateInstrument(object container, string name, Rectangle rectPos, object createParent)
        {
            List<InstrumentCore> instruments = null;
            using (Logger.Instance.TimedTraceInfo("Called CreateInstrument of the CustomLibraryElement '" + Name + "' with name: " + name))
            {
                var ic = container as InstrumentManager;
                if (ic != null)
                {
                    // Window layering is suspended for the whole creation and applied once
                    // afterwards for rectPos. Without that, it would run for every instrument
                    // added.
                    ic.AllowWindowLayering = false;
                    ic.ConnectToLibrary(this, true);
                    var myCommand = ic.StartUndoStack(Resources.UNDO_InstrumentCreate);
                    try
                    {
                        if (InstrumentStream != null)
                        {
                            // The stream is rewound because the same element can create
                            // instruments many times, and each creation reads it from the start.
                            InstrumentStream.Position = 0;
                            // FormatterAssemblyStyle.Simple matches types by assembly name without
                            // version, so streams written by a different build of an instrument
                            // assembly still resolve.
                            var formatter = new BinaryFormatter
                            {
                                Binder = new InstrumentDeserializationBinder(),
                                AssemblyFormat = FormatterAssemblyStyle.Simple
                            };
                            var deserializeObject = formatter.Deserialize(InstrumentStream);
                            var deserializedInstruments = deserializeObject as ISelectionList;
                            if (deserializedInstruments != null)
                            {
                                instruments = new List<InstrumentCore>();
                                instruments.AddRange(deserializedInstruments.ToArray());
                            }
                            else
                            {
                                instruments = deserializeObject as List<InstrumentCore>;
                            }
                            if (instruments != null && instruments.Count > 0)
                            {
                                foreach (var inst in instruments)
                                {
                                    SetNeedNewNameProperty(inst);
                                }
                            }
                            if (instruments != null)
                            {
                                // disable invalidation when invariants are connected.
                                ic.ContainerWindow.TransparentWindow.AllowInvalidate = false;
                                var multiAccessStream = InstrumentStream as MultiAccessStream;
                                ic.DeserializeList(instruments, ref multiAccessStream, true, true, true, false);
                                // enable invalidation again.
                                ic.ContainerWindow.TransparentWindow.AllowInvalidate = true;
                                var instrumentNames = new List<string>();
                                // rename the instruments and disable the flag for the custom naming.
                                foreach (var inst in instruments)
                                {
                                    // Both branches clear the name and then assign the requested
                                    // one. The group branch also binds this element as the
                                    // instrument's attributes when no name was given, connection
                                    // assignment is supported and no attributes are set yet.
                                    if (string.IsNullOrEmpty(name) && supportsConnectionAssignment &&
                                        inst is IGroupInstrumentCore)
                                    {
                                        inst.Name = string.Empty;
                                        inst.Name = name;
                                        if (inst.InstrumentAttributes == null)
                                        {
                                            inst.InstrumentAttributes = this;
                                        }
                                    }
                                    else
                                    {
                                        inst.Name = string.Empty;
                                        inst.Name = name;
                                    }
                                    
                                    instrumentNames.Add(inst.Name);
                                }
                                // Get the position out of the instruments and compare them with the custom library element position
                                // If there is a difference, set the differnce to each instrument position
                                var oldPos = instruments.GetPosition();
                                // Positioning takes two steps. The group is first moved to
                                // DefaultPosition at its current size, then mapped onto rectPos.
                                // For example, oldPos (10,10,100,50) with DefaultPosition (0,0)
                                // becomes (0,0,100,50), and is then placed at rectPos.
                                instruments.SetPosition(oldPos, new Rectangle(DefaultPosition, oldPos.Size));
                                instruments.SetPosition(instruments.GetPosition(), rectPos);
                                // store name of the group instruments
                                List<string>.Enumerator enumerator = instrumentNames.GetEnumerator();
                                foreach (var inst in instruments)
                                {
                                    if (enumerator.MoveNext())
                                    {
                                        inst.Name = enumerator.Current;
                                        inst.Invalidate();
                                    }
                                    if (myCommand != null)
                                    {
                                        // Only top-level groups get an undo entry. Nested
                                        // instruments are assumed to be covered by their parent's
                                        // entry.
                                        if (inst is GroupInstrumentCore && inst.Parent == null)
                                        {
                                            myCommand.Add(new InstrumentCreateObject(ic, inst));
                                        }
                                    }
                                }
                                if (instruments.Count > 0)
                                {
                                    if (instruments.Count == 1)
                                    {
                                        var args = new InstrumentCreateEventArgs
                                        {
                                            Position = rectPos,
                                            IsPasted = false,
                                            FireEvent = false,
                                            ParentInstrument = null,
                                            CreatedInstrument = instruments[0]
                                        };
                                        FireCreateInstrument(args);
                                    }
                                    ((IInstrumentContainerSite)ic).InstrumentCreationCompleted(instruments);
                                    ((IInstrumentContainerSite)ic).InstrumentCreationCompleted();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.TraceWarning("Exception while creating the custom instrument: \r" + ex);
                        MessageHandlerAccess.Instance.SubmitMessage(new ErrorInstrumentCreation());
                    }
                    if (myCommand != null)
                    {
                        myCommand.StopRecording();
                    }
                    ic.DisconnectFromLibrary(this);
                    ic.AllowWindowLayering = true;
                    // A single instrument is returned unwrapped. Otherwise the list is returned,
                    // which may be empty or null; it is also null when the container is not an
                    // InstrumentManager.
                    if (instruments != null && instruments.Count > 0)
                    {
                        ic.ApplyWindowLayering(rectPos);
                        if (instruments.Count == 1)
                        {
                            return instruments[0];
                        }
                    }
                }
            }
            return instruments;
        }

        /// <summary>
        /// Used to serialize this object.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Internal information.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CustomLibraryElement.Version", Version);
            info.AddValue("DisplayName", DisplayName);
            info.AddValue("DefaultSize", DefaultSize);
            // Only a Type, stored by name, or an Icon is written. Any other icon value is left out
            // and comes back from the base data on load.
            var deClass = Icon as Type;
            if (deClass != null)
            {
                info.AddValue("Icon", deClass.Name);
            }
            else
            {
                var icon = Icon as Icon;
                if (icon != null)
                {
                    info.AddValue("Icon", icon);
                }
            }
            info.AddValue("m_CustomInstrumentStream", InstrumentStream);
            info.AddValue("CustomSupportedBaseType", customSupportedBaseType);
            info.AddValue("CustomSupportedVariableCharacteristics", customSupportedVariableCharacteristics);
            info.AddValue("CustomMaxConnections", customMaxConnections);
            info.AddValue("SupportsConnectionAssignment", supportsConnectionAssignment);
            info.AddValue("DefaultInstrument", DefaultInstrument);
            // This stores whether an owner resolves, not the flag itself. Reading Owner here can
            // also assign OwnerInternal as a side effect.
            info.AddValue("UserCustomLibraryElement", Owner != null);
        }
        #endregion

        /// <summary>
        /// Deletes the current selected item.
        /// </summary>
        public void Remove()
        {
            var ownerLocal = Owner;
            if (ownerLocal != null)
            {
                ownerLocal.RemoveElement(this);
                ownerLocal.IsDirty = true;
            }
        }

        

        /// <summary>
        /// Flattens nested groups into their non-group leaves. Groups themselves are not included.
        /// A null or non-instrument argument gives an empty result.
        /// </summary>
        private IEnumerable<IInstrumentCore> GetChildInstruments(IGroupInstrumentCore groupInstrument)        
        {
            var childs = new List<IInstrumentCore>();
            var group = groupInstrument as IInstrumentCore;
            if (group?.Childs != null)
            {
                foreach (IInstrumentCore child in group.Childs)
                {
                    var childGroup = child as IGroupInstrumentCore;
                    if (childGroup != null)
                    {
                        childs.AddRange(GetChildInstruments(childGroup));
                    }
                    else
                    {
                        childs.Add(child);
                    }
                }
            }
            return childs;
        }

        /// <summary>
        /// Writes depth-first with children before their parent, because the reading side consumes
        /// the property-exchange data from the shared stream in this same order. A null list writes
        /// nothing.
        /// </summary>
        private void SerializeList(IInstrumentList instrumentList, ref MultiAccessStream stream)
        {
            if (instrumentList != null)
            {
                foreach (InstrumentCore instr in instrumentList)
                {
                    SerializeList(instr.Childs, ref stream);
                    instr.DoPropExchange(ref stream, false);
                }
            }
        }

        /// <summary>
        /// Marks every InstrumentCore in the tree, groups included, so each gets a new name before
        /// its creation event. Objects that are not InstrumentCore are ignored.
        /// </summary>
        private void SetNeedNewNameProperty(object instrument)
        {
            if (instrument is GroupInstrumentCore)
            {
                ((InstrumentCore)instrument).NeedNewNameBeforeEventCreation = true;
                foreach (object child in ((InstrumentCore)instrument).Childs)
                {
                    SetNeedNewNameProperty(child);
                }
            }
            else
            {
                if (instrument is InstrumentCore)
                {
                    ((InstrumentCore)instrument).NeedNewNameBeforeEventCreation = true;
                }
            }
        }

        private void UpdateConnectionAssignmentParameter(IInstrumentCore instrument)
        {
            if (instrument != null)
            {
                // Only leaf instruments inside a group count. A non-group instrument gives an
                // empty set, so connection assignment stays off.
                var connectableInstruments =
                        GetChildInstruments(instrument as IGroupInstrumentCore)
                            .OfType<IConnectableInstrument>()
                            .Where(c => c.IsConnectionAssignmentEnabled()).ToArray();
                if (connectableInstruments.Any())
                {
                    supportsConnectionAssignment = true;
                    var varChar = new List<VaVariableCharacteristicsConstants>();
                    var baseTypes = new List<BaseType>();
                    foreach (var child in connectableInstruments.OfType<IInstrumentCore>())
                    {
                        var characteristicAttr = Attribute.GetCustomAttribute(child.GetType(), typeof (VariableCharacteristicAttribute)) as VariableCharacteristicAttribute;
                        var supportedTypeAttr = Attribute.GetCustomAttribute(child.GetType(), typeof(SupportedDataTypeAttribute)) as SupportedDataTypeAttribute;
                        if (characteristicAttr != null)
                        {
                            varChar.AddRange(characteristicAttr.VariableCharacteristics);
                        }
                        if (supportedTypeAttr != null)
                        {
                            baseTypes.AddRange(supportedTypeAttr.SupportedTypes);
                        }
                    }
                    // Readable and index-based variables imply extra access rights. Stimulus in
                    // and out visibility is always added. Duplicates are then removed.
                    if (varChar.Contains(VaVariableCharacteristicsConstants.VA_IDENTIFIER_CONTAINS_INDEX)) // add index variable write access also
                    {
                        varChar.Add(VaVariableCharacteristicsConstants.VA_VARIABLE_IS_WRITEABLE);
                    }
                    if (varChar.Contains(VaVariableCharacteristicsConstants.VA_VARIABLE_IS_READABLE)) // add initial value read access also
                    {
                        varChar.Add(VaVariableCharacteristicsConstants.VA_EXPLICIT_VARIABLE_INITIAL_VALUE_READ_ACCESS);
                    }                    
                    varChar.Add(VaVariableCharacteristicsConstants.VA_EXPLICIT_VARIABLE_STIMULUS_IN_VISIBLE);
                    varChar.Add(VaVariableCharacteristicsConstants.VA_EXPLICIT_VARIABLE_STIMULUS_OUT_VISIBLE);
                    var allDistinctCharacteristic = varChar.Distinct().ToArray();
                    var allDistinctTypes = baseTypes.Distinct().ToArray();
                    customSupportedVariableCharacteristics = allDistinctCharacteristic;
                    customSupportedBaseType = allDistinctTypes;
                    // The maximum is the total number of assignments across all enabled
                    // connectable leaves. For example, leaves with 2 and 3 assignments allow 5.
                    this.customMaxConnections = connectableInstruments.SelectMany(i => i.GetConnectionAssignments()).Count();
                    SupportedVariableCharacteristics =
                        new VariableCharacteristicAttribute(customSupportedVariableCharacteristics);
                    SupportedMainVariable =
                        new SupportedMainVariableAttribute(customSupportedVariableCharacteristics);
                    SupportedDataTypes = new SupportedDataTypeAttribute(customSupportedBaseType);
                    MaxConnections = customMaxConnections.Value;
                    Icon = typeof(GroupConnectionAssignmentIcon);
                }
            }
        }

        public class GroupConnectionAssignmentIcon : IInstrumentIcon
        {
            private static readonly Bitmap Bitmap;
            private static readonly Icon Icon1;

            public Icon Icon
            {
                get { return Icon1; }
            }

            /// <summary>
            /// Runs once per type. The icon is built from an HICON created from the resource
            /// bitmap, and it lives for the rest of the process.
            /// </summary>
            static GroupConnectionAssignmentIcon()
            {
                Bitmap = Resources.ConnectionAssignment;

                Icon1 = Icon.FromHandle(Bitmap.GetHicon());
            }
        }

        public class GroupIcon : IInstrumentIcon
        {
            private static readonly Bitmap Bitmap;
            private static readonly Icon Icon1;

            public Icon Icon
            {
                get
                {
                    return Icon1;
                }
            }

            static GroupIcon()
            {
                Bitmap = Resources.GroupImage;
                Icon1 = Icon.FromHandle(Bitmap.GetHicon());
            }
        }
    }

    /// <summary>
    /// An instrument library in the Layouter.
    /// </summary>
    [Serializable]
    public class InstrumentLibrary : IInstrumentLibrary
    {
        private IViInstrumentLibrary automationObject;
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentLibrary"/> class.
        /// </summary>
        /// <param name="pathToIlbFile">The path to an Instrument Library file.</param>
        public InstrumentLibrary(string pathToIlbFile)
        {
            LibraryElementList = new List<ILibraryElement>();

            Name = Path.GetFileNameWithoutExtension(pathToIlbFile);
            ILBFilePath = pathToIlbFile;
            Load();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentLibrary"/> class.
        /// This constructor is used in the undo service mainly nut may also be used by client code.
        /// </summary>
        /// <param name="il">The instrument library to clone</param>
        public InstrumentLibrary(InstrumentLibrary il)
        {
            // Only the name is copied. The new library has no elements, no file path, and is not
            // loaded.
            LibraryElementList = new List<ILibraryElement>();
            Name = il.Name;
        }

        /// <summary>
        /// Gets a copy of the value of the instrument library automation object.
        /// </summary>
        public IViInstrumentLibrary AutomationObject
        {
            get
            {
                return automationObject ?? (automationObject = new InstrumentLibraryAutomation(this));
            }
        }

        /// <summary>
        /// Gets a reference to the absolute file path of an Instrument Library file.
        /// </summary>
        /// <returns>
        /// The absolute file path of an Instrument Library file.
        /// </returns>
        public string ILBFilePath { get; }

        /// <summary>
        /// Gets or sets a list of instrument library elements.
        /// </summary>
        /// <returns>
        /// A list of instrument library elements.
        /// </returns>
        public List<ILibraryElement> LibraryElementList { get; set; }

        /// <summary>
        /// Gets a array of <see cref="ILibraryElement"/>
        /// </summary>
        public ILibraryElement[] LibraryElements { get { return LibraryElementList.ToArray(); } }

        /// <summary>
        /// Gets or sets the name of the instrument library.
        /// </summary>
        /// <returns>
        /// The name of the instrument library.
        /// </returns>
        public string Name { get; set; }

        /// <summary>
        /// Gets a flag indicating whether the library has unsaved changes.
        /// </summary>
        protected virtual bool IsDirtyInternal
        {
            // The base library never reports changes, and assignments to this property are
            // ignored.
            get { return false; }
            set { }
        }

        /// <summary>
        /// The default implementation loads the child library from the path to the
        /// Instrument Libary file.
        /// A missing file is ignored.
        /// </summary>
        protected internal virtual void Load()
        {
            try
            {
                // A missing file leaves the library empty. Any other I/O error propagates to the
                // caller.
                Load(ILBFilePath); // This must throw an exception when the wanted file doesn't exist.
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// Loads the ILB file
        /// </summary>
        /// <param name="fullFilePath">the path to the ILB file</param>
        protected void Load(string fullFilePath)
        {
            var stream = File.OpenRead(fullFilePath);
            var formatter = new BinaryFormatter
            {
                Binder = new InstrumentDeserializationBinder(),
                AssemblyFormat = FormatterAssemblyStyle.Simple
            };
            // The file holds consecutive serialized elements and is read until the end. Regular
            // elements are kept only if their attributes were filled; custom elements are always
            // kept.
            while (stream.Position != stream.Length)
            {
                try
                {
                    var le = (LibraryElement) formatter.Deserialize(stream);
                    if (le.AttributesFilled || le is CustomLibraryElement)
                    {
                        var cle = le as CustomLibraryElement;
                        if (cle != null)
                        {
                            cle.OwnerInternal = this;
                            // In a non-custom library the flag is cleared, so Owner does not
                            // resolve these elements to some other custom library.
                            if (!(this is CustomInstrumentLibrary))
                            {
                                cle.UserCustomLibraryElement = false;
                            }
                        }
                        LibraryElementList.Add(le);
                    }
                }
                catch (Exception ex)
                {
                    // swallow up
                    if (!(ex is TargetInvocationException)) // if there is already another error thrown during library loading
                    {
                        if (ex is InvalidCastException) // if an attribute of an instrument is casted wrongly or the library contains wrong instruments
                        {
                            throw;
                        }
                    }
                }
            }

            stream.Close();
        }

        /// <summary>
        /// This method may be model specific implemented to remove a library element. 
        /// The default implementation does nothing.
        /// </summary>
        /// <param name="element">The element to remove.</param>
        protected virtual void RemoveElementInternal(LibraryElement element)
        {
        }

        /// <summary>
        /// This method may be model specific implemented to save changes. 
        /// The default implementation does nothing.
        /// </summary>
        protected virtual void SaveInternal()
        {
        }
    }
    /// <summary>
    /// used for creation of instruments in the layouter
    /// </summary>
    internal class InstrumentCreateEventArgs :
        EventArgs, IInstrumentCreateEventArgs
    {
        /// <summary>
        /// Gets or sets a reference to a created instrument.
        /// </summary>
        public object CreatedInstrument { get; set; }

        /// <summary>
        /// Should be set to TRUE when the instrument should be sent to the
        /// toolbox.
        /// </summary>
        public bool FireEvent { get; set; }

        /// <summary>
        /// References the type of the instrument to create.
        /// </summary>
        public Type InstrumentType { get; set; }

        /// <summary>
        /// Stores flags whether the action is part of a paste operation.
        /// </summary>
        public bool IsPasted { get; set; }

        /// <summary>
        /// Stores a reference to the parent instrument.
        /// </summary>
        public object ParentInstrument { get; set; }

        /// <summary>
        /// Specifies the position of the new instrument.
        /// </summary>
        public Rectangle Position { get; set; }

        /// <summary>
        /// Stores the prop exchange which can used to deserialize the new
        /// instrument.
        /// </summary>
        public object PropExchange { get; set; }

        /// <summary>
        /// frees associated data used to create instruments
        /// </summary>
        public void Dispose()
        {
            // Clears all references so the created instrument and parent are no longer held by
            // these arguments.
            CreatedInstrument = null;
            InstrumentType = null;
            ParentInstrument = null;
            PropExchange = null;
        }
    }
}
