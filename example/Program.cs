using System;
using System.IO;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;

namespace Example
{
    /// <summary>
    /// Does the host's part: opens a batch in the host stand-in, loads the add-in and runs the
    /// main window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var uiState = new UIState();
            uiState.OpenBatch(args.Length > 0 ? args[0] : DefaultBatchPath());
            ReviewSheet.AddIn.Initialize(uiState);
            Application.Run(uiState._MainForm);
        }

        /// <summary>
        /// ExampleBatch/ExampleBatch.batch.xml in the example folder: the first folder above the
        /// program that holds it.
        /// </summary>
        static string DefaultBatchPath()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (folder != null)
            {
                string path = Path.Combine(folder.FullName, "ExampleBatch", "ExampleBatch.batch.xml");
                if (File.Exists(path))
                {
                    return path;
                }
                folder = folder.Parent;
            }
            throw new FileNotFoundException("ExampleBatch/ExampleBatch.batch.xml not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
