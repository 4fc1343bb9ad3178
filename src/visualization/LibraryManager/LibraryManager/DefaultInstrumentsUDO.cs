namespace torneTec.Visualization.Layouter
{
    #region Using directives

    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    #endregion Using directives

    /// <summary>
    /// The service that holds the default instruments of the libraries.
    /// </summary>
    [Guid( "7E4C2B19-5A3D-4F86-B0C1-9D2E8A6F3B47" )]
    public interface IDefaultInstrumentsUDO
    {
        /// <summary>
        /// Takes the default instruments of the specified libraries.
        /// </summary>
        /// <param name="libraries">The instrument libraries.</param>
        void Initialize( IInstrumentLibrary[] libraries );
    }

    /// <summary>
    /// Holds the library elements that are marked as default instrument.
    /// </summary>
    public class DefaultInstrumentsUDO : IDefaultInstrumentsUDO
    {
        /// <summary>
        /// The default instruments.
        /// </summary>
        private readonly List<LibraryElement> defaultInstruments = new List<LibraryElement>();

        /// <summary>
        /// Takes the default instruments of the specified libraries.
        /// </summary>
        /// <param name="libraries">The instrument libraries.</param>
        public void Initialize( IInstrumentLibrary[] libraries )
        {
            defaultInstruments.Clear();
            defaultInstruments.AddRange( libraries.SelectMany( library => library.LibraryElements ).OfType<LibraryElement>().Where( element => element.DefaultInstrument ) );
        }
    }
}
