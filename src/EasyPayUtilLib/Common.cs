/*
 * Formats dates and durations as fixed-pattern text for log lines.
 */
using System;

namespace EasyPayUtilLib
{
    public static class Common
    {
        public static string FormatEpeDateforLog(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        public static string ShortDateString(DateTime? date)
        {
            // A missing date gives an empty string, which keeps the column in place in a joined
            // log line.
            return date.HasValue ? FormatEpeDateforLog(date.Value) : string.Empty;
        }

        public static string ToEPETimeString(TimeSpan span)
        {
            // hh is the hours within a day, so a span of 26 hours shows as 02:00:00.000 and the
            // days are dropped.
            return span.ToString(@"hh\:mm\:ss\.fff");
        }
    }
}
