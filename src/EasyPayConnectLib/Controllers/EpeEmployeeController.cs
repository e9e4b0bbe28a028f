/*
 * Reads the payroll's employees one page at a time for a given list of sysids and shapes them into
 * two API views. Every employee returned is also kept in EmployeeDict for later lookups, such as
 * building log lines. The class also reads the newest batch detail of a record and stamps an
 * employee with the batch that sent it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using EasyPayUtilLib;
using WebApiViewModels;
using WebApiViewModels.ViewModels;
using WebApiViewModels.WageEasyViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeEmployeeController : BaseController
    {
        public EpeEmployeeController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The employees of the pages read so far, by EmployeeSysId.
        /// </summary>
        public Dictionary<int, EpeEmployee> EmployeeDict { get; } = new Dictionary<int, EpeEmployee>();

        /// <summary>
        /// One page of the employees of those EmployeeSysIds, in EmployeeSysId order.
        /// </summary>
        private List<EpeEmployee> GetEmployeePage(List<string> sysIds, int page, int size)
        {
            // The parsed sysids fill the in list first, and the limit and offset come last,
            // matching the order of the ? markers. Example: page 3 with size 50 gives limit 50
            // offset 100. A sysid that is not an integer makes int.Parse throw before any query
            // runs.
            var args = sysIds.Select(id => (object)int.Parse(id)).Concat(new object[] { size, (page - 1) * size });
            // Ordering by sysid gives every page the same row order, so limit and offset neither
            // skip nor repeat rows between calls.
            var employees = GetEpeEmployees("where employeesysid in (" + Placeholders(sysIds.Count) + ") " +
                "order by employeesysid limit ? offset ?", args.ToArray());
            foreach (var emp in employees)
            {
                // The indexer overwrites an entry that is already present, so reading the same
                // page twice does not throw.
                EmployeeDict[emp.EmployeeSysId] = emp;
            }
            return employees;
        }

        public PagedList<EmployeeView> GetEmployees(List<string> sysIds, int page, int size)
        {
            // Only Items is filled here.
            return new PagedList<EmployeeView>
            {
                Items = GetEmployeePage(sysIds, page, size).Select(emp => new EmployeeView
                {
                    IdEmployee = emp.EmployeeSysId,
                    EmpCode = emp.EmployeeId,
                    EmployeeName = emp.EmployeeName,
                    CessationDate = emp.CessationDate
                }).ToList()
            };
        }

        public PagedList<WeEmployeeBasicView> GetWeEmployeesBasic(List<string> sysIds, int page, int size)
        {
            return new PagedList<WeEmployeeBasicView>
            {
                Items = GetEmployeePage(sysIds, page, size).Select(emp => new WeEmployeeBasicView { Id = emp.EmployeeSysId })
                    .ToList()
            };
        }

        /// <summary>
        /// The columns EmployeeName, EmployeeId, EmployeeSysId, CessationDate of the log line.
        /// </summary>
        public string GetEmployeeLogPrefix(EpeEmployee emp)
        {
            // string.Join formats the sysid with ToString, and a missing cessation date becomes an
            // empty last column, so such a line ends in ", " followed by nothing.
            return string.Join(", ", emp.EmployeeName, emp.EmployeeId, emp.EmployeeSysId,
                Common.ShortDateString(emp.CessationDate));
        }

        public EpeESSBatchDetails GetBatchDetail(int batchId, string tableName, int epeSysId)
        {
            // When several details share the batch, table and record, the descending order and
            // FirstOrDefault return the newest; with none, the result is null. The key fields are
            // filled from the arguments, not read back.
            return Query("select essbatchdetailssysid, essbdstatus, essbdmessage from essbatchdetails " +
                "where essbdbatchsysid = ? and essbdtablename = ? and essbdepesysid = ? order by essbatchdetailssysid desc",
                r => new EpeESSBatchDetails
                {
                    ESSBatchDetailsSysId = Convert.ToInt32(r[0]),
                    ESSBDBatchSysId = batchId,
                    ESSBDTableName = tableName,
                    ESSBDEPESysId = epeSysId,
                    ESSBDStatus = Convert.ToInt32(r[1]),
                    ESSBDMessage = r[2] as string
                }, batchId, tableName, epeSysId).FirstOrDefault();
        }

        /// <summary>
        /// Records on the employee the batch that sent it.
        /// </summary>
        public Task UpdateESSEmployee(int empSysId, int batchId)
        {
            // Runs synchronously, and the returned task is already complete. An unknown sysid
            // updates no row and raises no error.
            Execute("update employee set essbatchsysid = ? where employeesysid = ?", batchId, empSysId);
            return Task.CompletedTask;
        }
    }
}
