// Stands in for the host program's toolbar interfaces through which an add-in puts tools on the main window.
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Toolbar
{
    public interface IToolState
    {
        string Caption { get; }
    }

    public interface IToolHandler
    {
        void SetState(IToolState pIToolState, object pIuiState);
        void Execute(IToolState pIToolState, object pIuiState);
    }

    /// <summary>
    /// The state of one tool on the main window.
    /// </summary>
    public class ToolState : IToolState
    {
        public ToolState(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }
}
