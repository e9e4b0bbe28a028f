/*
 * Moves data between the local EasyPay database and a web API. It pushes employees, their leave
 * patterns, holidays, calendar leave patterns, code tables, leave reasons, leave balances and
 * payslips, and it pulls pending leave applications and posts their status back. Each public
 * operation opens a controller over the shared _dbContext, reads rows and sends them through
 * _webApi. It then records the outcome as a batch and batch-detail rows and writes a log header
 * and footer before returning an McsSaExitCode. Composite operations run their parts in a fixed
 * order under one batch, while the leave balance, leave status and payslip paths start one task
 * per item, capped by a SemaphoreSlim, and serialize their log output on _lockObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyPayConnectLib;
using EasyPayConnectLib.Controllers;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using EasyPayUtilLib;
using EasyPayUtilLib.EPayrollUtilities;
using Newtonsoft.Json;
using WebAPIConnectLib;
using WebApiViewModels;
using WebApiViewModels.PayrollViewModels;
using WebApiViewModels.Utils;
using WebApiViewModels.ViewModels;
using EChangeStatus = WebApiViewModels.Utils.EmployeeEnums.EChangeStatus;

namespace EasyPayClientService
{
    /// <summary>
    /// Holds one database context and one API client for the life of the instance, and every
    /// operation below reuses them; an instance built from null parameters leaves both fields null,
    /// so its calls reach null references.
    /// </summary>
    public class EpeStandalone
    {
        /// <summary>
        /// Set once in the constructor and handed to every controller the methods create, including
        /// the controllers created inside the concurrent posting tasks.
        /// </summary>
        private EasypayDbContext _dbContext;
        /// <summary>
        /// API client created in InitialWebApi; all requests in this class go through it, and its
        /// OnLogError event feeds the internal log.
        /// </summary>
        private WebApiConnect _webApi;
        /// <summary>
        /// Kept for BatchRefId, which the holiday and lookup operations use as the reference of the
        /// batch they create or update.
        /// </summary>
        private EpeStandaloneParameters _epePara;

        /// <summary>
        /// Taken by the posting tasks so that the several log lines written for one item stay
        /// together when tasks finish at the same time.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Log labels for headers and footers. The Send* values are different: they are passed to
        /// CreateBatchDetail as the table name of the batch-detail rows.
        /// </summary>
        private readonly string OptionLogEmployeeLvePat = "Employee Leave Pattern";
        private readonly string SendHolidays = "Holidays";
        private readonly string SendLvePattern = "Calendar";
        private readonly string OptionLogHolidays = "Holidays";
        private readonly string OptionLogLvePattern = "Leave Pattern";
        private readonly string OptionLogLveBal = "Send Leave Balance";

        /// <summary>
        /// SendMaint* values name the batch-detail rows for the two maintenance sends, and
        /// OptionLog* values are only log labels.
        /// </summary>
        private readonly string SendMaintCodeTables = "CodeTables";
        private readonly string SendMaintLeaveReasons = "LeaveReasons";
        private readonly string OptionLogCodeTables = "Code Tables";
        private readonly string OptionLogLveReasons = "Leave Reasons";


        /// <summary>
        /// With a null param no field is set. The context is built before InitialWebApi because the
        /// registry fallback there reads through it, and of the database values only the password
        /// is trimmed.
        /// </summary>
        public EpeStandalone(EpeStandaloneParameters param)
        {
            if (param != null)
            {
                _epePara = param;
                _dbContext = new EasypayDbContext
                    {
                        DSN = _epePara.DbName,
                        UserID = _epePara.DbUserName,
                        Password = _epePara.DbPassword.Trim()
                    };
                InitialWebApi(_epePara);
            }
        }

        public McsSaExitCode EpeConnectApi()
        {
            return GetConnectApi();
        }

        /// <summary>
        /// Uses the four API values from the parameters only when all four are non-blank. If any
        /// one is blank, all four come from the ESS connection sub-registry instead, with
        /// RegProperty1 to RegProperty4 passed in the positions of user, password, key and URL.
        /// </summary>
        private void InitialWebApi(EpeStandaloneParameters param)
        {
            if (!string.IsNullOrWhiteSpace(param.ApiUser) && !string.IsNullOrWhiteSpace(param.ApiPassword) &&
                !string.IsNullOrWhiteSpace(param.ApiKey) && !string.IsNullOrWhiteSpace(param.ApiUrl))
            {
                _webApi = new WebApiConnect(param.ApiUser, param.ApiPassword, param.ApiKey, param.ApiUrl);
            }
            else
            {
                var subReg = GetSubRegistry(Constants.ESSRegId, Constants.ESSConnSubRegId);
                _webApi = new WebApiConnect(subReg.RegProperty1, subReg.RegProperty2, subReg.RegProperty3,
                    subReg.RegProperty4);
            }
            // Routes errors the client reports to the internal log through Wac_OnLogError.
            _webApi.OnLogError += Wac_OnLogError;
        }

        private void Wac_OnLogError(string logString)
        {
            Logger.LogInternal(logString);
        }

        /// <summary>
        /// Reads one sub-registry record with a controller that is disposed as soon as the record
        /// is returned.
        /// </summary>
        private EpeSubRegistry GetSubRegistry(string regid, string subregid)
        {
            using (var util = new EpeUtilityController(_dbContext))
            {
                return util.GetSubRegistry(regid, subregid);
            }
        }

        /// <summary>
        /// Probes the API and folds the HTTP status into three exit codes: 200 is no error, 401 is
        /// a name or password error, and any other status, including any other 2xx code, is a
        /// connection error.
        /// </summary>
        private McsSaExitCode GetConnectApi()
        {
            var statusCode = _webApi.GetConnectApi();
            switch (statusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    return McsSaExitCode.McsSaNoError;
                case System.Net.HttpStatusCode.Unauthorized:
                    return McsSaExitCode.McsSaWebAPINamePasswdError;
                default:
                    return McsSaExitCode.McsSaWebAPIConnError;
            }
        }


        /// <summary>
        /// Turns a WebApiResponse into the number of items that went through, plus an error message
        /// and an exit code, testing the branches in order. Success counts all totalCount items. A
        /// 401 or 500 counts none, and a failure with empty ErrorMessages counts none and reports
        /// Unknown Error. Any other failure subtracts the response's ErrorCount, so totalCount 10
        /// with ErrorCount 3 returns 7 with a connection error code.
        /// </summary>
        private int GetWebApiResSuccCount(WebApiResponse webApiResponse, int totalCount, out string errorMsg, out McsSaExitCode mcsExitCode)
        {
            var responseCount = 0;
            errorMsg = string.Empty;
            mcsExitCode = McsSaExitCode.McsSaNoError;
            if (webApiResponse.IsSuccessStatusCode())
            {
                responseCount = totalCount;
                mcsExitCode = McsSaExitCode.McsSaNoError;
            }
            else if (webApiResponse.StatusCode() == System.Net.HttpStatusCode.Unauthorized)
            {
                responseCount = 0;
                errorMsg = webApiResponse.ErrorMessages;
                mcsExitCode = McsSaExitCode.McsSaWebAPINamePasswdError;
            }
            else if (webApiResponse.StatusCode() == System.Net.HttpStatusCode.InternalServerError)
            {
                responseCount = 0;
                errorMsg = webApiResponse.ErrorMessages;
                mcsExitCode = McsSaExitCode.McsSaWebAPIServerError;
            }
            else if (webApiResponse.ErrorMessages == string.Empty)
            {
                responseCount = 0;
                errorMsg = "Unknown Error";
                mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
            }
            else
            {
                responseCount = totalCount - webApiResponse.ErrorCount;
                errorMsg = webApiResponse.ErrorMessages;
                mcsExitCode = McsSaExitCode.McsSaWebAPIConnError;
            }
            return responseCount;
        }

        /// <summary>
        /// Does the same for a raw HttpResponseMessage, but all or nothing. A 2xx status counts
        /// every item, while 401, 500 or any other status counts none, each with its own message
        /// and exit code; the last case carries the ReasonPhrase.
        /// </summary>
        private int GetHolLveResSuccCount(System.Net.Http.HttpResponseMessage httpResponse, int totalCount, out string errorMsg, out McsSaExitCode mcsExitCode)
        {
            var responseCount = 0;
            errorMsg = string.Empty;
            mcsExitCode = McsSaExitCode.McsSaNoError;
            if (httpResponse.IsSuccessStatusCode)
            {
                responseCount = totalCount;
                mcsExitCode = McsSaExitCode.McsSaNoError;
            }
            else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                responseCount = 0;
                errorMsg = "Post Unauthorized";
                mcsExitCode = McsSaExitCode.McsSaWebAPINamePasswdError;
            }
            else if (httpResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                responseCount = 0;
                errorMsg = "Internal Server Error";
                mcsExitCode = McsSaExitCode.McsSaWebAPIServerError;
            }
            else
            {
                responseCount = 0;
                errorMsg = "Error for sending data to Web APi: " + httpResponse.ReasonPhrase;
                mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
            }
            return responseCount;
        }

        #region Employees Leave Pattern

        /// <summary>
        /// Sends the work patterns of the listed employees in one request and then settles their
        /// batch details. empids is a comma-separated list of numeric ids, and a null list gives
        /// zero items. A non-numeric entry makes int.Parse throw, which ends in
        /// PostToWebApiException, and the controller is disposed in finally either way.
        /// </summary>
        private McsSaExitCode PostEpeEmployeeLeavePattern(string empids, EpeESSBatch batch)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Processing Send " + OptionLogEmployeeLvePat);

            var empIdList = new List<string>();
            if (empids != null)
            {
                empIdList = empids.Split(',').ToList();
            }
            // totalCount is the number of ids asked for, not the number of pattern rows found, so
            // the footer compares the request size with the response count.
            var totalCount = empIdList.Count();
            var responseCount = 0;
            var errorMsg = string.Empty;
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var empController = new EpeEmployeeController(_dbContext);

            try
            {

                Logger.LogSubHeader("Getting " + OptionLogEmployeeLvePat, false);
                Logger.LogDebug("EmployeeSysId, CalendarId, EffectiveDate");
                // The debug lines that follow give one row per pattern, with employee code,
                // pattern reference id and effective date, matching the header logged just before.
                var empWorkPatterView = GetEmployeeLeavePatternList(empIdList);
                if (empWorkPatterView != null && empWorkPatterView.Any())
                {
                    foreach (var emplvepat in empWorkPatterView)
                    {
                        Logger.LogDebug(
                            emplvepat.EmployeeCode + ", " +
                            emplvepat.WorkPatternReferenceId + ", " +
                            Common.FormatEpeDateforLog(emplvepat.EffectiveDate));
                    }
                    Logger.LogSubHeader("Posting " + OptionLogEmployeeLvePat + " to WebAPI", true);
                    var httpResponse = _webApi.PostEmployeeWorkPatternHttpResponse(empWorkPatterView);
                    // GetHolLveResSuccCount is all or nothing, so responseCount is either
                    // totalCount or 0.
                    responseCount = GetHolLveResSuccCount(httpResponse, totalCount, out errorMsg, out mcsExitCode);
                    // For each id, reads that employee's detail in this batch under the employee
                    // table. PostEpeEmployeeToWebApi runs PostEmpDetailsToWebApi first, and that
                    // step writes these details. Ids with no detail are passed over.
                    foreach (var empId in empIdList)
                    {
                        var batchDetailForEmployee =
                            empController.GetBatchDetail(batch.ESSBatchSysID, Constants.ESSEmployeeTable,
                                int.Parse(empId));
                        if (batchDetailForEmployee != null)
                        {
                            // A failed post marks the whole batch Failed with the error message,
                            // and the call is repeated for each id that has a detail.
                            if (responseCount == 0)
                            {
                                empController.UpdateBatch(batch, (int) DataTransferStatus.Failed, errorMsg);
                            }
                            else if (batchDetailForEmployee.ESSBDStatus == (int) DataTransferStatus.Success)
                            {
                                // After a successful post, UpdateESSEmployee runs only for
                                // employees whose own detail is Success, and the method blocks on
                                // each call until it completes.
                                empController.UpdateESSEmployee(int.Parse(empId), batch.ESSBatchSysID).Wait();
                            }
                        }
                    }
                }
                else
                {
                    // Having no rows is not an error: the exit code stays McsSaNoError and the
                    // message only reaches the log.
                    responseCount = 0;
                    errorMsg = "No " + OptionLogEmployeeLvePat + " data from EasyPay";
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                responseCount = 0;
                errorMsg = e.Message;
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                empController.Dispose();
            }
            Logger.APIResponse(mcsExitCode, errorMsg);
            Logger.LogFooter(OptionLogEmployeeLvePat, totalCount, responseCount, 0, startDate);

            return mcsExitCode;
        }

        /// <summary>
        /// Reads the leave pattern views for the given id strings with a controller that is
        /// disposed on return.
        /// </summary>
        private List<EmployeeWorkPatternView> GetEmployeeLeavePatternList(List<string> idList)
        {
            using (var epeLeavePattern = new EpeEmployeeLeavePatternController(_dbContext))
            {
                return epeLeavePattern.GetEmployeeLeavePatterns(idList);
            }
        }

        #endregion

        #region LeavePattern

        /// <summary>
        /// Sends holidays and then calendar leave patterns under one batch, created or updated from
        /// BatchRefId. The leave pattern part still runs when the holiday part returns an error
        /// code. The batch is set to Success only when both return McsSaNoError; otherwise the
        /// method returns a general error and leaves the batch as the parts left it. An exception
        /// from the batch calls marks the batch Failed with its message.
        /// </summary>
        public  McsSaExitCode PostEpeHolidaysLvePatToWebApi(string years)
        {
            var mcsSaExitCode =  McsSaExitCode.McsSaNoError;
            var util = new BaseController(_dbContext);
            EpeESSBatch batch = null;
            try
            {
                batch = util.CreateOrUpdateBatch(_epePara.BatchRefId, Constants.ESSSendHolidayLvePattern,
                    0, string.Empty);
                var retHolidays = PostEpeHolidaysToWebApi(batch, years);
                var retLvePattern = PostEpeLeavePatternsToWebApi(batch);
                if (retHolidays == McsSaExitCode.McsSaNoError && retLvePattern == McsSaExitCode.McsSaNoError)
                {
                    batch = util.UpdateBatch(batch, (int) DataTransferStatus.Success, string.Empty);
                    mcsSaExitCode = McsSaExitCode.McsSaNoError;
                }
                else
                {
                    mcsSaExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
                }
            }
            catch (Exception ex)
            {
                batch = util.UpdateBatch(batch, (int) DataTransferStatus.Failed, ex.Message);
                mcsSaExitCode =  McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                util.Dispose();
            }
            return mcsSaExitCode;
        }

        /// <summary>
        /// Posts the holidays for the given years in one request; years is passed to GetHolidays
        /// unchanged. The Holidays batch detail, id 0, is written in finally, so it is attempted
        /// even after an exception. Its status is Success whenever the exit code is McsSaNoError,
        /// which includes the case where there was nothing to send.
        /// </summary>
        private McsSaExitCode PostEpeHolidaysToWebApi(EpeESSBatch batch, string years)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Send Holidays & Leave Patterns - " + OptionLogHolidays);

            var errorMsg = string.Empty;
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var totalCount = 0;
            var responseCount = 0;

            var holCtr = new EpeHolidaysController(_dbContext);

            try
            {
                Logger.LogSubHeader("Getting " + OptionLogHolidays, false);
                var publicholidayViewList = holCtr.GetHolidays(years);
                if (publicholidayViewList != null && publicholidayViewList.Any())
                {
                    totalCount = publicholidayViewList.Count();
                    var index = 0;
                    // index only numbers the debug lines so that each holiday can be picked out in
                    // the log.
                    foreach (var pubVw in publicholidayViewList)
                    {
                        Logger.LogDebug(string.Format("{0} [{1}] : {2} [{3}]",
                            pubVw.Location, index,
                            Common.FormatEpeDateforLog(pubVw.PublicHolidayDate),
                            pubVw.PublicHolidayDescription)
                            );
                        index++;
                    }
                    Logger.LogSubHeader("Posting " + OptionLogHolidays + " to WebAPI", true);
                    var httpResponse = _webApi.PostEmployeeWorkdaysHttpResponse(publicholidayViewList);
                    responseCount = GetHolLveResSuccCount(httpResponse, totalCount, out errorMsg, out mcsExitCode);
                }
                else
                {
                    responseCount = 0;
                    errorMsg = "No " + OptionLogHolidays + " data from EasyPay";
                    mcsExitCode =  McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                responseCount = 0;
                errorMsg = e.Message;
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                var status = mcsExitCode == McsSaExitCode.McsSaNoError
                    ? (int)DataTransferStatus.Success
                    : (int)DataTransferStatus.Failed;
                // Wait blocks until the detail is saved, which happens before the controller is
                // disposed on the next line.
                holCtr.CreateBatchDetail(batch, SendHolidays, 0, status, errorMsg).Wait();

                holCtr.Dispose();
            }

            Logger.APIResponse(mcsExitCode, errorMsg);
            Logger.LogFooter(OptionLogHolidays, totalCount, responseCount, 0, startDate);

            return mcsExitCode;
        }

        /// <summary>
        /// Posts one leave pattern per calendar. totalCount is the number of calendars. A calendar
        /// with no pattern whose PayrollReferenceId equals its CalendarId is logged as a warning
        /// and counted as skipped, so the expected success count is totalCount minus skipCount. For
        /// example, 5 calendars of which 2 have no pattern give skipCount 2, and a successful post
        /// reports 3 sent and 2 skipped.
        /// </summary>
        private McsSaExitCode PostEpeLeavePatternsToWebApi(EpeESSBatch batch)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Send Holidays & Leave Patterns - " + OptionLogLvePattern);

            var errorMsg = string.Empty;
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var totalCount = 0;
            var skipCount = 0;
            var responseCount = 0;

            var lvePatCtr = new EpeLeavePatternController(_dbContext);

            try
            {
                Logger.LogSubHeader("Getting " + OptionLogLvePattern, false);
                var calendarIdList = lvePatCtr.GetEPECalendars();
                // With no calendars nothing is posted, errorMsg stays empty and the exit code
                // stays McsSaNoError, so the footer shows zero.
                if (calendarIdList != null && calendarIdList.Any())
                {
                    totalCount = calendarIdList.Count();
                    var lvePatViewList = lvePatCtr.GetLeavePatterns(calendarIdList);

                    if (lvePatViewList != null && lvePatViewList.Any())
                    {
                        var ndx = 0;
                        foreach (var cal in calendarIdList)
                        {
                            var lvePat = lvePatViewList.Find(x => x.PayrollReferenceId == cal.CalendarId);
                            if (lvePat != null)
                            {
                                Logger.LogDebug(string.Format("{0} [{1}] : Days in Cycle [{2}]",
                                    cal.CalendarId, ndx, lvePat.DaysInCycle));
                            }
                            else
                            {
                                Logger.LogWarning(string.Format("{0} [{1}] : No Leave Pattern",
                                    cal.CalendarId, ndx));
                                skipCount++;
                            }
                            ndx++;
                        }
                        Logger.LogSubHeader("Posting " + OptionLogLvePattern + " to WebAPI", true);
                        // The whole list returned by GetLeavePatterns is posted, not only the rows
                        // matched in the loop above.
                        var httpResponse = _webApi.PostWorkPatternHttpResponse(lvePatViewList);
                        responseCount = GetHolLveResSuccCount(httpResponse, totalCount - skipCount, out errorMsg, out mcsExitCode);
                    }
                    else
                    {
                        responseCount = 0;
                        errorMsg = "No " + OptionLogLvePattern + " data from EasyPay";
                        mcsExitCode = McsSaExitCode.McsSaNoError;
                    }
                }
            }
            catch (Exception e)
            {
                responseCount = 0;
                errorMsg = e.Message;
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                // Uses the same recording rule as holidays, under the Calendar table name with id
                // 0.
                var status = mcsExitCode == McsSaExitCode.McsSaNoError
                    ? (int)DataTransferStatus.Success
                    : (int)DataTransferStatus.Failed;
                lvePatCtr.CreateBatchDetail(batch, SendLvePattern, 0, status, errorMsg).Wait();

                lvePatCtr.Dispose();
            }

            Logger.APIResponse(mcsExitCode, errorMsg);
            Logger.LogFooter(OptionLogLvePattern, totalCount, responseCount, skipCount, startDate);

            return mcsExitCode;
        }

        #endregion

        #region LeaveBalance

        /// <summary>
        /// Builds the multi-line debug text for one employee's leave forecasts. It has a header of
        /// twelve column names and one comma-separated row per forecast in the same column order,
        /// with dates formatted by Common.ShortDateString.
        /// </summary>
        private string FormatLeaveTypes(List<EmployeeLeaveForecastView> list)
        {
            var sb = new System.Text.StringBuilder();
            var header = string.Join(", ", new[]
            {
                "LeaveCode",
                "LatestBalanceDate",
                "PreEntDays",
                "PostEntDate",
                "PostEntDays",
                "PostEntHours",
                "PostProDate",
                "PostProDays",
                "TakenHours",
                "DefPostEntHours",
                "UnprocessedDays",
                "UnprocessedHours"
            });
            sb.AppendLine(header);
            foreach (var e in list)
            {
                sb.AppendLine(string.Join(", ", new object[]
                {
                    e.LeaveCode,
                    Common.ShortDateString(e.LatestBalanceDate),
                    e.PreEntDays,
                    Common.ShortDateString(e.PostEntDate),
                    e.PostEntDays,
                    e.PostEntHours,
                    Common.ShortDateString(e.PostProDate),
                    e.PostProDays,
                    e.TakenHours,
                    e.DefPostEntHours,
                    e.UnprocessedDays,
                    e.UnprocessedHours
                }));
            }
            // Drops the final line break that AppendLine added, which is Environment.NewLine. The
            // header line guarantees there is at least one to remove.
            sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);

            return sb.ToString();
        }

        /// <summary>
        /// Builds a prefix with the employee's name in quotes followed by the employee id and
        /// system id in brackets.
        /// </summary>
        private string GetLeaveLogPrefix(EpeEmployee emp)
        {
            return string.Format("Employee: \"{0}\" [{1}, {2}]",
                emp.EmployeeName, emp.EmployeeId, emp.EmployeeSysId);
        }

        /// <summary>
        /// Sends one employee's leave balances on a thread-pool task and returns 1 on success or 0
        /// otherwise. The caller has already taken a semaphore slot, and this task gives it back
        /// after the catch, so a failed post or database step still releases it. The HTTP call runs
        /// outside the lock so that several employees can post at once.
        /// </summary>
        private async System.Threading.Tasks.Task<int> PostLeaveForcast(EpeESSBatch batch, EpeEmployee emp,
            List<EmployeeLeaveForecastView> empLeaveBalList, System.Threading.SemaphoreSlim semaphore)
        {

            return await System.Threading.Tasks.Task<int>.Run(() =>
            {

                int result = 0;
                var resultMsg = string.Empty;

                var start = DateTime.Now;
                try
                {
                    var httpResponse = _webApi.PostEmpLeaveBalancesListHttpResponse(empLeaveBalList);
                    // The request body is logged as indented JSON only after the post has
                    // returned.
                    Logger.LogInternal(JsonConvert.SerializeObject(empLeaveBalList, Formatting.Indented));
                    Logger.EmptyLine(false);
                    // Everything in this block goes to the log under _lockObj, so the lines of one
                    // employee are not interleaved with another's.
                    lock (_lockObj)
                    {
                        Logger.EmptyLine(false);
                        Logger.LogSubHeader("Posting Employee Leave Balance to WebAPI.", false);
                        if (httpResponse.IsSuccessStatusCode())
                        {
                            Logger.LogInfo(GetLeaveLogPrefix(emp) + " leave balance sent.");
                            Logger.LogDebug(FormatLeaveTypes(empLeaveBalList));
                            result = 1;
                        }
                        else if (httpResponse.StatusCode() == System.Net.HttpStatusCode.Unauthorized)
                        {
                            resultMsg = GetLeaveLogPrefix(emp) + " leave balance upload failed. Unauthorized.";
                            Logger.LogError(resultMsg);
                        }
                        else if (httpResponse.StatusCode() == System.Net.HttpStatusCode.InternalServerError)
                        {
                            resultMsg = GetLeaveLogPrefix(emp) + " leave balance upload failed. Internal Server Error.";
                            Logger.LogError(resultMsg);
                        }
                        else
                        {
                            resultMsg = GetLeaveLogPrefix(emp) + " leave balance upload failed.\n" + httpResponse.ErrorMessages;
                            Logger.LogError(resultMsg);
                        }
                        Logger.LogDebug("Time Taken: " + Common.ToEPETimeString(DateTime.Now - start));
                    } //locked code ends here

                    // The database step runs outside the lock. result is fixed before it, so a
                    // failure here is logged by the catch but the task still returns the HTTP
                    // outcome.
                    using (var lvebalController = new EpeLeaveBalanceController(_dbContext))
                    {
                        if (result == 1)
                        {
                            // Only a successful post marks the employee's leave batch. The detail
                            // below is written in both cases, with result as its status and the
                            // error text, which is empty on success.
                            lvebalController.UpdateLeaveBatch(emp.EmployeeSysId, batch.ESSBatchSysID).Wait();
                        }
                        lvebalController.CreateBatchDetail(batch, Constants.ESSEmployeeTable, emp.EmployeeSysId,
                            result, resultMsg).Wait();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                }
                semaphore.Release();
                return result;
            });
        }

        /// <summary>
        /// Sends leave balances for the comma-separated employee ids under one batch keyed by
        /// refid. Employees are read in pages of 1000, and for each one today's leave forecasts are
        /// fetched and, if any exist, posted on a task. Employees without forecasts are counted as
        /// skipped, and the exit code tells failed posts apart from skipped employees.
        /// </summary>
        public McsSaExitCode PostEmpLeaveBalancesToWebApi(string refid, string empids)
        {
            var start = DateTime.Now;
            Logger.LogHeader(OptionLogLveBal);

            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var lvebalController = new EpeLeaveBalanceController(_dbContext);
            var empController = new EpeEmployeeController(_dbContext);

            var empIdList = new List<string>();
            if (empids != null)
            {
                empIdList = empids.Split(',').ToList();
            }


            var pageIndex = 1;
            const int pageSize = 1000;
            // totalCount counts requested ids, not employees found; a null empids gives 0.
            var totalCount = empIdList.Count();
            var skipped = 0;
            var successCount = 0;
            Logger.LogSubHeader("Getting Employees: " + empids, false);
            // The first page and the batch are fetched before the try, so an exception from either
            // leaves the method without the catch below mapping it to an exit code.
            var empViewList = empController.GetWeEmployeesBasic(empIdList, pageIndex, pageSize).Items;
            var batch = empController.CreateOrUpdateBatch(refid, Constants.ESSSendLeaveBalances, 0, string.Empty
                );

            try
            {
                if (empViewList != null && empViewList.Any())
                {
                    var tasks = new List<System.Threading.Tasks.Task<int>>();
                    using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                    {
                        // Each pass handles one page and then asks for the next, and the loop ends
                        // on the first null or empty page.
                        while (empViewList != null && empViewList.Any())
                        {
                            foreach (var empView in empViewList)
                            {
                                // The last argument is true when the current page holds exactly
                                // one employee.
                                var empLeaveBal = lvebalController.GetEmployeeLeaveForecasts(empView.Id, DateTime.Today,
                                    (empViewList.Count() == 1));

                                // The dictionary indexer throws if EmployeeDict has no entry for
                                // this id, which ends the whole run in the catch with
                                // McsSaLeaveBalanceFailure.
                                var emp = lvebalController.EmployeeDict[empView.Id];
                                if (empLeaveBal != null && empLeaveBal.Any())
                                {
                                    // Blocks while Constants.MaxConCurrenctRequests posts are in
                                    // flight; the slot is released inside PostLeaveForcast.
                                    semaphore.Wait();
                                    tasks.Add(PostLeaveForcast(batch, emp, empLeaveBal, semaphore));
                                }
                                else
                                {
                                    skipped++;
                                    Logger.LogWarning("No Leave Balance found for " + emp.GetShortString());
                                }
                            }
                            pageIndex++;
                            empViewList = empController.GetWeEmployeesBasic(empIdList, pageIndex, pageSize).Items;
                        } //end while
                        // Waits for the tasks from every page while the semaphore is still alive,
                        // since each task releases it as it finishes.
                        System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                    }
                    foreach (var postTask in tasks)
                    {
                        // Results are read after WaitAll, so Result does not block, and each adds
                        // 1 or 0.
                        successCount += postTask.Result;
                    }

                    Logger.EmptyLine(true);
                    Logger.LogFooter("Employees", totalCount, successCount, skipped, start);
                    // The batch gets 1 only when every requested id was sent; any skipped or
                    // failed employee gives 0.
                    batch = empController.UpdateBatch(batch, (totalCount == successCount ? 1 : 0), "");
                    // Worked cases for 10 ids: 7 sent and 2 skipped leaves 1 failed, giving
                    // McsSaLeaveBalanceFailure; 8 sent and 2 skipped gives
                    // McsEasyPayNoUnprocessedLeaveBalances; all 10 sent gives McsSaNoError.
                    if (totalCount - successCount - skipped > 0) // not everyone successfully sent
                    {
                        mcsExitCode = McsSaExitCode.McsSaLeaveBalanceFailure;
                    }
                    else if (skipped > 0)
                    {
                        mcsExitCode = McsSaExitCode.McsEasyPayNoUnprocessedLeaveBalances;
                    }
                    else
                    {
                        mcsExitCode = McsSaExitCode.McsSaNoError;
                    }
                }
                else
                {
                    Logger.LogInfo("No leave balance sent.");
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Sending leave balance to Web APi: " + e + ".");
                mcsExitCode = McsSaExitCode.McsSaLeaveBalanceFailure;
            }
            finally
            {
                lvebalController.Dispose();
                empController.Dispose();
            }
            return mcsExitCode;
        }

        #endregion

        #region Leave Status

        /// <summary>
        /// Maps a saved leave application to the status name sent to the API. Null gives Pending
        /// and Processed equal to 0 gives Approved. A processed row with a non-blank ErrorMessage
        /// gives Rejected, and any other processed row gives Approved.
        /// </summary>
        private string GetChangeStatus(EpeiLeaveApplication app)
        {
            if (app == null)
            {
                return EChangeStatus.Pending.ToString();
            }
            if (app.Processed == 0)
            {
                return EChangeStatus.Approved.ToString();
            }
            if (!string.IsNullOrWhiteSpace(app.ErrorMessage))
            {
                return EChangeStatus.Rejected.ToString();
            }
            return EChangeStatus.Approved.ToString();
        }

        /// <summary>
        /// Posts the current status of the listed leave applications, where RefIds is a
        /// comma-separated list passed to GetILeaveApplications. An application whose employee is
        /// missing from EmployeeIdDict is logged and skipped, so it counts in totalCount but never
        /// in successCount. Exceptions are not caught here and reach the caller after the
        /// controller is disposed; otherwise the result is McsSaNoError.
        /// </summary>
        public McsSaExitCode UpdateLeaveStatus(string RefIds)
        {
            var start = DateTime.Now;

            var refIds = new List<string>();
            if (RefIds != null)
            {
                refIds = RefIds.Split(',').ToList();
            }
            int totalCount = refIds.Count();
            int successCount = 0;
            var leaveController = new EpeLeaveApplicationController(
                _dbContext,
                new EpeLeaveController(_dbContext)
                );
            try
            {
                var batch = leaveController.CreateOrUpdateBatch("", Constants.ESSUpdateLeaveStatus, 0, string.Empty);
                List<EpeiLeaveApplication> list = leaveController.GetILeaveApplications(refIds);
                List<Task<int>> tasks = new List<Task<int>>();
                using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                {

                    foreach (var app in list)
                    {
                        EpeEmployee emp = null;
                        if (!leaveController.EmployeeIdDict.TryGetValue(app.LveAppEmployeeId, out emp))
                        {
                            Logger.LogError("Employee Id (" + app.LveAppEmployeeId + ") not found.");
                            continue;
                        }

                        // LveAppRefId must parse as an int because it becomes the application id
                        // sent to the API; EmpCode is the employee's system id as text.
                        var statusView = new LeaveApplicationStatusUpdateView
                        {
                            LeaveApplicationId = int.Parse(app.LveAppRefId),
                            EmpCode = emp.EmployeeSysId.ToString(),
                            ChangeStatus = GetChangeStatus(app),
                            ChangeStatusDate = DateTime.Today,
                            ChangeStatusDateTime = DateTime.Today
                        };
                        semaphore.Wait();
                        // Passing the batch and no detail makes PostApplicationStatus create a new
                        // batch detail for this application.
                        tasks.Add(PostApplicationStatus(batch, null, statusView, semaphore));
                    }
                    System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                }
                foreach (var postTask in tasks)
                {
                    successCount += postTask.Result;
                }
                Logger.LogFooter(Constants.ESSUpdateLeaveStatus, totalCount, successCount, 0, start);
                // The batch gets 1 only when every requested id was posted successfully.
                leaveController.UpdateBatch(batch, (totalCount == successCount ? 1 : 0), string.Empty);
            }
            finally
            {
                leaveController.Dispose();
            }

            return McsSaExitCode.McsSaNoError;
        }

        /// <summary>
        /// Retries status posts recorded as failed. A failed detail stores the negated status
        /// value, so multiplying it by -1 gives back the change status that was attempted. The
        /// detail itself is passed on, so PostApplicationStatus updates that row instead of
        /// creating a new one. Details whose application or employee cannot be found are logged and
        /// skipped, and errors are logged with McsSaNoError returned.
        /// </summary>
        public McsSaExitCode ResendLeaveStatus()
        {
            var startTime = DateTime.Now;
            Logger.LogHeader("Resend Failed Leave Status");
            int total = 0;
            int success = 0;
            var leaveController = new EpeLeaveApplicationController(
                _dbContext,
                new EpeLeaveController(_dbContext)
                );
            try
            {
                List<EpeESSBatchDetails> list = leaveController.GetFailedBatchDetails();
                total = list.Count();
                Logger.LogDebug("Resending failed requests: " +
                    (list.Count > 0 ? string.Join(",", list.Select(x => x.ESSBDEPESysId)) : "None"));
                // The early return still runs the finally block, so the controller is disposed.
                if (total == 0)
                {
                    return McsSaExitCode.McsSaNoError;
                }
                List<Task<int>> tasks = new List<Task<int>>();
                using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                {
                    foreach (var detail in list)
                    {
                        Logger.LogDebug(string.Format("Getting iLeaveApplication Record Id: {0} ******",
                            detail.ESSBDEPESysId));
                        // For example, a detail stored with status -v, where v is an EChangeStatus
                        // value, gives back v here, and the name of v is what is resent.
                        var changeStatus = ((EChangeStatus)(detail.ESSBDStatus * (-1))).ToString();
                        EpeiLeaveApplication app =
                            leaveController.GetILeaveApplications(new List<string>() { detail.ESSBDEPESysId.ToString() })
                                .FirstOrDefault();
                        if (app == null)
                        {
                            Logger.LogError("Can't find iLeaveApplication. Id: " + detail.ESSBDEPESysId.ToString());
                            continue;
                        }
                        EpeEmployee emp = null;
                        if (!leaveController.EmployeeIdDict.TryGetValue(app.LveAppEmployeeId, out emp))
                        {
                            Logger.LogError("Can't find Employee. Id: " + app.LveAppEmployeeId);
                            continue;
                        }
                        // Unlike UpdateLeaveStatus, the application id comes from the detail's
                        // ESSBDEPESysId and the stored ESSBDMessage goes out as the error message.
                        var statusView = new LeaveApplicationStatusUpdateView
                        {
                            LeaveApplicationId = detail.ESSBDEPESysId,
                            EmpCode = emp.EmployeeSysId.ToString(),
                            ChangeStatus = changeStatus,
                            ChangeStatusDate = DateTime.Today,
                            ChangeStatusDateTime = DateTime.Today,
                            ErrorMessage = detail.ESSBDMessage
                        };
                        semaphore.Wait();
                        tasks.Add(PostApplicationStatus(null, detail, statusView, semaphore));
                    }
                    System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                }
                foreach (var postTask in tasks)
                {
                    success += postTask.Result;
                }
                Logger.LogFooter(Constants.ESSReSendLeaveStatus, total, success, 0, startTime);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
            finally
            {
                leaveController.Dispose();
            }
            return McsSaExitCode.McsSaNoError;
        }

        /// <summary>
        /// Sets the listed leave applications back to Pending in the API. idList is
        /// comma-separated, and each item is an application id and an employee code joined by a
        /// dot, so 123.45 sends application 123 for employee code 45. Neither a batch nor a detail
        /// is passed, so nothing is written to the batch tables. Errors are logged and the method
        /// returns McsSaNoError.
        /// </summary>
        public McsSaExitCode ResetLeaveStatus(string idList)
        {
            var startTime = DateTime.Now;
            Logger.LogHeader("Resetting leave requests in WebAPI");
            int total = 0;
            int success = 0;
            var leaveController = new EpeLeaveApplicationController(
                _dbContext,
                new EpeLeaveController(_dbContext)
                );
            try
            {
                var list = idList.Split(',').ToList();
                total = list.Count();
                Logger.LogDebug("Resetting leave requests: " + idList);
                if (total == 0)
                {
                    return McsSaExitCode.McsSaNoError;
                }
                List<Task<int>> tasks = new List<Task<int>>();
                using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                {
                    foreach (var item in list)
                    {
                        // Only the first two parts of the split are used, and the first must parse
                        // as an int.
                        var idEmp = item.Split('.');
                        var leaveAppId = int.Parse(idEmp[0]);
                        var empCode = idEmp[1];
                        var statusView = new LeaveApplicationStatusUpdateView
                        {
                            LeaveApplicationId = leaveAppId,
                            EmpCode = empCode,
                            ChangeStatus = EChangeStatus.Pending.ToString(),
                            ChangeStatusDate = DateTime.Today,
                            ChangeStatusDateTime = DateTime.Today,
                            ErrorMessage = string.Empty
                        };
                        semaphore.Wait();
                        tasks.Add(PostApplicationStatus(null, null, statusView, semaphore));
                    }
                    System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                }
                foreach (var postTask in tasks)
                {
                    success += postTask.Result;
                }
                Logger.LogFooter(Constants.ESSReSendLeaveStatus, total, success, 0, startTime);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
            finally
            {
                leaveController.Dispose();
            }
            return McsSaExitCode.McsSaNoError;
        }
        /// <summary>
        /// Sends one leave status update on a thread-pool task and returns 1 when the API accepts
        /// it, else 0. The post, the logging under _lockObj and the batch bookkeeping each run
        /// inside their own try block. The semaphore slot taken by the caller is released after
        /// both try blocks.
        /// </summary>
        private async System.Threading.Tasks.Task<int> PostApplicationStatus(EpeESSBatch batch, EpeESSBatchDetails batchDetails, LeaveApplicationStatusUpdateView statusView, System.Threading.SemaphoreSlim semaphore)
        {

            return await System.Threading.Tasks.Task<int>.Run(() =>
            {
                int success = 0;
                // status stays -1 unless the post succeeds, and it sets the sign of the value
                // stored in the batch tables.
                int status = -1;
                string message = "";
                var start = DateTime.Now;
                try
                {
                    var response = _webApi.PostLeaveApplicationStatusUpdate(statusView);
                    Logger.LogInternal(JsonConvert.SerializeObject(response));
                    // The full response is logged as JSON before its status is checked.
                    if (response.IsSuccessStatusCode())
                    {
                        success = 1;
                        status = 1;
                    }
                    else if (response.StatusCode() == System.Net.HttpStatusCode.Unauthorized)
                    {
                        message = "Unautorized";
                    }
                    else
                    {
                        message = "GetLeaveApplicationById failed for " + statusView.LeaveApplicationId + ".  " +
                            "Error: " + response.ErrorMessages;
                    }
                    if (success != 1)
                    {
                        Logger.LogError(message);
                    }
                }
                catch (Exception ex)
                {
                    message = ex.ToString();
                }
                finally
                {
                    // The lines for one post are written together under the lock. The status and
                    // error message shown come from the view, and message is logged too when it is
                    // non-blank.
                    lock (_lockObj)
                    {
                        Logger.LogDebug(string.Format("Posting Leave Status. Id: {0}, Status: {1}, Message: {2}",
                            statusView.LeaveApplicationId, statusView.ChangeStatus, statusView.ErrorMessage));
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            Logger.LogError(message);
                        }
                        Logger.LogDebug("Time taken: " + Common.ToEPETimeString(DateTime.Now - start));
                        Logger.DashLine(false);
                    }
                }

                try
                {
                    using (var cont = new BaseController(_dbContext))
                    {
                        EChangeStatus sta;
                        // Parses the status name back to its EChangeStatus value; a name that does
                        // not parse gives 0.
                        int intSta = (Enum.TryParse(statusView.ChangeStatus, out sta) ? (int)sta : 0);
                        // A view whose status has value v stores v on success and -v on failure,
                        // which is what ResendLeaveStatus reverses; a name that does not parse
                        // stores 0 either way.
                        var finalStatus = status * intSta;
                        // With a batch, a new detail keyed by the application id is created. With
                        // only batchDetails, that existing row is updated, and with neither,
                        // nothing is written.
                        if (batch != null)
                        {
                            cont.CreateBatchDetail(batch, Constants.ESSiLeaveApplication,
                            statusView.LeaveApplicationId, finalStatus, message).Wait();
                        }
                        else if (batchDetails != null)
                        {
                            cont.UpdateBatchDetailStatus(batchDetails.ESSBatchDetailsSysId, finalStatus, message);
                        }

                    }

                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                }
                // Released after both try blocks, so the slot comes back even when the post or the
                // save throws.
                semaphore.Release();
                return success;
            });
        }

        /// <summary>
        /// Pulls leave applications in Pending status from the API, saves each one into the
        /// database and posts back the status that the save produced. Failed status posts from
        /// earlier runs are resent first, and the result of that resend is not checked. Exceptions
        /// are logged and mapped to PostToWebApiException; otherwise the result is McsSaNoError.
        /// </summary>
        public McsSaExitCode GetLeaveApplications()
        {
            //first resend failed status
            ResendLeaveStatus();
            var startTime = DateTime.Now;
            Logger.LogHeader("Get Leave Applications");
            int totalCount = 0;
            int successCount = 0;
            int rejected = 0;
            var leaveController = new EpeLeaveApplicationController(
                _dbContext,
                new EpeLeaveController(_dbContext)
                );
            try
            {
                var batch = leaveController.CreateOrUpdateBatch("", Constants.ESSGetLeaveApplications,
                    0, string.Empty);
                var lvAppList = _webApi
                    .GetLeaveApplicationByStatus(EChangeStatus.Pending.ToString());
                if (lvAppList != null && lvAppList.Any())
                {
                    List<Task<int>> tasks = new List<Task<int>>();
                    totalCount = lvAppList.Count();
                    Logger.LogInternal(JsonConvert.SerializeObject(lvAppList, Formatting.Indented));
                    using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                    {
                        foreach (var appItem in lvAppList)
                        {
                            Logger.LogDebug(string.Format("ESS Leave Id: {0}, Emp Code:{1}, Leave Type:{2}, Start Date: {3}, End Date: {4}, Hours: {5}",
                                appItem.LeaveApplicationId, appItem.EmpCode, appItem.LeaveCode.Trim(),
                                Common.ShortDateString(appItem.StartDate),
                                Common.ShortDateString(appItem.EndDate),
                                appItem.LeaveHours)
                                );
                            // SaveILeaveApplication stores the application and returns the status
                            // view that is then posted for it.
                            var statusView = leaveController.SaveILeaveApplication(appItem);
                            // A rejected application is still posted, but successCount drops by
                            // one and rejected rises, so that item does not count as a success
                            // even when its post returns 1.
                            if (statusView.ChangeStatus == EChangeStatus.Rejected.ToString())
                            {
                                successCount--;
                                rejected++;
                                Logger.LogWarning(string.Format("ESS Leave Id: {0}, Emp Code:{1} has been rejected.",
                                    appItem.LeaveApplicationId, appItem.EmpCode));
                            }
                            semaphore.Wait();
                            tasks.Add(PostApplicationStatus(batch, null, statusView, semaphore));
                        }
                        System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                    }
                    // Worked count: 5 applications with 1 rejected and all 5 posts accepted give
                    // -1 + 5 = 4 successes. The footer then shows 5, 4 and 1 rejected, and the
                    // batch status is 0 because 5 is not 4.
                    foreach (var postTask in tasks)
                    {
                        successCount += postTask.Result;
                    }
                    leaveController.UpdateBatch(batch, (totalCount == successCount ? 1 : 0), string.Empty);
                    Logger.LogFooter(Constants.ESSGetLeaveApplications, totalCount, successCount,
                        rejected, startTime);
                    return McsSaExitCode.McsSaNoError;
                }
                else
                {
                    Logger.LogInfo("No leave application found.");
                    return McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
                return McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                leaveController.Dispose();
            }
        }
        #endregion
        

        #region Code Maintenance
        /// <summary>
        /// Sends code tables and then leave reasons under one batch named by BatchRefId, on the
        /// same pattern as PostEpeHolidaysLvePatToWebApi. The second part runs even when the first
        /// returns an error code. The batch becomes Success only when both return McsSaNoError, and
        /// an exception marks it Failed.
        /// </summary>
        public McsSaExitCode PostEpeLookupsToWebApi()
        {
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var util = new BaseController(_dbContext);
            EpeESSBatch batch = null;
            try
            {
                batch = util.CreateOrUpdateBatch(_epePara.BatchRefId, Constants.ESSSendMainSubRegId,
                    0, string.Empty);
                var retCodeTables = PostEpeCodeTablesToWebApi(batch);
                var retLeaveReasons = PostEpeLeaveReasonToWebApi(batch);
                if (retCodeTables == McsSaExitCode.McsSaNoError && retLeaveReasons == McsSaExitCode.McsSaNoError)
                {
                    batch = util.UpdateBatch(batch, (int)DataTransferStatus.Success, string.Empty);
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
                else
                {
                    mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
                }
            }
            catch (Exception ex)
            {
                batch = util.UpdateBatch(batch, (int)DataTransferStatus.Failed, ex.Message);
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                util.Dispose();
            }
            return mcsExitCode;
        }

        /// <summary>
        /// Posts all lookup rows in one request. Unlike holidays, the count comes from
        /// GetWebApiResSuccCount, so a failure that reports per-item errors can still count some
        /// rows as sent.
        /// </summary>
        private McsSaExitCode PostEpeCodeTablesToWebApi(EpeESSBatch batch)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Send Maintenance - " + OptionLogCodeTables);

            var errorMsg = string.Empty;
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var totalCount = 0;
            var responseCount = 0;

            var lookupsCtr = new EpeLookupsController(_dbContext);

            try
            {
                Logger.LogSubHeader("Getting " + OptionLogCodeTables, false);
                var lookupViewList = lookupsCtr.GetLookups();
                if (lookupViewList != null && lookupViewList.Any())
                {
                    totalCount = lookupViewList.Count();
                    var index = 0;
                    foreach (var lookupView in lookupViewList)
                    {
                        Logger.LogDebug(string.Format("{0} [{1}] : {2} [{3}]",
                            lookupView.Type, index, lookupView.Code, lookupView.Description));
                        index++;
                    }
                    Logger.LogSubHeader("Posting " + OptionLogCodeTables + " to WebAPI", true);
                    var webApiResp = _webApi.PostLookupViewListHttpResponse(lookupViewList);
                    responseCount = GetWebApiResSuccCount(webApiResp, totalCount, out errorMsg, out mcsExitCode);
                }
                else
                {
                    responseCount = 0;
                    errorMsg = "No " + OptionLogCodeTables + " data from EasyPay";
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                responseCount = 0;
                errorMsg = e.Message;
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                // The CodeTables detail, id 0, is written in finally. A partial success still
                // carries a non-zero exit code and so is recorded as Failed.
                var status = mcsExitCode == McsSaExitCode.McsSaNoError
                    ? (int)DataTransferStatus.Success
                    : (int)DataTransferStatus.Failed;
                lookupsCtr.CreateBatchDetail(batch, SendMaintCodeTables, 0, status, errorMsg).Wait();

                lookupsCtr.Dispose();
            }

            Logger.APIResponse(mcsExitCode, errorMsg);
            Logger.LogFooter(OptionLogCodeTables, totalCount, responseCount, 0, startDate);


            return mcsExitCode;
        }

        /// <summary>
        /// Posts the leave reasons in one request and records them under the LeaveReasons table
        /// name, counting partial success on the same rules as the code tables.
        /// </summary>
        private McsSaExitCode PostEpeLeaveReasonToWebApi(EpeESSBatch batch)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Send Maintenance - " + OptionLogLveReasons);

            var errorMsg = string.Empty;
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var totalCount = 0;
            var responseCount = 0;

            var lookupsCtr = new EpeLeaveReasonsController(_dbContext);

            try
            {
                Logger.LogSubHeader("Getting " + OptionLogLveReasons, false);
                var lookupViewList = lookupsCtr.GetLeaveReasons(1, 1000).Items; //issue if > 1000 rows
                if (lookupViewList != null && lookupViewList.Any())
                {
                    totalCount = lookupViewList.Count();
                    var index = 0;
                    foreach (var lookupView in lookupViewList)
                    {
                        Logger.LogDebug(string.Format("{0} [{1}] : {2} [{3}]",
                            lookupView.LeaveType, index,
                            lookupView.LeaveReasonCode,
                            lookupView.LeaveReasonDescription));
                        index++;
                    }
                    Logger.LogSubHeader("Posting " + OptionLogLveReasons + " to WebAPI", true);
                    var httpResponse = _webApi.PostLeaveReasonViewListHttpResponse(lookupViewList);
                    responseCount = GetWebApiResSuccCount(httpResponse, totalCount, out errorMsg, out mcsExitCode);
                }
                else
                {
                    responseCount = 0;
                    errorMsg = "No " + OptionLogLveReasons + " from EasyPay";
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
            }
            catch (Exception e)
            {
                responseCount = 0;
                errorMsg = e.Message;
                mcsExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                var status = mcsExitCode == McsSaExitCode.McsSaNoError
                    ? (int)DataTransferStatus.Success
                    : (int)DataTransferStatus.Failed;
                lookupsCtr.CreateBatchDetail(batch, SendMaintLeaveReasons, 0, status, errorMsg).Wait();

                lookupsCtr.Dispose();
            }

            Logger.APIResponse(mcsExitCode, errorMsg);
            Logger.LogFooter(OptionLogLveReasons, totalCount, responseCount, 0, startDate);

            return mcsExitCode;
        }

        #endregion

        #region Employees

        /// <summary>
        /// Sends employee details and then employee leave patterns for the same comma-separated ids
        /// under one batch keyed by refid. The order matters, because the detail step writes the
        /// per-employee batch details that the leave pattern step reads. The batch becomes Success
        /// only when both steps return McsSaNoError, and an exception marks it Failed.
        /// </summary>
        public McsSaExitCode PostEpeEmployeeToWebApi(string refid, string empids)
        {
            var retSaExitCode = McsSaExitCode.McsSaNoError;
            var empController = new EpeEmployeeController(_dbContext);
            EpeESSBatch batch = null;
            try
            {
                batch = empController.CreateOrUpdateBatch(refid, Constants.ESSSendEmployees,
                    0, string.Empty);
                var retEmp = PostEmpDetailsToWebApi(empids, batch);
                var retLeaveData = PostEpeEmployeeLeavePattern(empids, batch);
                if (retEmp == McsSaExitCode.McsSaNoError && retLeaveData == McsSaExitCode.McsSaNoError)
                {
                    batch = empController.UpdateBatch(batch, (int)DataTransferStatus.Success, string.Empty);
                    retSaExitCode = McsSaExitCode.McsSaNoError;
                }
                else
                {
                    retSaExitCode =  McsSaExitCode.McsSaWebAPIGeneralError;
                }
            }
            catch (Exception ex)
            {
                batch = empController.UpdateBatch(batch, (int)DataTransferStatus.Failed, ex.Message);
                retSaExitCode = McsSaExitCode.PostToWebApiException;
            }
            finally
            {
                empController.Dispose();
            }
            return retSaExitCode;
        }

        /// <summary>
        /// Pages through the requested employees with Constants.EmployeePageSize() and posts each
        /// page as one request. A 2xx reply carries one entry per employee, and each entry becomes
        /// a batch detail: status 1, or 0 with its errors when it lists any. The exit code is the
        /// last error set across pages, or McsSaNoError if none was set.
        /// </summary>
        private McsSaExitCode PostEmpDetailsToWebApi(string empids, EpeESSBatch batch)
        {
            var startDate = DateTime.Now;
            Logger.LogHeader("Processing Send Employees");

            var empIdList = new List<string>();
            if (empids != null)
            {
                empIdList = empids.Split(',').ToList();
            }

            var totalCount = empIdList.Count();
            var responseCount = 0;
            var errorSample = new List<string>();
            var mcsExitCode = McsSaExitCode.McsSaNoError;
            var empController = new EpeEmployeeController(_dbContext);
            try
            {
                var pageIndex = 1;
                var pageSize = Constants.EmployeePageSize();
                Logger.LogSubHeader("Getting Employees [EmployeeSysId] : " + empids, false);
                var empViewList = empController.GetEmployees(empIdList, pageIndex, pageSize).Items;
                if (empViewList != null && empViewList.Any())
                {
                    // Each pass posts the page already read and then reads the next one, stopping
                    // at the first null or empty page.
                    while (empViewList != null && empViewList.Any())
                    {
                        Logger.LogSubHeader("Posting Employee List to WebAPI", true);
                        Logger.LogInternal(JsonConvert.SerializeObject(empViewList, Formatting.Indented));
                        var web = _webApi.PostEmployeeListHttpResponse(empViewList);
                        Logger.LogInfo("Status, EmployeeName, EmployeeId, EmployeeSysId, CessationDate, ErrorMessage");
                        // The body of a successful reply is read synchronously through Result and
                        // then deserialized into an EmployeeResponseView.
                        if (web.IsSuccessStatusCode)
                        {
                            var empResponse =
                                Newtonsoft.Json.JsonConvert.DeserializeObject<WebApiViewModels.ViewModels.EmployeeResponseView>(
                                    web.Content.ReadAsStringAsync().Result);
                            if (empResponse.Employees.Any())
                            {
                                foreach (var emp in empResponse.Employees)
                                {
                                    // EmployeeDict must hold the returned IdEmployee. A missing
                                    // key throws, the catch reports a general error, and later
                                    // pages are not sent.
                                    var epeEmp = empController.EmployeeDict[emp.IdEmployee];
                                    if (emp.Errors.Count > 0)
                                    {
                                        var errorMessage = string.Empty;
                                        foreach (var error in emp.Errors)
                                        {
                                            // Each error ends with a line break, so the joined
                                            // text has one error per line.
                                            errorMessage += error + "\n";
                                        }
                                        Logger.LogInfo("Fail, " + empController.GetEmployeeLogPrefix(epeEmp) + ", " + errorMessage);
                                        empController.CreateBatchDetail(batch, Constants.ESSEmployeeTable, emp.IdEmployee, 0, errorMessage).Wait();
                                        mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
                                    }
                                    else
                                    {
                                        responseCount++;
                                        Logger.LogInfo("Success, " + empController.GetEmployeeLogPrefix(epeEmp) + ",");
                                        empController.CreateBatchDetail(batch, Constants.ESSEmployeeTable, emp.IdEmployee, 1, string.Empty).Wait();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A 401 stops paging at once, so later pages are neither fetched nor
                            // sent.
                            if (web.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                var errorMessage = "Post Employee Details Unauthorized";
                                mcsExitCode = McsSaExitCode.McsSaWebAPINamePasswdError;
                                Logger.LogError(errorMessage);
                                errorSample.Add(errorMessage);
                                break;
                            }

                            // A 500 or any other failure is recorded and paging goes on with the
                            // next page; the employees on the failed page get no batch detail.
                            if (web.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                            {
                                var errorMessage = "Internal Server Error.";
                                Logger.LogError(errorMessage);
                                mcsExitCode = McsSaExitCode.McsSaWebAPIServerError;
                                errorSample.Add(errorMessage);
                            }
                            else
                            {
                                var errorMessage = "Error for sending employees detail to Web APi: " + web.ReasonPhrase + ".";
                                mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
                                Logger.LogError(errorMessage);
                                errorSample.Add(errorMessage);
                            }
                        }
                        pageIndex++;
                        empViewList = empController.GetEmployees(empIdList, pageIndex, pageSize).Items;
                    }
                    // The batch gets 1 only when every requested id came back without errors, and
                    // its message joins the page-level errors, one per line.
                    batch =
                        empController.UpdateBatch(batch, (totalCount == responseCount ? 1 : 0), string.Join("\n", errorSample));
                }
                else
                {
                    Logger.LogInfo("No employee sent. ");
                    mcsExitCode = McsSaExitCode.McsSaNoError;
                }
                Logger.LogFooter("Employee", totalCount, responseCount, 0, startDate);
            }
            catch (Exception e)
            {
                Logger.LogError("Sending employees detail to Web APi: " + e + ".");
                mcsExitCode = McsSaExitCode.McsSaWebAPIGeneralError;
            }
            finally
            {
                empController.Dispose();
            }
            return mcsExitCode;
        }
        #endregion
        #region Payslip

        /// <summary>
        /// Uses the same prefix format as GetLeaveLogPrefix: the name in quotes, then employee id
        /// and system id.
        /// </summary>
        private string GetPayslipLogPrefix(EpeEmployee emp)
        {
            return string.Format("Employee: \"{0}\" [{1}, {2}]",
                emp.EmployeeName, emp.EmployeeId, emp.EmployeeSysId);
        }

        /// <summary>
        /// Uploads one payslip PDF view on a thread-pool task and returns 1 on success or 0. The
        /// task's short result is widened to int by the await. As in the other posting tasks, the
        /// caller takes the semaphore slot and this task releases it after the catch.
        /// </summary>
        private async System.Threading.Tasks.Task<int> PostPayslip(EpeESSBatch batch, EpeBatchRptItemAdd payInfo, EpeEmployee emp, 
            PayAdvicePDFView payView, System.Threading.SemaphoreSlim semaphore)
        {

            return await System.Threading.Tasks.Task<short>.Run(() =>
            {

                short result = 0;
                var resultMsg = string.Empty;

                var start = DateTime.Now;
                try
                {

                    var response = _webApi.PostPayAdvicePdfwHttpResponse(payView);

                    if (response.IsSuccessStatusCode())
                    {
                        result = 1;
                        resultMsg = GetPayslipLogPrefix(emp) + " payslip uploaded successfully.";
                    }
                    else if (response.StatusCode() == System.Net.HttpStatusCode.Unauthorized)
                    {
                        resultMsg = GetPayslipLogPrefix(emp) + " payslip upload failed. Unauthorized";
                    }
                    else if (response.StatusCode() == System.Net.HttpStatusCode.InternalServerError)
                    {
                        resultMsg = GetPayslipLogPrefix(emp) + " payslip upload failed. Internal Server error";
                    }
                    else
                    {
                        resultMsg = GetPayslipLogPrefix(emp) + " payslip upload failed.\n " + response.ErrorMessages;
                    }

                    // The request fields and the outcome are logged as one block under _lockObj.
                    lock (_lockObj)
                    {
                        Logger.EmptyLine(false);
                        Logger.LogDebug(
                            "EmpCode:\t" + payView.EmpCode + " \n" +
                            string.Format("idPayAdvicePDF:\t{0} \n", payView.idPayAdvicePDF) +
                            "PeriodStart:\t" + Common.ShortDateString(payView.PeriodStart) + " \n" +
                            "PeriodEnd:\t" + Common.ShortDateString(payView.PeriodEnd) + " \n" +
                            "PayAdviceDate:\t" + Common.ShortDateString(payView.PayAdviceDate));

                        if (result == 0)
                        {
                            Logger.LogError(resultMsg);
                        }
                        else
                        {
                            Logger.LogInfo(resultMsg);
                        }
                    

                        Logger.LogDebug("Time Taken: " + Common.ToEPETimeString(DateTime.Now - start));
                        Logger.DashLine(false);
                    } //locked code ends here

                    using (var payController = new EpePayslipController(_dbContext))
                    {
                        // A batch detail keyed by idPayAdvicePDF records the outcome, with the
                        // message only on failure, and UpdateBatRptItemAdd stores the same 1 or 0
                        // on the payslip row. result is already set, so a database failure here
                        // still returns the HTTP outcome.
                        payController.CreateBatchDetail(batch, Constants.ESSBatchRptItemAdd,
                            payView.idPayAdvicePDF, result, result == 1 ? string.Empty : resultMsg).Wait();

                        payController.UpdateBatRptItemAdd(payInfo, result);
                    }

                }

                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                }

                semaphore.Release();
                return (result);
            });
        }

        /// <summary>
        /// Sends the payslips whose ids are given as a comma-separated list. Each id is looked up,
        /// its employee and PDF view are loaded, and the upload runs on a task capped by the
        /// semaphore. Missing payslips are logged and skipped but still count in totalCount, so ids
        /// 11,12,13 with one missing and two uploaded give 2 of 3 and McsSaPayslipFailure.
        /// </summary>
        public McsSaExitCode PostPaySlipsToWebApi(string batchRef, string ids)
        {
            Logger.LogHeader("Send Payslips");
            int totalCount = 0;
            int successCount = 0;

            var startTime = DateTime.Now;

            var payController = new EpePayslipController(_dbContext);

            try
            {
                Logger.LogDebug("Getting payslips: " + ids);
                var idList = new List<int>();
                if (ids != null)
                {
                    // Every entry must parse as an int; a non-numeric one throws and ends the run
                    // in the catch with McsSaPayslipFailure. A null ids gives an empty list.
                    idList = ids.Split(',').Select(x => int.Parse(x)).ToList();
                }
                totalCount = idList.Count();
                var payInfoList = payController.GetPaySlipsInfoList(idList);
                var tasks = new List<Task<int>>();
                if (payInfoList != null && payInfoList.Any())
                {
                    // The batch is created only when there is at least one payslip record to work
                    // on.
                    var batch = payController.CreateOrUpdateBatch(batchRef, Constants.ESSSendPayslips, 0, string.Empty);

                    using (var semaphore = new System.Threading.SemaphoreSlim(Constants.MaxConCurrenctRequests))
                    {
                        foreach (var payInfo in payInfoList)
                        {
                            Logger.LogDebug(string.Format(
                                "****** Getting payslip {0} from DB ******", payInfo.BatRptItemAddSysId));
                            // GetPayslip returns a pair whose Item1 is the employee, used for log
                            // text, and whose Item2 is the view that is uploaded; null means
                            // nothing was found.
                            var viewData = payController.GetPayslip(payInfo.BatchRptSysId, payInfo.BatchRptItemSysId, payInfo.BatRptItemAddSysId);
                            if (viewData == null)
                            {
                                Logger.LogError(
                                 string.Format("Payslip not found. Id:{0} FileName:{1}",
                                  payInfo.BatRptItemAddSysId, payInfo.BatRptItFileName));
                                continue;
                            }
                            semaphore.Wait();
                            tasks.Add(PostPayslip(batch, payInfo, viewData.Item1, viewData.Item2, semaphore));
                        }

                        // Waits inside the using so that the semaphore is still alive when the
                        // last tasks release it.
                        System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                    }

                    foreach (var postTask in tasks)
                    {
                        successCount += postTask.Result;
                    }
                    Logger.LogFooter("SendPayslips", totalCount, successCount, 0, startTime);
                    payController.UpdateBatch(batch, (totalCount == successCount ? 1 : 0), string.Empty);
                    // Succeeds only when every requested id was uploaded; any missing or failed
                    // payslip makes it McsSaPayslipFailure.
                    return (totalCount == successCount) ? McsSaExitCode.McsSaNoError : McsSaExitCode.McsSaPayslipFailure;
                }
                else
                {
                    // Finding no payslips is a failure here, whereas the other send operations
                    // treat having no data as McsSaNoError.
                    Logger.LogError("No PaySlip found in Easypay.");
                    return McsSaExitCode.McsSaPayslipFailure;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                return McsSaExitCode.McsSaPayslipFailure;
            }
            finally
            {
                payController.Dispose();
            }
        }
        #endregion
    }
}
