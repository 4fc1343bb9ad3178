namespace torneTec.Visualization.Layouter
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using torneTec.Common.ServiceProviderInterfaces;
    using torneTec.Common.Types;
    using torneTec.Common.Types.Utilities;
    using torneTec.Visualization.Searching;
    using torneTec.Visualization.Automation;
    using System.Windows.Forms;
    using System.IO;
    #endregion Using directives

    /// <summary>
    /// This class implements the ILibraryManager interface. It's used for managing
    /// instrument libraries inside ConfigurationDesk.
    /// </summary>
    [Guid( "A61ADBFE-B4EA-4C47-97E6-0F971D21EF08" )]
    public class LibraryManager : ILibraryManager, IClientComponent
    {
        #region types

        /// <summary>
        /// The inner automation object.
        /// </summary>
        private LibraryManagerAutomation automationObject;

        #endregion types

        #region properties

        /// <summary>
        /// Gets the automation object.
        /// </summary>
        public IViInstrumentLibraries AutomationObject => this.automationObject ?? (this.automationObject = new LibraryManagerAutomation( this ));

        /// <summary>
        /// The custom instrument library.
        /// </summary>
        public CustomInstrumentLibrary CustomLibrary
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the default instruments UDO.
        /// </summary>
        /// <value>The default instruments UDO.</value>
        public IDefaultInstrumentsUDO DefaultInstrumentsUDO
        {
            get
            {
                return defaultInstrumentsUdo;
            }
        }
        /// <summary>
        /// The default instruments UDO.
        /// </summary>
        private DefaultInstrumentsUDO defaultInstrumentsUdo;

        /// <summary>
        /// Path to the ilb files.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets all instrument libraries.
        /// </summary>
        public IInstrumentLibrary[] Libraries
        {
            get
            {
                // Returns a copy, so changes to the array do not affect the managed list. This is
                // null until Initialize has run.
                return libraries?.ToArray();
            }
        }

        /// <summary>
        /// The instrument libraries.
        /// </summary>
        private List<IInstrumentLibrary> libraries;

        /// <summary>
        /// Gets all instrument libraries internally.
        /// </summary>
        /// <value>The instrument libraries.</value>
        internal List<IInstrumentLibrary> LibrariesInternal
        {
            get { return libraries; }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Gets an unique instrument name (without "Custom" at the beginning).
        /// </summary>
        /// <param name="ic">The instrument, of which a unique name will be determined.</param>
        /// <returns>An unique instrument name.</returns>
        public string GetUniqueInstrumentName( IInstrumentCore ic )
        {
            // Name source order: attribute DisplayName, then "Group" for group instruments, then
            // the instrument's own Name.
            string name = "Instrument";

            if( ic != null )
            {
                if( ic.InstrumentAttributes != null )
                {
                    name = ic.InstrumentAttributes.DisplayName;
                }
                else if( ic is GroupInstrumentCore )
                {
                    name = "Group";
                }
                else
                {
                    name = ic.Name;
                }
            }

            // Numbering starts at 1 and takes the first free number. For example, "Gauge" yields
            // "CustomGauge_1", or "CustomGauge_2" if the first is taken.
            int cnt = 0;
            string firstPart = "Custom" + name + "_";
            string uniqueName = firstPart + ++cnt;
            while( InstrumentNameExists( uniqueName ) )
            {
                uniqueName = firstPart + ++cnt;
            }

            return uniqueName;
        }

        /// <summary>
        /// Imports a ILB file.
        /// </summary>
        /// <param name="pathToIlbFile">The path to ILB file.</param>
        /// <returns>Elements imported from the library.</returns>
        public List<ILibraryElement> Import( string pathToIlbFile )
        {
            // The returned list is the imported library's own element list. Only
            // CustomLibraryElement entries are also added to CustomLibrary.
            List<ILibraryElement> newLibraryElements = new List<ILibraryElement>();
            try
            {
                InstrumentLibrary newLibrary = new InstrumentLibrary( pathToIlbFile );
                newLibraryElements = newLibrary.LibraryElementList;
                
                foreach( ILibraryElement le in newLibrary.LibraryElementList )
                {
                    CustomLibraryElement newLibraryElement = le as CustomLibraryElement;
                    if( newLibraryElement != null )
                    {
                        newLibraryElement.Owner = CustomLibrary;
                        // On a DisplayName clash in any library, both Name and DisplayName are
                        // replaced by the generated name.
                        if( InstrumentNameExists( newLibraryElement.Name ) )
                        {
                            newLibraryElement.Name = newLibraryElement.DisplayName = GetUniqueInstrumentName( newLibraryElement );
                        }
                        CustomLibrary.LibraryElementList.Add( newLibraryElement );
                    }
                }
            }
            catch( System.InvalidCastException )
            {
                // An InvalidCastException while reading the file is shown to the user and yields
                // an empty result. Other exceptions propagate to the caller.
                MessageBox.Show( global::LibraryManager.Properties.Resource.IMPORT_NO_CUSTOM_LIBRRAY,
                    global::LibraryManager.Properties.Resource.MESSAGEBOX_NAME_STRING,MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    newLibraryElements.Clear();
            }
            return newLibraryElements;
        }

        /// <summary>
        /// Initializes the specified path to ilb files.
        /// </summary>
        /// <param name="pathToIlbFiles">The path to the library files.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public void Initialize( string pathToIlbFiles, ISpServiceProvider serviceProvider )  
        {
            // Only register this service if it's not already registered
            if( serviceProvider != null && serviceProvider.GetService( typeof( ILibraryManager ).GUID ) == null )
            {
                // An already registered ILibraryManager is kept; this instance is not put in its
                // place.
                serviceProvider.RegisterService( this, typeof( ILibraryManager ).GUID );
            }

            FilePath = pathToIlbFiles;

            // Create the libraries list
            libraries = new List<IInstrumentLibrary>();

            // Loop over all files
            foreach( string file in System.IO.Directory.GetFiles( pathToIlbFiles, "*.ilb", System.IO.SearchOption.AllDirectories ) )
            {
                InstrumentLibrary library;
                // The match is a case-sensitive suffix test. If several files match in
                // subdirectories, all are added and the last becomes CustomLibrary.
                if( file.EndsWith( "CustomInstruments.ilb" ) )
                {
                    library = CustomLibrary = new CustomInstrumentLibrary( file );
                }
                else
                {
                    try
                    {
                        // Files that raise InvalidCastException are skipped. Other exceptions
                        // escape Initialize.
                        library = new InstrumentLibrary( file );
                    }
                    catch( System.InvalidCastException )
                    {
                            library =null;
                    }
                }

                if (library != null)
                {
                    // Add library
                    libraries.Add( library );
                }
            }

            // There must be a custom library inside the libraries list
            if( CustomLibrary == null )
            {
                // With no custom file found, the custom library object is created for the expected
                // path. It is added to libraries only when the file is newly created without
                // error; failures are ignored.
                string path = Path.Combine( pathToIlbFiles, "CustomInstruments.ilb" );
                CustomLibrary = new CustomInstrumentLibrary( path );

                // Create the file if it does not exist
                if( !File.Exists( path ) )
                {
                    try
                    {
                        // Close releases the handle so the empty file is not held open.
                        File.Create( path ).Close();
                        libraries.Add( CustomLibrary );
                    }
                    catch( Exception )
                    {
                    }
                }
            }

            if( serviceProvider != null )
            {
                // An already registered UDO is reused. In both branches it is initialized with a
                // snapshot of the current libraries.
                defaultInstrumentsUdo = ServiceAccess.GetService<IDefaultInstrumentsUDO>() as DefaultInstrumentsUDO;
                if( defaultInstrumentsUdo == null )
                {
                    defaultInstrumentsUdo = new DefaultInstrumentsUDO();
                    ServiceAccess.RegisterService<IDefaultInstrumentsUDO>( defaultInstrumentsUdo);
                    defaultInstrumentsUdo?.Initialize( Libraries );
                }
                else
                {
                    defaultInstrumentsUdo.Initialize( Libraries );
                }

                bool searchMgrAvailable = false;
                // The service is looked up by the ISearchCriteriaManager GUID. If it does not
                // implement IRegisterSearchCriterion, no criteria are registered.
                IRegisterSearchCriterion registerSearchCriterion = serviceProvider.GetService( typeof( ISearchCriteriaManager ).GUID ) as IRegisterSearchCriterion;
                if( registerSearchCriterion != null )
                {
                    searchMgrAvailable = true;
                }

                //now check if search criteria are supported by library
                foreach( var lib in libraries )
                {
                    var instrumentLibrary = lib as InstrumentLibrary;
                    // The custom library is excluded. The same criterion type may be registered
                    // once per element that lists it.
                    if( instrumentLibrary != null && instrumentLibrary != CustomLibrary )
                    {
                        foreach( var element in instrumentLibrary.LibraryElementList )
                        {
                            LibraryElement libElem = element as LibraryElement;
                            if( libElem != null && libElem.SupportedSearchCriteria != null && searchMgrAvailable)
                            {
                                foreach( Type type in libElem.SupportedSearchCriteria.SupportedSearchCriterionTypes )
                                {
                                    registerSearchCriterion.RegisterSearchCriterion( type );
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Initialize must have run first, because libraries is only assigned there. The comparison
        /// is exact and case-sensitive against DisplayName, so a null name matches elements whose
        /// DisplayName is null.
        /// </summary>
        public bool InstrumentNameExists( string name )
        {
            bool exists = false;
            // Loop over all libraries
            foreach( IInstrumentLibrary l in libraries )
            {
                // Loop over all library elements
                foreach( ILibraryElement le in l.LibraryElements )
                {
                    if( le.DisplayName == name )
                    {
                        exists = true;
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Gets the unique name for an instrument. This function is called by NewLE, Duplicate and Drag'n Drop.
        /// </summary>
        /// <param name="le">The instrument, of which the new unique name will be determined.</param>
        /// <returns>New unique instrument name.</returns>
        private string GetUniqueInstrumentName( ILibraryElement le )
        {
            // No "Custom" prefix here. For example, "Gauge" becomes "Gauge_1", and a name already
            // ending in "_1" becomes "Gauge_1_1".
            string name = "Instrument";

            if( le != null )
            {
                name = le.Name;
            }

            int cnt = 0;
            string uniqueName = name + "_" + ++cnt;
            while( InstrumentNameExists( uniqueName ) )
            {
                uniqueName = name + "_" + ++cnt;
            }

            return uniqueName;
        }
        #endregion methods
    }
}
