/*
 * Shapes exchanged with the Web API as JSON. Employees, lookups and leave reasons are posted,
 * leave applications are read back by status, and a status update is posted per application.
 * Property names are the JSON field names, so renaming one changes the wire format.
 */
using System;
using System.Collections.Generic;

namespace WebApiViewModels.ViewModels
{
    public class EmployeeView
    {
        public int IdEmployee { get; set; }
        public string EmpCode { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? CessationDate { get; set; }
    }

    /// <summary>
    /// The list starts empty, so an answer lacking the field still deserialises to an empty list
    /// rather than null.
    /// </summary>
    public class EmployeeResponseView
    {
        public List<EmployeeResultView> Employees { get; set; } = new List<EmployeeResultView>();
    }

    /// <summary>
    /// One employee's outcome, tied back to the posted EmployeeView by IdEmployee. Errors starts
    /// empty, so an absent JSON field leaves an empty list, not null.
    /// </summary>
    public class EmployeeResultView
    {
        public int IdEmployee { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }

    public class LookupView
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class LeaveReasonView
    {
        public string LeaveType { get; set; }
        public string LeaveReasonCode { get; set; }
        public string LeaveReasonDescription { get; set; }
    }

    public class LeaveApplicationView
    {
        public int LeaveApplicationId { get; set; }
        public string EmpCode { get; set; }
        public string LeaveCode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal LeaveHours { get; set; }
    }

    public class LeaveApplicationStatusUpdateView
    {
        public int LeaveApplicationId { get; set; }
        public string EmpCode { get; set; }
        /// <summary>
        /// The status travels as text, not as a number.
        /// </summary>
        public string ChangeStatus { get; set; }
        public DateTime ChangeStatusDate { get; set; }
        public DateTime ChangeStatusDateTime { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ChangeEmployeeStatusUpdateView
    {
        public int ChangeEmployeeId { get; set; }
        public string ChangeStatus { get; set; }
        public DateTime ChangeStatusDateTime { get; set; }
        public DateTime ChangeStatusDate { get; set; }
        public string EmpCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
