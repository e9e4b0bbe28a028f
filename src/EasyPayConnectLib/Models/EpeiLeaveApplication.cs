using System;

namespace EasyPayConnectLib.Models
{
    /// <summary>
    /// A leave application taken from the portal; LveAppRefId is the portal's LeaveApplicationId.
    /// </summary>
    public class EpeiLeaveApplication
    {
        public string LveAppRefId { get; set; }
        public string LveAppEmployeeId { get; set; }
        public string LveAppLeaveCode { get; set; }
        public DateTime? LveAppStartDate { get; set; }
        public DateTime? LveAppEndDate { get; set; }
        public decimal LveAppHours { get; set; }
        public int Processed { get; set; }
        public string ErrorMessage { get; set; }
    }
}
