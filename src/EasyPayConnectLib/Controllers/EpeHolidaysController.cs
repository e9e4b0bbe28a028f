/*
 * Lists the public holidays, optionally narrowed to a set of years, ordered by date and then by
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyPayConnectLib.Data;
using WebApiViewModels.PayrollViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeHolidaysController : BaseController
    {
        public EpeHolidaysController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The public holidays of the years in a comma list such as "2026,2027"; with no years, all.
        /// </summary>
        public List<PublicHolidayView> GetHolidays(string years)
        {
            // Each comma-separated part goes through int.Parse, which allows surrounding spaces.
            // So "2026, 2027" works, but an empty part, as in "2026,", throws.
            var yearList = string.IsNullOrWhiteSpace(years)
                ? new object[0]
                : years.Split(',').Select(y => (object)int.Parse(y)).ToArray();
            // The where clause is added only when years are given, because the placeholders and
            // yearList must have the same count. The extracted year is cast to int so it compares
            // with the integer arguments.
            return Query("select location, holidaydate, description from publicholiday" +
                (yearList.Any() ? " where cast(extract(year from holidaydate) as int) in (" + Placeholders(yearList.Length) + ")" : "") +
                " order by holidaydate, location", r => new PublicHolidayView
                {
                    Location = r[0] as string,
                    PublicHolidayDate = Convert.ToDateTime(r[1]),
                    PublicHolidayDescription = r[2] as string
                }, yearList);
        }
    }
}
