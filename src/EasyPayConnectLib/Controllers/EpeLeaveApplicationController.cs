/*
 * Takes the leave applications posted by the portal into the payroll's ileaveapplication table and
 * answers each with the status the portal should show. SaveILeaveApplication first looks the
 * application up by its portal id, so a repeated post is answered from the stored row and not
 * inserted again. A new application is checked against the employee table and, through the
 * handed-in leave controller, against the payroll's leave codes. The class also reads back stored
 * applications and the failed leave status details, and it builds a map of employees by EmployeeId
 * on first use. The leave controller is closed together with this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using EasyPayUtilLib.EPayrollUtilities;
using WebApiViewModels.ViewModels;
using EChangeStatus = WebApiViewModels.Utils.EmployeeEnums.EChangeStatus;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLeaveApplicationController : BaseController
    {
        /// <summary>
        /// Used here only for its leave code check.
        /// </summary>
        private readonly EpeLeaveController _leaveController;
        /// <summary>
        /// Null until EmployeeIdDict is first read; after that it holds the whole employee table.
        /// </summary>
        private Dictionary<string, EpeEmployee> _employeeIdDict;

        public EpeLeaveApplicationController(EasypayDbContext context, EpeLeaveController leaveController) : base(context)
        {
            _leaveController = leaveController;
        }

        /// <summary>
        /// Disposes the leave controller that it was handed too, whose connection nothing else closes.
        /// </summary>
        public override void Dispose()
        {
            _leaveController.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Every employee by EmployeeId, read once.
        /// </summary>
        public Dictionary<string, EpeEmployee> EmployeeIdDict
        {
            get
            {
                // The first read loads every employee, and later reads reuse that map, so
                // employees added afterwards are not seen. When EmployeeIds repeat, the last row
                // read wins.
                if (_employeeIdDict == null)
                {
                    _employeeIdDict = new Dictionary<string, EpeEmployee>();
                    foreach (var emp in GetEpeEmployees(string.Empty))
                    {
                        _employeeIdDict[emp.EmployeeId] = emp;
                    }
                }
                return _employeeIdDict;
            }
        }

        public List<EpeiLeaveApplication> GetILeaveApplications(List<string> refIds)
        {
            // Ref ids are bound as strings, in the list's order, and the rows come back ordered by
            // ref id.
            return Query("select lveapprefid, lveappemployeeid, lveappleavecode, lveappstartdate, lveappenddate, " +
                "lveapphours, processed, errormessage from ileaveapplication where lveapprefid in (" +
                Placeholders(refIds.Count) + ") order by lveapprefid", r => new EpeiLeaveApplication
                {
                    LveAppRefId = r[0] as string,
                    LveAppEmployeeId = r[1] as string,
                    LveAppLeaveCode = r[2] as string,
                    LveAppStartDate = r[3] as DateTime?,
                    LveAppEndDate = r[4] as DateTime?,
                    LveAppHours = Convert.ToDecimal(r[5]),
                    Processed = Convert.ToInt32(r[6]),
                    ErrorMessage = r[7] as string
                }, refIds.Cast<object>().ToArray());
        }

        /// <summary>
        /// The details of leave status posts that failed: their status is the negated EChangeStatus.
        /// </summary>
        public List<EpeESSBatchDetails> GetFailedBatchDetails()
        {
            // Only details with the leave application table name are returned, even if other
            // tables have negative statuses. They come in ascending detail sysid order.
            return Query("select essbatchdetailssysid, essbdbatchsysid, essbdepesysid, essbdstatus, essbdmessage " +
                "from essbatchdetails where essbdtablename = ? and essbdstatus < 0 order by essbatchdetailssysid",
                r => new EpeESSBatchDetails
                {
                    ESSBatchDetailsSysId = Convert.ToInt32(r[0]),
                    ESSBDBatchSysId = Convert.ToInt32(r[1]),
                    ESSBDTableName = Constants.ESSiLeaveApplication,
                    ESSBDEPESysId = Convert.ToInt32(r[2]),
                    ESSBDStatus = Convert.ToInt32(r[3]),
                    ESSBDMessage = r[4] as string
                }, Constants.ESSiLeaveApplication);
        }

        /// <summary>
        /// Stores a portal's leave application once; one that names no employee or leave code of the
        /// payroll is stored with its error text and Processed 1. Answers Approved for a stored
        /// application and Rejected, with the error text, for a refused one.
        /// </summary>
        public LeaveApplicationStatusUpdateView SaveILeaveApplication(LeaveApplicationView view)
        {
            // The portal's numeric id becomes the text key, so the lookup and the insert use the
            // same form.
            var refId = view.LeaveApplicationId.ToString();
            // An existing row means the application was already taken. It is not inserted again,
            // and its stored Processed and error text decide the answer.
            var app = GetILeaveApplications(new List<string> { refId }).FirstOrDefault();
            if (app == null)
            {
                int sysId;
                // EmpCode is treated as the employee's sysid. A code that is not a number skips
                // the query and counts as not found.
                var emp = int.TryParse(view.EmpCode, out sysId)
                    ? GetEpeEmployees("where employeesysid = ?", sysId).FirstOrDefault()
                    : null;
                // The employee is checked first; when it is missing, the leave code is not checked
                // and only the employee error is stored. view.LeaveCode must not be null, because
                // Trim is called on it.
                var error = emp == null ? "Employee " + view.EmpCode + " not found in the payroll."
                    : _leaveController.IsLeaveCode(view.LeaveCode.Trim()) ? null
                    : "Leave code " + view.LeaveCode.Trim() + " not found in the payroll.";
                // A refused application is still stored, with Processed 1 and its error text, so a
                // repeated post gets the same rejection without checking again. An accepted one is
                // stored with Processed 0 and a null message.
                app = new EpeiLeaveApplication
                {
                    LveAppRefId = refId,
                    LveAppEmployeeId = emp == null ? string.Empty : emp.EmployeeId,
                    LveAppLeaveCode = view.LeaveCode.Trim(),
                    LveAppStartDate = view.StartDate,
                    LveAppEndDate = view.EndDate,
                    LveAppHours = view.LeaveHours,
                    Processed = error == null ? 0 : 1,
                    ErrorMessage = error
                };
                Execute("insert into ileaveapplication (lveapprefid, lveappemployeeid, lveappleavecode, lveappstartdate, " +
                    "lveappenddate, lveapphours, processed, errormessage) values (?, ?, ?, ?, ?, ?, ?, ?)",
                    app.LveAppRefId, app.LveAppEmployeeId, app.LveAppLeaveCode, app.LveAppStartDate, app.LveAppEndDate,
                    app.LveAppHours, app.Processed, app.ErrorMessage);
            }
            // Both a non-zero Processed and an error text are needed for Rejected. Example: a row
            // with Processed 2 and no error text answers Approved.
            var rejected = app.Processed != 0 && !string.IsNullOrWhiteSpace(app.ErrorMessage);
            // Both change status date fields carry today's date with no time part.
            return new LeaveApplicationStatusUpdateView
            {
                LeaveApplicationId = view.LeaveApplicationId,
                EmpCode = view.EmpCode,
                ChangeStatus = (rejected ? EChangeStatus.Rejected : EChangeStatus.Approved).ToString(),
                ChangeStatusDate = DateTime.Today,
                ChangeStatusDateTime = DateTime.Today,
                ErrorMessage = rejected ? app.ErrorMessage : string.Empty
            };
        }
    }
}
