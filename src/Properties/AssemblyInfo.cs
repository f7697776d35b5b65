using System.Runtime.CompilerServices;

// The tests run the internal ribbon commands.
[assembly: InternalsVisibleTo("ReviewSheet.Tests")]
