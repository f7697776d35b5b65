using System;

namespace ReviewSheet
{
    /// <summary>
    /// One line of the Logbook. Span is a duration in milliseconds and Calc a calculation count;
    /// -1 means none.
    /// </summary>
    public class LogbookEntry
    {
        public DateTime Time { get; set; }
        public Severity Severity { get; set; }
        public string Source { get; set; }
        public string Info { get; set; }
        public long Span { get; set; }
        public long Calc { get; set; }
    }
}
