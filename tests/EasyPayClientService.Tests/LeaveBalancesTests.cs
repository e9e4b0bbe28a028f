/*
 * Tests sending leave balances. For each listed employee the latest balance per leave code is
 * posted to the server's LeaveBalances map, keyed "sysid:code". Each sent employee is marked with
 * leavebatchsysid. A listed employee with no balance is logged. The server holds employees 1 and 2
 * as if already sent; employee 4 has no balance rows.
 */
using System;
using System.IO;
using System.Linq;
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class LeaveBalancesTests : IDisposable
    {
        public LeaveBalancesTests()
        {
            Dispose();
            TestDb.Execute("insert into employee (employeesysid, employeeid, employeename) values " +
                "(1, 'E001', 'Ann Lee'), (2, 'E002', 'Bob Day'), (4, 'E004', 'Cy Fox')");
            // Employee 1 has two AL rows, and the test expects the later one, 12.5, to be posted.
            // Employee 2 has an AL row dated far ahead, and the test expects it not to be the one
            // posted.
            TestDb.Execute("insert into leavebalance (employeesysid, leavecode, balancedate, preentdays, unprocessedhours) " +
                "values (1, 'AL', '2026-06-30', 10, 1), (1, 'AL', '2026-09-30', 12.5, 2), (1, 'SL', '2026-09-30', 5, 12.25), " +
                "(2, 'AL', '2026-09-30', 3, 4), (2, 'SL', '2026-09-30', 1, 3.5), (2, 'AL', '2099-01-01', 99, 9)");
            EssHost.Server.LeaveBalances.Clear();
            EssHost.Server.Employees.Clear();
            EssHost.HoldSentEmployees();
        }

        public void Dispose()
        {
            TestDb.Execute("delete from leavebalance");
            TestDb.Execute("delete from employee where employeesysid in (1, 2, 4)");
            TestDb.DeleteBatches("T-B1");
        }

        [Fact]
        public void SendLeaveBalancesPostsTheLatestBalancesAndWarnsOfAnEmployeeWithout()
        {
            var log = Path.GetTempFileName();
            var debug = Path.GetTempFileName();
            Logger.SetEpeLogPath(log);
            Logger.SetEpeDebugPath(debug);

            Assert.Equal(McsSaExitCode.McsEasyPayNoUnprocessedLeaveBalances,
                EssHost.Engine().PostEmpLeaveBalancesToWebApi("T-B1", "1,2,4"));

            Assert.Equal(new[] { "1:AL", "1:SL", "2:AL", "2:SL" }, EssHost.Server.LeaveBalances.Keys.OrderBy(k => k));
            Assert.Equal(12.5m, EssHost.Server.LeaveBalances["1:AL"].PreEntDays);
            Assert.Equal(new DateTime(2026, 9, 30), EssHost.Server.LeaveBalances["2:AL"].LatestBalanceDate);
            Assert.Equal(new[] { 1, 2 }, TestDb.Details("T-B1").Where(d => Equals(d[2], 1)).Select(d => (int)d[1]).OrderBy(i => i));
            var batchId = TestDb.Rows("select essbatchsysid from essbatch where essbatchrefid = 'T-B1'")[0][0];
            // Only employees 1 and 2 get the batch id; employee 4 has nothing sent.
            Assert.Equal(2, TestDb.Rows("select 1 from employee where leavebatchsysid = ?", batchId).Count);
            Assert.Contains("No Leave Balance found for Employee: \"Cy Fox\" [E004, 4]", File.ReadAllText(log));
            var debugText = File.ReadAllText(debug);
            // Unprocessed hours reach the debug log with four decimals at the end of a line: 12.25
            // becomes "12.2500" and 3.5 becomes "3.5000".
            Assert.Contains(", 12.2500" + Environment.NewLine, debugText);
            Assert.Contains(", 3.5000" + Environment.NewLine, debugText);
        }

        [Fact]
        public void ABalancePostThatThePortalRefusesIsALeaveBalanceFailure()
        {
            // With employee 2 gone from the portal, the server refuses that employee's balance
            // post, so the job fails and the employee's detail gets status 0.
            EssHost.Server.Employees.Remove("2");

            Assert.Equal(McsSaExitCode.McsSaLeaveBalanceFailure, EssHost.Engine().PostEmpLeaveBalancesToWebApi("T-B1", "1,2"));

            Assert.Equal(new object[] { "Employee", 2, 0 }, TestDb.Details("T-B1").Single(d => Equals(d[1], 2)).Take(3));
        }
    }
}
