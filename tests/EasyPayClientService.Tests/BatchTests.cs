/*
 * Checks against the test database that CreateOrUpdateBatch keeps one batch row per reference id
 * and overwrites its type, status and message. It also checks that a batch detail row is created
 * and then has its status and message updated in place. A random reference id keeps runs apart,
 * and the finally block deletes the rows even when an assertion fails.
 */
using System;
using System.Linq;
using EasyPayConnectLib.Controllers;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class BatchTests
    {
        [Fact]
        public void ARefIdKeepsOneBatchAndItsDetailIsUpdatedInPlace()
        {
            var refId = "T-" + Guid.NewGuid().ToString("N");
            try
            {
                using (var controller = new BaseController(TestDb.Context))
                {
                    var first = controller.CreateOrUpdateBatch(refId, "SendEmployees", 0, string.Empty);
                    var second = controller.CreateOrUpdateBatch(refId, "SendPayslips", 1, "again");
                    Assert.Equal(first.ESSBatchSysID, second.ESSBatchSysID);
                    var batch = TestDb.Rows("select essbatchtype, essbatchstatus, essbatchmessage from essbatch " +
                        "where essbatchrefid = ?", refId);
                    Assert.Equal(new object[] { "SendPayslips", 1, "again" }, Assert.Single(batch));

                    // Wait is needed because CreateBatchDetail returns a task; the row must be
                    // written before Details reads it.
                    controller.CreateBatchDetail(second, "Employee", 7, 0, "refused").Wait();
                    var detail = Assert.Single(TestDb.Details(refId));
                    Assert.Equal(new object[] { "Employee", 7, 0, "refused" }, detail.Take(4));

                    controller.UpdateBatchDetailStatus(Convert.ToInt32(detail[4]), 1, string.Empty);
                    Assert.Equal(new object[] { "Employee", 7, 1, "" }, Assert.Single(TestDb.Details(refId)).Take(4));
                }
            }
            finally
            {
                TestDb.DeleteBatches(refId);
            }
        }
    }
}
