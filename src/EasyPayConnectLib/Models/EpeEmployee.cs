/*
 * Holds the four employee columns that the controllers read, and formats them as short text for
 * logs.
 */
using System;

namespace EasyPayConnectLib.Models
{
    public class EpeEmployee
    {
        public int EmployeeSysId { get; set; }
        public string EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? CessationDate { get; set; }

        public string GetShortString()
        {
            // Example: name A, id E1 and sysid 7 give Employee: "A" [E1, 7].
            return string.Format("Employee: \"{0}\" [{1}, {2}]", EmployeeName, EmployeeId, EmployeeSysId);
        }
    }
}
