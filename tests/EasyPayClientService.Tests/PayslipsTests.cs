/*
 * Tests uploading payslip PDFs. Rows in batchrptitemadd are posted to the server's Payslips map,
 * keyed by the file id. Each uploaded file gets result 1. The pay period and pay date of the
 * batchrpt row are carried on every slip. Three files are seeded, in order: employee 1 with a PDF,
 * employee 2 with a PDF, and employee 2 with null filedata.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EasyPayUtilLib;
using Xunit;

namespace EasyPayClientService.Tests
{
    public class PayslipsTests : IDisposable
    {
        /// <summary>
        /// Generated batrptitemaddsysid values, in the seeding order of the three files.
        /// </summary>
        private readonly int[] _fileIds;

        public PayslipsTests()
        {
            Dispose();
            TestDb.Execute("insert into employee (employeesysid, employeeid, employeename) values " +
                "(1, 'E001', 'Ann Lee'), (2, 'E002', 'Bob Day')");
            // The "returning" clause makes the insert yield the new id, read through Rows as the
            // first cell.
            var report = TestDb.Rows("insert into batchrpt (periodstart, periodend, paydate) values " +
                "('2026-11-01', '2026-11-30', '2026-12-02') returning batchrptsysid")[0][0];
            // index picks the file name slip0 to slip2 and gives the last file null data, so
            // _fileIds[2] is the file with no PDF.
            _fileIds = new[] { 1, 2, 2 }.Select((emp, index) =>
            {
                var item = TestDb.Rows("insert into batchrptitem (batchrptsysid, employeesysid) values (?, ?) " +
                    "returning batchrptitemsysid", report, emp)[0][0];
                return Convert.ToInt32(TestDb.Rows("insert into batchrptitemadd (batchrptitemsysid, filename, filedata) " +
                    "values (?, ?, ?) returning batrptitemaddsysid", item, "slip" + index + ".pdf",
                    index < 2 ? Pdf(emp) : null)[0][0]);
            }).ToArray();
            EssHost.Server.Payslips.Clear();
            EssHost.HoldSentEmployees();
        }

        public void Dispose()
        {
            // Each table is emptied before the table whose ids its rows hold.
            TestDb.Execute("delete from batchrptitemadd");
            TestDb.Execute("delete from batchrptitem");
            TestDb.Execute("delete from batchrpt");
            TestDb.Execute("delete from employee where employeesysid in (1, 2)");
            TestDb.DeleteBatches("T-P1");
            TestDb.DeleteBatches("T-P2");
        }

        private static byte[] Pdf(int emp)
        {
            return Encoding.ASCII.GetBytes("%PDF-1.4\n% payslip of employee " + emp + "\n%%EOF\n")
                .Concat(new byte[] { 0, 0xE2, 0xFF, 0x80 }).ToArray();
        }

        [Fact]
        public void SendPayslipsUploadsThePdfsAndRecordsTheResult()
        {
            var ids = _fileIds[0] + "," + _fileIds[1];
            Assert.Equal(McsSaExitCode.McsSaNoError, EssHost.Engine().PostPaySlipsToWebApi("T-P1", ids));

            var slip = EssHost.Server.Payslips[_fileIds[1].ToString()];
            Assert.Equal(Pdf(2), slip.PayAdvicePDF);
            // EmpCode on the portal is the employee sysid as a string.
            Assert.Equal("2", slip.EmpCode);
            Assert.Equal(new DateTime(2026, 11, 1), slip.PeriodStart);
            Assert.Equal(new DateTime(2026, 12, 2), slip.PayAdviceDate);
            Assert.Equal(Pdf(1), EssHost.Server.Payslips[_fileIds[0].ToString()].PayAdvicePDF);
            // Both listed files are marked result 1. The third file was not listed and stays
            // unmarked.
            Assert.Equal(2, TestDb.Rows("select 1 from batchrptitemadd where result = 1").Count);
            Assert.Equal(1, TestDb.BatchStatus("T-P1"));
        }

        [Fact]
        public void AFileWithoutAPdfIsNotFoundAndFailsTheJob()
        {
            var log = Path.GetTempFileName();
            Logger.SetEpeLogPath(log);

            // A file with null data is reported as not found and fails the job with a payslip
            // failure rather than being sent empty.
            Assert.Equal(McsSaExitCode.McsSaPayslipFailure, EssHost.Engine().PostPaySlipsToWebApi("T-P2", _fileIds[2].ToString()));

            Assert.Contains("Payslip not found. Id:" + _fileIds[2] + " FileName:slip2.pdf", File.ReadAllText(log));
            Assert.Empty(EssHost.Server.Payslips);
        }
    }
}
