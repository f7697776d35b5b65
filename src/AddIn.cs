using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using ReviewSheet.MassHunter;

namespace ReviewSheet
{
    /// <summary>
    /// The class the host calls: Initialize puts the add-in's two tools on the host's main window.
    /// </summary>
    public static class AddIn
    {
        public const string ProductName = "Review Sheet";

        private static Form _reviewSheetForm;

        public static UIState UiState { get; private set; }

        /// <summary>
        /// The one review sheet, created the first time its tool is used.
        /// </summary>
        public static ReviewSheetControl ReviewSheetControl { get; private set; }

        public static void Initialize(UIState uiState)
        {
            UiState = uiState;
            uiState._MainForm.AddTool(ProductName, new ReviewToolHandler((sender, e) => ShowReviewSheet()));
            uiState._MainForm.AddTool("Calibration Table", new ReviewToolHandler((sender, e) => CalibrationTableForm.ShowForm()));
        }

        /// <summary>
        /// Closing the window only hides it, so the sheet and its control live on for the next showing.
        /// </summary>
        private static void ShowReviewSheet()
        {
            if (_reviewSheetForm == null)
            {
                ReviewSheetControl = new ReviewSheetControl(UiState) { Dock = DockStyle.Fill };
                _reviewSheetForm = new Form { Text = ProductName, Size = new System.Drawing.Size(1200, 800) };
                _reviewSheetForm.Controls.Add(ReviewSheetControl);
                _reviewSheetForm.FormClosing += (sender, e) =>
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        _reviewSheetForm.Hide();
                    }
                };
            }

            if (!_reviewSheetForm.Visible)
            {
                _reviewSheetForm.Show(UiState._MainForm);
            }
            _reviewSheetForm.Activate();
        }
    }
}
