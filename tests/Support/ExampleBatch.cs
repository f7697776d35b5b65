using System;
using System.IO;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;

namespace ReviewSheet.Tests
{
    /// <summary>
    /// The example batch that ships beside the example program.
    /// </summary>
    public static class ExampleBatch
    {
        /// <summary>
        /// example/ExampleBatch/ExampleBatch.batch.xml of the repository holding the test output
        /// folder (found by walking up to ReviewSheet.sln; the base directory, since xunit may
        /// shadow-copy the assembly elsewhere).
        /// </summary>
        public static string Path { get; } = FindPath();

        /// <summary>
        /// A host UI state with the example batch open.
        /// </summary>
        public static UIState OpenUiState()
        {
            var uiState = new UIState();
            uiState.OpenBatch(Path);
            return uiState;
        }

        static string FindPath()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(System.IO.Path.Combine(folder.FullName, "ReviewSheet.sln")))
            {
                folder = folder.Parent ?? throw new FileNotFoundException("ReviewSheet.sln not found above the test output folder");
            }
            return System.IO.Path.Combine(folder.FullName, "example", "ExampleBatch", "ExampleBatch.batch.xml");
        }
    }
}
