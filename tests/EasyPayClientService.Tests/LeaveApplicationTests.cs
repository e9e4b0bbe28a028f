/*
 * Tests the leave application round trip between the portal and ileaveapplication. Getting
 * applications stores the pending ones and posts Approved or Rejected back. Updating posts the
 * stored status again for the given ids. Resending retries applications whose batch detail failed.
 * Resetting puts applications back to Pending. Each test seeds two employees, the leave codes AL
 * and SL, and three pending applications on the server; application 503 uses XX, a code missing
 * from leavecode. The portal EmpCode is the employee sysid as a string, and the stored
 * lveappemployeeid is the employeeid, so "2" becomes E002.
 */
using System;
using System.Linq;
using EasyPayUtilLib;
using EssWebApi;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class LeaveApplicationTests : IDisposable
    {
        public LeaveApplicationTests()
        {
            Dispose();
            TestDb.Execute("insert into employee (employeesysid, employeeid, employeename) values " +
                "(1, 'E001', 'Ann Lee'), (2, 'E002', 'Bob Day')");
            TestDb.Execute("insert into leavecode values ('AL'), ('SL')");
            EssHost.Server.LeaveApplications.Clear();
            EssHost.Server.LeaveApplications.AddRange(new[]
            {
                Application(501, "1", "AL"), Application(502, "2", "SL"), Application(503, "2", "XX")
            });
        }

        public void Dispose()
        {
            TestDb.Execute("delete from ileaveapplication");
            TestDb.Execute("delete from leavecode");
            TestDb.Execute("delete from employee where employeesysid in (1, 2)");
            // The engine is built without a ref id, so its batches use "". These are deleted too.
            TestDb.DeleteBatches("");
            TestDb.DeleteBatches("T-R1");
        }

        private static PortalLeaveApplication Application(int id, string empCode, string leaveCode)
        {
            return new PortalLeaveApplication
            {
                LeaveApplicationId = id,
                EmpCode = empCode,
                LeaveCode = leaveCode,
                StartDate = new DateTime(2027, 1, 4),
                EndDate = new DateTime(2027, 1, 5),
                LeaveHours = 15.2m,
                Status = "Pending"
            };
        }

        private static string[] Statuses()
        {
            // Lists "id status" in server list order so that a whole test's outcome fits in one
            // array.
            return EssHost.Server.LeaveApplications.Select(x => x.LeaveApplicationId + " " + x.Status).ToArray();
        }

        [Fact]
        public void GetLeaveApplicationStoresThePendingOnesAndPostsTheirStatus()
        {
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().GetLeaveApplications());

            Assert.Equal(new[] { "501 Approved", "502 Approved", "503 Rejected" }, Statuses());
            var stored = TestDb.Rows("select lveapprefid, lveappemployeeid, lveappleavecode, processed, errormessage " +
                "from ileaveapplication order by 1");
            // 501 imports cleanly: processed 0, no error.
            Assert.Equal(new object[] { "501", "E001", "AL", 0, DBNull.Value }, stored[0]);
            // The unknown code XX is stored with processed 1 and an error message, and that
            // application is the one posted as Rejected.
            Assert.Equal(new object[] { "503", "E002", "XX", 1, "Leave code XX not found in the payroll." }, stored[2]);
            // Detail status 2 follows the posts for 501 and 502; status 3 follows 503, which
            // carries an error.
            Assert.Equal(new[] { "501:2", "502:2", "503:3" }, TestDb.Details("").Select(d => d[1] + ":" + d[2]).OrderBy(x => x));
        }

        [Fact]
        public void UpdateLeaveStatusPostsTheStoredStatusAgain()
        {
            // An error message of null leads to Approved and a stored error leads to Rejected, as
            // 501 and 503 show. 502 is not listed, so it stays Pending.
            TestDb.Execute("insert into ileaveapplication (lveapprefid, lveappemployeeid, processed, errormessage) " +
                "values ('501', 'E001', 0, null), ('503', 'E002', 1, 'Leave code XX not found in the payroll.')");

            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().UpdateLeaveStatus("501,503"));

            Assert.Equal(new[] { "501 Approved", "502 Pending", "503 Rejected" }, Statuses());
        }

        [Fact]
        public void ResendLeaveStatusPostsAFailedStatusAgainAndTurnsItsDetailPositive()
        {
            TestDb.Execute("insert into ileaveapplication (lveapprefid, lveappemployeeid) values ('502', 'E002')");
            // The controller is disposed once the batch and its detail exist. Wait blocks until
            // the detail row is written, so the engine sees it.
            using (var controller = new EasyPayConnectLib.Controllers.BaseController(TestDb.Context))
            {
                var batch = controller.CreateOrUpdateBatch("T-R1", "GetLeaveApplications", 0, string.Empty);
                // Status -2 marks the detail of 502 as failed, and that failed detail is what lets
                // ResendLeaveStatus pick it up.
                controller.CreateBatchDetail(batch, "iLeaveApplication", 502, -2, "Portal down").Wait();
            }

            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().ResendLeaveStatus());

            Assert.Equal(new[] { "501 Pending", "502 Approved", "503 Pending" }, Statuses());
            // The resend updates the same detail to status 2 rather than adding a row, so the
            // batch still has exactly one detail.
            Assert.Equal(new object[] { "iLeaveApplication", 502, 2 }, Assert.Single(TestDb.Details("T-R1")).Take(3));
        }

        [Fact]
        public void ResetLeaveStatusSetsApplicationsBackToPending()
        {
            EssHost.Server.LeaveApplications[0].Status = "Approved";
            EssHost.Server.LeaveApplications[2].Status = "Rejected";

            // Only 501 and 503 are listed. 502 was already Pending, so all three end Pending.
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().ResetLeaveStatus("501.1,503.2"));

            Assert.Equal(new[] { "501 Pending", "502 Pending", "503 Pending" }, Statuses());
        }
    }
}
