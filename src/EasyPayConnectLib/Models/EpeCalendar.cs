/*
 * Holds only the id of a payroll calendar, as read from the calendar table.
 */
namespace EasyPayConnectLib.Models
{
    public class EpeCalendar
    {
        public string CalendarId { get; set; }
    }
}
