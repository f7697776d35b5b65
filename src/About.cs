using System;
using System.Windows.Forms;

namespace ReviewSheet
{
    /// <summary>
    /// The About box: the add-in's name and its assembly version.
    /// </summary>
    public static class About
    {
        public static void ShowAboutDialog(IWin32Window owner)
        {
            MessageBox.Show(
                owner,
                AddIn.ProductName + Environment.NewLine + "Version " + typeof(About).Assembly.GetName().Version,
                "About " + AddIn.ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}
