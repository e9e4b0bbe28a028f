/*
 * Lists the payroll's calendars and, for a chosen set of them, the cycle length of each one's
 * leave pattern. The list from GetEPECalendars can be passed straight to GetLeavePatterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using WebApiViewModels.PayrollViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLeavePatternController : BaseController
    {
        public EpeLeavePatternController(EasypayDbContext context) : base(context)
        {
        }

        public List<EpeCalendar> GetEPECalendars()
        {
            return Query("select calendarid from calendar order by calendarid",
                r => new EpeCalendar { CalendarId = r[0] as string });
        }

        /// <summary>
        /// The leave pattern of each of those calendars that has one.
        /// </summary>
        public List<WorkPatternView> GetLeavePatterns(List<EpeCalendar> calendars)
        {
            // Calendar ids are bound as strings in the list's order. A calendar with no
            // leavepattern row is left out, and an empty list returns no rows. PayrollReferenceId
            // carries the calendar id.
            return Query("select calendarid, daysincycle from leavepattern where calendarid in (" +
                Placeholders(calendars.Count) + ") order by calendarid", r => new WorkPatternView
                {
                    PayrollReferenceId = r[0] as string,
                    DaysInCycle = Convert.ToInt32(r[1])
                }, calendars.Select(c => (object)c.CalendarId).ToArray());
        }
    }
}
