using System;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Toolbar;
using Agilent.MassSpectrometry.DataAnalysis.Gui.Quantitative;



namespace ReviewSheet
{
    namespace MassHunter
    {

        internal class ReviewToolHandler : IToolHandler
        {
            public ReviewToolHandler(EventHandler pOnClick)
            {
                this.OnClick += pOnClick;
            }

            public void SetState(IToolState pIToolState, object pIuiState)
            {
                return;
            }
            public void Execute(IToolState pIToolState, object pIuiState)
            {
                // OnClick stays null if the constructor was given null, and Execute then does
                // nothing; subscribers get the tool state as sender, not this handler.
                if (OnClick != null)
                    OnClick(pIToolState, EventArgs.Empty);
            }
            public event EventHandler OnClick;
        }
    }
}
