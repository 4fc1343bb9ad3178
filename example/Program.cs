using System;
using torneTec.Visualization;
using torneTec.Visualization.Automation;

namespace LibraryManagerExample
{
    /// <summary>
    /// Does the host application's part: creates the library manager, initializes it on a folder of ILB files,
    /// imports further ILB files and lists the libraries with their instrument types as an automation client sees them.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var libraryManager = new torneTec.Visualization.Layouter.LibraryManager();
            libraryManager.Initialize(args[0], ServiceProvider.Instance);
            for (int i = 1; i < args.Length; i++)
            {
                libraryManager.Import(args[i]);
            }

            foreach (IViInstrumentLibrary library in libraryManager.AutomationObject)
            {
                Console.WriteLine(library.Name);
                foreach (IViInstrumentType instrumentType in library)
                {
                    Console.WriteLine("  " + instrumentType.Name);
                }
            }
        }
    }
}
