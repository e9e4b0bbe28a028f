/*
 * Tests sending a year's public holidays and the calendars with leave patterns. It seeds holidays
 * for two years and three calendars, one of which has no leave pattern. It then checks the
 * server's Holidays and WorkPatterns maps, the log lines and the batch detail rows.
 */
using System;
using System.IO;
using System.Linq;
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class HolidaysLeavePatternTests : IDisposable
    {
        private const string RefId = "T-H1";

        public HolidaysLeavePatternTests()
        {
            // Cleans up first so that leftover rows from an aborted run do not break the inserts.
            Dispose();
            TestDb.Execute("insert into publicholiday values ('SYD', '2026-01-26', 'Australia Day'), " +
                "('MEL', '2026-11-03', 'Melbourne Cup'), ('SYD', '2027-01-26', 'Australia Day'), " +
                "('MEL', '2027-11-02', 'Melbourne Cup')");
            TestDb.Execute("insert into calendar values ('CAL5'), ('CAL7'), ('NOPAT')");
            TestDb.Execute("insert into leavepattern values ('CAL5', 5), ('CAL7', 7)");
            EssHost.Server.Holidays.Clear();
            EssHost.Server.WorkPatterns.Clear();
        }

        public void Dispose()
        {
            TestDb.Execute("delete from publicholiday");
            TestDb.Execute("delete from leavepattern");
            TestDb.Execute("delete from calendar");
            TestDb.DeleteBatches(RefId);
        }

        [Fact]
        public void SendHolidaysLvePatPostsTheYearsHolidaysAndThePatterns()
        {
            // The log goes to a fresh temp file, so the log assertions read only this run's
            // output.
            var log = Path.GetTempFileName();
            Logger.SetEpeLogPath(log);

            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine(RefId).PostEpeHolidaysLvePatToWebApi("2026"));

            // Only the two holidays of the requested year are sent; the two holidays of the next
            // year stay behind.
            Assert.Equal(new[] { "SYD:2026-01-26", "MEL:2026-11-03" }, EssHost.Server.Holidays.Keys);
            Assert.Equal(new[] { "CAL5", "CAL7" }, EssHost.Server.WorkPatterns.Keys);
            Assert.Equal(7, EssHost.Server.WorkPatterns["CAL7"].DaysInCycle);
            var text = File.ReadAllText(log);
            // NOPAT has no leavepattern row. It is logged and skipped rather than failing the job,
            // which still returns NoError with status 1.
            Assert.Contains("NOPAT [2] : No Leave Pattern", text);
            Assert.Contains("Leave Pattern: Total 3, Sent 2, Skipped 1", text);
            Assert.Equal(1, TestDb.BatchStatus(RefId));
            var details = TestDb.Details(RefId);
            // Each section writes one detail row with sysid 0 and status 1: holidays first, then
            // calendars.
            Assert.Equal(new object[] { "Holidays", 0, 1, "" }, details[0].Take(4));
            Assert.Equal(new object[] { "Calendar", 0, 1, "" }, details[1].Take(4));
        }
    }
}
