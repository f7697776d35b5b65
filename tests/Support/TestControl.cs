using Xunit;

// FunctionContext and the batch model keep one batch in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReviewSheet.Tests
{
    /// <summary>
    /// A review sheet control on the example batch, opened in the host stand-in.
    /// </summary>
    public static class TestControl
    {
        public static ReviewSheetControl Create()
        {
            return new ReviewSheetControl(ExampleBatch.OpenUiState());
        }
    }
}
