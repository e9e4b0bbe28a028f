using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using WebApiViewModels.PayrollViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLeaveBalanceController : BaseController
    {
        public EpeLeaveBalanceController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The employees whose forecasts were read, by EmployeeSysId.
        /// </summary>
        public Dictionary<int, EpeEmployee> EmployeeDict { get; } = new Dictionary<int, EpeEmployee>();

        /// <summary>
        /// Of each leave type of the employee, the latest balance dated on or before asAt. For a page of
        /// one employee (single) only that employee is read into EmployeeDict; otherwise all employees
        /// are read into it once.
        /// </summary>
        public List<EmployeeLeaveForecastView> GetEmployeeLeaveForecasts(int empSysId, DateTime asAt, bool single)
        {
            if (single || EmployeeDict.Count == 0)
            {
                foreach (var emp in single
                    ? GetEpeEmployees("where employeesysid = ?", empSysId)
                    : GetEpeEmployees(string.Empty))
                {
                    EmployeeDict[emp.EmployeeSysId] = emp;
                }
            }
            return Query("select distinct on (leavecode) leavecode, balancedate, preentdays, postentdate, postentdays, " +
                "postenthours, postprodate, postprodays, takenhours, defpostenthours, unprocesseddays, unprocessedhours " +
                "from leavebalance where employeesysid = ? and balancedate <= ? order by leavecode, balancedate desc",
                r => new EmployeeLeaveForecastView
                {
                    EmpCode = empSysId.ToString(),
                    LeaveCode = r[0] as string,
                    LatestBalanceDate = r[1] as DateTime?,
                    PreEntDays = Convert.ToDecimal(r[2]),
                    PostEntDate = r[3] as DateTime?,
                    PostEntDays = Convert.ToDecimal(r[4]),
                    PostEntHours = Convert.ToDecimal(r[5]),
                    PostProDate = r[6] as DateTime?,
                    PostProDays = Convert.ToDecimal(r[7]),
                    TakenHours = Convert.ToDecimal(r[8]),
                    DefPostEntHours = Convert.ToDecimal(r[9]),
                    UnprocessedDays = Convert.ToDecimal(r[10]),
                    UnprocessedHours = Convert.ToDecimal(r[11])
                }, empSysId, asAt);
        }

        /// <summary>
        /// Records on the employee the batch that sent its leave balances.
        /// </summary>
        public Task UpdateLeaveBatch(int empSysId, int batchId)
        {
            Execute("update employee set leavebatchsysid = ? where employeesysid = ?", batchId, empSysId);
            return Task.CompletedTask;
        }
    }
}
