/*
 * Collects the fixed strings used for the registry lookup of the Web API connection, the batch
 * types and the table names written into batch details. It also holds a request limit and reads a
 * page size from the app settings.
 */
using System.Configuration;

namespace EasyPayUtilLib.EPayrollUtilities
{
    public static class Constants
    {
        // Registry keys of the Web API connection.
        public const string ESSRegId = "ESS";
        public const string ESSConnSubRegId = "WebApiConnection";

        // Table names written into batch details.
        public const string ESSEmployeeTable = "Employee";
        public const string ESSBatchRptItemAdd = "BatchRptItemAdd";
        /// <summary>
        /// The failed detail query filters on this value, so leave status details must be written
        /// with this exact text.
        /// </summary>
        public const string ESSiLeaveApplication = "iLeaveApplication";

        // Batch types, also used as footer names.
        public const string ESSSendEmployees = "SendEmployees";
        public const string ESSSendLeaveBalances = "SendLeaveBalances";
        public const string ESSSendPayslips = "SendPayslips";
        public const string ESSSendHolidayLvePattern = "SendHolidaysLvePat";
        public const string ESSSendMainSubRegId = "SendLookups";
        public const string ESSGetLeaveApplications = "GetLeaveApplications";
        public const string ESSUpdateLeaveStatus = "UpdateLeaveStatus";
        public const string ESSReSendLeaveStatus = "ResendLeaveStatus";

        public const int MaxConCurrenctRequests = 4;

        public static int EmployeePageSize()
        {
            // The setting is read again on each call and not cached. A missing key hands int.Parse
            // a null, and that throws, as does a value that is not a number.
            return int.Parse(ConfigurationManager.AppSettings["EmployeePageSize"]);
        }
    }
}
