/*
 * Tests sending lookups: code table rows go to the server's Lookups map, keyed "type:code", and
 * leave reasons go to LeaveReasons, keyed "leavecode:reason". Each section records one batch
 * detail row with sysid 0. A code table row with an empty code is left out but fails the batch.
 */
using System;
using System.IO;
using System.Linq;
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class LookupsTests : IDisposable
    {
        private const string RefId = "T-L1";

        public LookupsTests()
        {
            // Cleans up first so that rows from an aborted run do not duplicate the seeded codes.
            Dispose();
            TestDb.Execute("insert into codetable values ('Location', 'SYD', 'Sydney'), ('Location', 'MEL', 'Melbourne'), " +
                "('Department', 'ADM', 'Administration')");
            TestDb.Execute("insert into leavereason values ('AL', 'HOL', 'Holiday'), ('AL', 'TRV', 'Travel'), " +
                "('SL', 'ILL', 'Illness')");
            EssHost.Server.Lookups.Clear();
            EssHost.Server.LeaveReasons.Clear();
        }

        public void Dispose()
        {
            TestDb.Execute("delete from codetable");
            TestDb.Execute("delete from leavereason");
            TestDb.DeleteBatches(RefId);
        }

        [Fact]
        public void SendLookupsPostsCodeTablesAndLeaveReasons()
        {
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine(RefId).PostEpeLookupsToWebApi());

            Assert.Equal(new[] { "Department:ADM", "Location:MEL", "Location:SYD" }, EssHost.Server.Lookups.Keys);
            Assert.Equal("Melbourne", EssHost.Server.Lookups["Location:MEL"].Description);
            Assert.Equal(new[] { "AL:HOL", "AL:TRV", "SL:ILL" }, EssHost.Server.LeaveReasons.Keys);
            Assert.Equal(1, TestDb.BatchStatus(RefId));
            var details = TestDb.Details(RefId);
            // Code tables come first and leave reasons second; each detail has status 1 and an
            // empty message.
            Assert.Equal(new object[] { "CodeTables", 0, 1, "" }, details[0].Take(4));
            Assert.Equal(new object[] { "LeaveReasons", 0, 1, "" }, details[1].Take(4));
        }

        [Fact]
        public void ACodeWithoutACodeIsLeftOutAndFailsTheBatch()
        {
            // The empty code is the only bad row; the three seeded code tables stay valid.
            TestDb.Execute("insert into codetable values ('Location', '', 'Nowhere')");
            var log = Path.GetTempFileName();
            Logger.SetEpeLogPath(log);

            Assert.Equal(McsSaExitCode.McsSaWebAPIGeneralError, EssHost.Engine(RefId).PostEpeLookupsToWebApi());

            Assert.Equal(3, EssHost.Server.Lookups.Count);
            // Leave reasons are still sent after the code table failure.
            Assert.Equal(3, EssHost.Server.LeaveReasons.Count);
            // The empty-code row counts toward Total 4 but not toward Skipped, so Sent 3 plus
            // Skipped 0 does not add up to the total.
            Assert.Contains("Code Tables: Total 4, Sent 3, Skipped 0", File.ReadAllText(log));
            Assert.NotEqual(1, TestDb.BatchStatus(RefId));
            // Status 2 on the CodeTables detail is what marks the failure; the batch status then
            // is not 1.
            Assert.Equal(new object[] { "CodeTables", 0, 2, "Code table item of type Location has no code" },
                TestDb.Details(RefId)[0].Take(4));
        }
    }
}
