using System;
using torneTec.Visualization.Layouter;

namespace LibraryManager
{
    /// <summary>
    /// Event args for delete custom instrument event.
    /// </summary>
    public class DeleteCustomInstrumentEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteCustomInstrumentEventArgs"/> class.
        /// </summary>
        /// <param name="customLibraryElement">The custom library element that has to be deleted.</param>
        public DeleteCustomInstrumentEventArgs(CustomLibraryElement customLibraryElement)
        {
            // These args only identify the element. Raising the event does not remove it, and it
            // stays in the library until something calls RemoveElement.
            CustomLibraryElement = customLibraryElement;
        }

        /// <summary>
        /// Gets the custom library element that has to be deleted.
        /// </summary>
        public CustomLibraryElement CustomLibraryElement { get; }
    }
}
