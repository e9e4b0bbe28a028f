namespace EasyPayUtilLib
{
    /// <summary>
    /// The result of a job; the process exits with its value. 1, 3, 4 and 10 are left to Program's
    /// own failures.
    /// </summary>
    public enum McsSaExitCode
    {
        McsSaNoError = 0,
        SageConnectionOk = 0,
        McsSaWebAPIConnError = 20,
        McsSaWebAPINamePasswdError = 21,
        McsSaWebAPIServerError = 22,
        McsSaWebAPIGeneralError = 23,
        PostToWebApiException = 24,
        McsSaLeaveBalanceFailure = 25,
        McsEasyPayNoUnprocessedLeaveBalances = 26,
        McsSaPayslipFailure = 27
    }
}
