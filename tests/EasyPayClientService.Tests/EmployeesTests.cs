/*
 * Tests how employees are sent to the portal: rows in the employee table are posted, the server's
 * Employees and EmployeeWorkPatterns maps receive them, and each sent row gets the batch id in
 * essbatchsysid. Each test starts with three seeded employees and empty server maps. Employee 3
 * has an empty name, which the portal refuses.
 */
using System;
using System.Linq;
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class EmployeesTests : IDisposable
    {
        public EmployeesTests()
        {
            // Runs the cleanup first so that rows left by an aborted earlier run do not collide
            // with the fixed sysids 1 to 3.
            Dispose();
            TestDb.Execute("insert into employee (employeesysid, employeeid, employeename, calendarid, calendarfrom) values " +
                "(1, 'E001', 'Ann Lee', 'CAL5', '2026-01-01'), (2, 'E002', 'Bob Day', 'CAL5', '2026-02-01'), " +
                "(3, 'E003', '', 'CAL7', '2026-03-01')");
            // The server is a shared static, so earlier tests may have left entries in it. These
            // maps are cleared so that the Keys assertions see only this test's posts.
            EssHost.Server.Employees.Clear();
            EssHost.Server.EmployeeWorkPatterns.Clear();
        }

        public void Dispose()
        {
            TestDb.Execute("delete from employee where employeesysid in (1, 2, 3)");
            TestDb.DeleteBatches("T-E1");
            TestDb.DeleteBatches("T-E2");
        }

        /// <summary>
        /// Gives the batch that marked the employee sent, or DBNull.Value when no batch has marked
        /// it.
        /// </summary>
        private static object SentBy(int sysId)
        {
            return TestDb.Rows("select essbatchsysid from employee where employeesysid = ?", sysId)[0][0];
        }

        [Fact]
        public void SendEmployeesPostsEmployeesAndPatternsAndMarksThemSent()
        {
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine("T-E1").PostEpeEmployeeToWebApi("T-E1", "1,2"));

            Assert.Equal(new[] { "1", "2" }, EssHost.Server.Employees.Keys);
            Assert.Equal("E002", EssHost.Server.Employees["2"].EmpCode);
            // The work pattern id and effective date come from calendarid and calendarfrom, so
            // employee 2 maps to CAL5 from its own start date.
            Assert.Equal("CAL5", EssHost.Server.EmployeeWorkPatterns["2"].WorkPatternReferenceId);
            Assert.Equal(new DateTime(2026, 2, 1), EssHost.Server.EmployeeWorkPatterns["2"].EffectiveDate);
            var batchId = TestDb.Rows("select essbatchsysid from essbatch where essbatchrefid = 'T-E1'")[0][0];
            Assert.Equal(batchId, SentBy(1));
            Assert.Equal(batchId, SentBy(2));
            Assert.Equal(1, TestDb.BatchStatus("T-E1"));
        }

        [Fact]
        public void AnEmployeeThatThePortalRefusesGetsAFailedDetailAndIsNotMarkedSent()
        {
            Assert.Equal(McsSaExitCode.McsSaWebAPIGeneralError,
                EssHost.Engine("T-E2").PostEpeEmployeeToWebApi("T-E2", "1,2,3"));

            Assert.Equal(new[] { "1", "2" }, EssHost.Server.Employees.Keys);
            // Detail columns are table name, sysid, status, message and detail id. Status 0 marks
            // the refusal, and the portal's message arrives with a trailing newline.
            var refused = TestDb.Details("T-E2").Single(d => Equals(d[1], 3));
            Assert.Equal(new object[] { "Employee", 3, 0, "Employee 3 needs an EmpCode and a name\n" }, refused.Take(4));
            Assert.Equal(DBNull.Value, SentBy(3));
            Assert.NotEqual(1, TestDb.BatchStatus("T-E2"));
        }
    }
}
