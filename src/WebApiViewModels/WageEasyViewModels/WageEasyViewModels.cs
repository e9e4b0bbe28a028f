/*
 * Plain data carriers for an employee status update and a basic employee record; Json.NET maps
 * their property names directly to JSON field names.
 */
using System;

namespace WebApiViewModels.WageEasyViewModels
{
    public class WeChangeEmployeeStatusUpdateView
    {
        public int ChangeEmployeeId { get; set; }
        public string ChangeStatus { get; set; }
        public DateTime ChangeStatusDateTime { get; set; }
        public DateTime ChangeStatusDate { get; set; }
        public string EmployeeNo { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class WeEmployeeBasicView
    {
        public int Id { get; set; }
    }
}
