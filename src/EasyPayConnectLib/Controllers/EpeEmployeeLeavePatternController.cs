/*
 * Reads, for a list of employee sysids, the calendar each employee follows and the date it applies
 * from, as work pattern views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyPayConnectLib.Data;
using WebApiViewModels.PayrollViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeEmployeeLeavePatternController : BaseController
    {
        public EpeEmployeeLeavePatternController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The calendar of each of those employees that has one, and the date from which it holds.
        /// </summary>
        public List<EmployeeWorkPatternView> GetEmployeeLeavePatterns(List<string> sysIds)
        {
            // Employees without a calendar are left out, so the result can be shorter than sysIds.
            // EmployeeCode carries the sysid as text, not the EmployeeId.
            return Query("select employeesysid, calendarid, calendarfrom from employee where employeesysid in (" +
                Placeholders(sysIds.Count) + ") and calendarid is not null order by employeesysid",
                r => new EmployeeWorkPatternView
                {
                    EmployeeCode = r[0].ToString(),
                    WorkPatternReferenceId = r[1] as string,
                    EffectiveDate = Convert.ToDateTime(r[2])
                }, sysIds.Select(id => (object)int.Parse(id)).ToArray());
        }
    }
}
