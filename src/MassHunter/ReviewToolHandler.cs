/*
 * Adapts a click handler to the Quantitative Analysis toolbar's tool interface: Execute raises
 * OnClick with the tool state as sender, while SetState does nothing.
 */
using System;

using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Toolbar;

namespace ReviewSheet.MassHunter
{
    class ReviewToolHandler : IToolHandler
    {
        public ReviewToolHandler(EventHandler pOnClick)
        {
            OnClick = pOnClick;
        }
        public event EventHandler OnClick;
        public void SetState(IToolState pIToolState, object pIuiState) { }
        public void Execute(IToolState pIToolState, object pIuiState)
        {
            OnClick?.Invoke(pIToolState, EventArgs.Empty);
        }
    }
}
