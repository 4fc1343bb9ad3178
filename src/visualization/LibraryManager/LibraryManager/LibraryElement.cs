namespace torneTec.Visualization.Layouter
{
    #region Using directives

    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using torneTec.Visualization.Automation;
    using torneTec.Visualization;
    using System.Drawing;
    #endregion Using directives

    /// <summary>
    /// This class implements the ILibraryElement interface. 
    /// An object of this class hold the instrument type and the instrument attributes. 
    /// </summary>
    [Serializable]
    public class LibraryElement :
        InstrumentAttributes, ILibraryElement, IInstrumentAttributes, ISerializable
    {
        /// <summary>
        /// This field is used to save the help id attribute.
        /// </summary>
        private HelpIDAttribute helpIdAttribute;

        /// <summary>
        /// Determines whether an instrument will be created with the focus.
        /// </summary>
        private bool setFocus;

        /// <summary>
        /// The inner automation object.
        /// </summary>
        private LibraryElementAutomation automationObject;

        #region properties

        /// <summary>
        /// Gets the automation object.
        /// </summary>
        public virtual IViInstrumentType AutomationObject => this.automationObject ?? (this.automationObject = new LibraryElementAutomation(this));

        /// <summary>
        /// Gets or sets the instrument type internally.
        /// </summary>
        /// <value>
        /// The instrument type internally.
        /// </value>
        protected Type InstrumentTypeInternal
        {
            get;
            set;
        }

        #endregion properties

        /// <summary>
        /// Occurs when [default instrument changed].
        /// </summary>
        public event EventHandler DefaultInstrumentChanged;

        #region LibraryElement constructor

        /// <summary>
        /// Initializes a new instance of the LibraryElement class.
        /// </summary>
        /// <param name="instrumentType">Defines the type of the instrument of this library element.</param>
        public LibraryElement( Type instrumentType ) : base( instrumentType )
        {
            // The type is assigned and Initialize runs before the null check, so this also happens
            // when instrumentType is null.
            InstrumentTypeInternal = instrumentType;
            Initialize( InstrumentTypeInternal );

            // The help id attribute is read only for a non-null type; otherwise helpIdAttribute
            // stays null and HelpID returns -1.
            if( instrumentType != null )
            {
                InstrumentTypeInternal = instrumentType;  
                Initialize( InstrumentTypeInternal );

                //reads the help id attribute
                helpIdAttribute = System.Attribute.GetCustomAttribute( InstrumentTypeInternal,
                                                                       typeof( HelpIDAttribute ) ) as HelpIDAttribute;
            }

        }

        /// <summary>
        /// Special constructor for deserialization.
        /// </summary>
        /// <param name="info">Serialization info for the object.</param>
        /// <param name="context">Streaming context info for the object.</param>
        protected LibraryElement( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            // Streams with version 2 hold the type name and the assembly simple name as strings.
            // Streams without the entry, or with any other value, hold a Type object under
            // "m_InstrumentType".
            info.TryGetValue( "LibraryElementVersion", typeof( int ), out var version );
            if( version is int intVersion && intVersion == 2 )
            {
                // This is the Type.ToString() text written by GetObjectData, resolved below
                // against the named assembly.
                string instrumentType = info.GetString( "m_InstrumentType" );
                string assemblyName = info.GetString( "m_AssemblyName" );

                // An already loaded assembly with the same simple name is preferred, so the type
                // comes from the copy in use. Assembly.Load runs only when none matches and throws
                // if the assembly cannot be found.
                Assembly foundAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault( a => a.GetName().Name == assemblyName );
                if( foundAssembly == null )
                {
                    foundAssembly = Assembly.Load( assemblyName );
                }

                // Assembly.GetType(string) returns null when the name is not in that assembly.
                InstrumentTypeInternal = foundAssembly.GetType( instrumentType );
            }
            else
            {
                InstrumentTypeInternal = info.GetValue<Type>( "m_InstrumentType" );
            }

            // The base InstrumentType is set to the same resolved type, so both properties agree
            // after deserialization.
            InstrumentType = InstrumentTypeInternal;
            Initialize( InstrumentTypeInternal );

            //reads the help id attribute
            helpIdAttribute = System.Attribute.GetCustomAttribute( InstrumentTypeInternal,
                                                                   typeof( HelpIDAttribute ) ) as HelpIDAttribute;
        }

        #endregion LibraryElement constructor

        #region FireCreateInstrument

        /// <summary>
        /// Fires the create instrument.
        /// </summary>
        /// <param name="eventArgs">The event args.</param>
        /// <returns>
        /// <see cref="IInstrumentCore"/>
        /// </returns>
        protected IInstrumentCore FireCreateInstrument( IInstrumentCreateEventArgs eventArgs )
        {
            // Returns null when no handler is attached or when the handler leaves
            // CreatedInstrument unset or not an IInstrumentCore. Handlers return their result
            // through eventArgs.
            IInstrumentCore instrCore = null;
            if( CreateInstrumentEvent != null )
            {
                CreateInstrumentEvent( eventArgs );

                instrCore = eventArgs.CreatedInstrument as IInstrumentCore;
            }
            return instrCore;
        }

        #endregion FireCreateInstrument

        #region CreateInstrument

        /// <summary>
        /// Occurs when [create instrument event].
        /// </summary>
        public event InstrumentCreateEventHandler CreateInstrumentEvent;

        /// <summary>
        /// Implements the ILibraryElement.CreateInstrument method.
        /// </summary>
        /// <param name="container">The container for the new instrument that means the IInstrumentManager.</param>
        /// <param name="focus">
        /// 	<c>true</c> if focus should be set; otherwise, <c>false</c>.
        /// </param>
        /// <param name="createParent">The create.</param>
        /// <returns>
        /// The new instance.
        /// </returns>
        public object CreateInstrument( object container, object createParent, bool focus )
        {
            // Focus travels through a field because the overloads below take no focus argument.
            // Afterwards it is set to true, so later calls through the other overloads also use
            // true.
            this.setFocus = focus;
            object ret = this.CreateInstrument( container, createParent );
            this.setFocus = true; //reset to default
            return ret;
        }

        /// <summary>
        /// Creates the instrument.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="createParent">The create parent.</param>
        /// <returns>
        /// The created instrument.
        /// </returns>
        public object CreateInstrument( object container, object createParent )
        {
            // Position and size come from the attribute defaults.
            return CreateInstrument( container, new Rectangle( this.DefaultPosition, DefaultSize ), createParent );
        }

        /// <summary>
        /// Implements the ILibraryElement.CreateInstrument method.
        /// </summary>
        /// <param name="container">The container for the new instrument that means the IInstrumentManager.</param>
        /// <param name="rectPos">The position and size of the new instrument.</param>
        /// <param name="createParent">The create.</param>
        /// <returns>
        /// The new instance.
        /// </returns>
        public object CreateInstrument( object container, Rectangle rectPos, object createParent )
        {
            // Instruments created through this overload get an empty name.
            return CreateInstrument( container, string.Empty, rectPos, createParent );
        }

        /// <summary>
        /// Creates an instrument and inserts it into the container with its name and position.
        /// </summary>
        /// <param name="container">The instrument container.</param>
        /// <param name="name">The name of the instrument.</param>
        /// <param name="rectPos">The position and size of the instrument.</param>
        /// <param name="createParent">The create parent.</param>
        /// <returns>
        /// The newly created instrument.
        /// </returns>
        public virtual object CreateInstrument( object container,
                                                string name,
                                                Rectangle rectPos,
                                                object createParent )
        {
            // The result is null unless the container is an InstrumentManager and the handler
            // creates an InstrumentCore.
            InstrumentCore ic = null;
            if( container is IInstrumentManager )
            {
                IInstrumentCore parentInstrumentCore = null;
                InstrumentManager im = container as InstrumentManager;
                if( im != null )
                {
                    // Layering stays off while the instrument is created. It is switched back on
                    // and applied at rectPos after creation.
                    im.AllowWindowLayering = false;
                    // The connection is released by DisconnectFromLibrary after creation.
                    im.ConnectToLibrary( this, false ); // Needed for the create command.

                    // One args object serves both the optional parent creation and the instrument
                    // itself. The fields are overwritten before the second fire.
                    var iceArgs = new InstrumentCreateEventArgs();

                    // Check if this instrument is a part of a parent
                    if( !string.IsNullOrEmpty( RequiredArrayInstrument ) )
                    {
                        var parentInstrument = createParent as InstrumentCore;
                        // A non-null createParent that is not an InstrumentCore leaves the parent
                        // null and does not trigger creating one. An InstrumentCore is accepted
                        // only when its runtime type name equals RequiredArrayInstrument.
                        if( createParent != null && ( parentInstrument == null || parentInstrument.GetType().Name == RequiredArrayInstrument ) )
                        {
                            parentInstrumentCore = parentInstrument;
                        }
                        else
                        {
                            // Otherwise the libraries are searched for the element whose type name
                            // matches RequiredArrayInstrument, and a parent is created at the same
                            // rectangle.
                            ILibraryManager libMgr = ServiceProvider.Instance.GetService<ILibraryManager>();
                            if( libMgr != null )
                            {
                                foreach( IInstrumentLibrary instrumentLibrary in libMgr.Libraries )
                                {
                                    foreach( ILibraryElement le in instrumentLibrary.LibraryElements )
                                    {
                                        var libElem = le as LibraryElement;
                                        if( libElem != null && libElem.InstrumentTypeInternal.Name == RequiredArrayInstrument )
                                        {
                                            iceArgs.InstrumentType = libElem.InstrumentTypeInternal;
                                            iceArgs.Position = rectPos;
                                            iceArgs.IsPasted = false;
                                            iceArgs.FireEvent = true;
                                            // FireEvent is true for the parent and false for the
                                            // child below.
                                            parentInstrumentCore = FireCreateInstrument( iceArgs );
                                            break;
                                        }
                                    }

                                    // The search stops at the first library that produced a
                                    // parent. If creation returned null, the search goes on with
                                    // the next library.
                                    if( parentInstrumentCore != null )
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if( createParent != null )
                    {
                        parentInstrumentCore = createParent as InstrumentCore;
                    }

                    // The internal type is preferred; the base InstrumentType is the fallback when
                    // it is null.
                    iceArgs.InstrumentType = InstrumentTypeInternal ?? InstrumentType;
                    iceArgs.Position = rectPos;
                    iceArgs.IsPasted = false;
                    iceArgs.FireEvent = false;
                    iceArgs.ParentInstrument = parentInstrumentCore;

                    // Fire create instrument event and get created instrument.
                    ic = FireCreateInstrument( iceArgs ) as InstrumentCore;

                    if( ic != null )
                    {
                        // The name is set after creation and before FireInstrumentCreated, so
                        // listeners see it.
                        ic.Name = name;
                        im.FireInstrumentCreated( ic, false, setFocus, false );
                    }

                    im.DisconnectFromLibrary( this );
                    im.AllowWindowLayering = true;
                    im.ApplyWindowLayering( rectPos ); // Does the same as ApplyWindowLayeringTopMost() on button press.
                    ( (IInstrumentContainerSite)im ).InstrumentCreationCompleted( ic );
                    iceArgs.Dispose();
                }
            }

            return ic;
        }
        #endregion CreateInstrument

        /// <summary>
        /// Gets or sets a value indicating whether [default instrument].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [default instrument]; otherwise, <c>false</c>.
        /// </value>
        public bool DefaultInstrument
        {
            get; set;
        }

        /// <summary>
        /// Retrieves the help id.
        /// </summary>
        /// <value>
        /// The help id.
        /// </value>
        public int HelpID
        {
            // -1 means the type carries no HelpIDAttribute.
            get { return helpIdAttribute?.HelpID ?? -1; }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        public string FullName
        {
            get
            {
                string name = Name;
                // Real instrument types are identified by their assembly qualified name. For a
                // null type or CustomLibraryElement itself, Name is used.
                if( InstrumentTypeInternal != null && InstrumentTypeInternal != typeof( CustomLibraryElement ) )
                {
                    name = InstrumentTypeInternal.AssemblyQualifiedName;
                }
                return name;
            }
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // Version 2 is the marker the deserialization constructor checks. The type is stored
            // as strings, and the assembly only by simple name, with no version.
            info.AddValue( "LibraryElementVersion", 2 );
            info.AddValue( "m_InstrumentType", InstrumentTypeInternal.ToString() );
            info.AddValue( "m_AssemblyName", InstrumentTypeInternal.Assembly.GetName().Name );
        }
    }
}
