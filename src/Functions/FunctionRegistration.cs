/*
 * Registers eighteen value functions and three visual functions with the workbook's calculation
 * engine, then defines the MH names from the control's current state. Each function gets this
 * control, so when it is evaluated it reads the batch, data file and compound through the control.
 */
namespace ReviewSheet
{
    public partial class ReviewSheetControl
    {
        /// <summary>
        /// Adds every MH.* and VF.* function to the workbook and defines the MH names.
        /// </summary>
        void RegisterFunctions()
        {
            Spread.AddCustomFunction(new Functions.Value.AllCompounds(this));
            Spread.AddCustomFunction(new Functions.Value.AllLevels(this));
            Spread.AddCustomFunction(new Functions.Value.Batch(this));
            Spread.AddCustomFunction(new Functions.Value.ByRowAndColumn(this));
            Spread.AddCustomFunction(new Functions.Value.Compound(this));
            Spread.AddCustomFunction(new Functions.Value.Compounds(this));
            Spread.AddCustomFunction(new Functions.Value.HideIfBlank(this));
            Spread.AddCustomFunction(new Functions.Value.HideIfError(this));
            Spread.AddCustomFunction(new Functions.Value.HideIfFalse(this));
            Spread.AddCustomFunction(new Functions.Value.Level(this));
            Spread.AddCustomFunction(new Functions.Value.Levels(this));
            Spread.AddCustomFunction(new Functions.Value.RepeatCells(this));
            Spread.AddCustomFunction(new Functions.Value.Sample(this));
            Spread.AddCustomFunction(new Functions.Value.Samples(this));
            Spread.AddCustomFunction(new Functions.Value.SheetName(this));
            Spread.AddCustomFunction(new Functions.Value.ShowIfTrue(this));
            Spread.AddCustomFunction(new Functions.Value.TemplateName(this));
            Spread.AddCustomFunction(new Functions.Value.VSearch(this));

            // Each visual function's constructor records itself in VisualFunction's registry by
            // class, which lets a VisualizationData created during evaluation find its function;
            // registering the same class again replaces the earlier entry.
            Spread.AddCustomFunction(new Functions.Visual.Sample(this));
            Spread.AddCustomFunction(new Functions.Visual.Qualifier(this));
            Spread.AddCustomFunction(new Functions.Visual.Calibration(this));

            // Formulas that use MH.DataFileName, MH.FirstDataFileName or MH.CompoundName see the
            // values as of this call, stored as quoted text constants.
            MH.UpdateNames(this);
        }
    }
}
