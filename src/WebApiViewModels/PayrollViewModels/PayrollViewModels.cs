/*
 * Plain data carriers that WebApiConnect posts as JSON: lists of work patterns, employee work
 * patterns, public holidays and leave balances, and one PayAdvicePDFView per payslip. Property
 * names become the JSON field names, so renaming one changes what the Web API receives.
 */
using System;

namespace WebApiViewModels.PayrollViewModels
{
    public class EmployeeWorkPatternView
    {
        public string EmployeeCode { get; set; }
        public string WorkPatternReferenceId { get; set; }
        public DateTime EffectiveDate { get; set; }
    }

    public class WorkPatternView
    {
        public string PayrollReferenceId { get; set; }
        public int DaysInCycle { get; set; }
    }

    public class PublicHolidayView
    {
        public string Location { get; set; }
        public DateTime PublicHolidayDate { get; set; }
        public string PublicHolidayDescription { get; set; }
    }

    public class EmployeeLeaveForecastView
    {
        public string EmpCode { get; set; }
        public string LeaveCode { get; set; }
        /// <summary>
        /// Nullable dates are written as JSON null when unset, while non-nullable DateTime fields
        /// always carry a value, DateTime.MinValue by default.
        /// </summary>
        public DateTime? LatestBalanceDate { get; set; }
        public decimal PreEntDays { get; set; }
        public DateTime? PostEntDate { get; set; }
        public decimal PostEntDays { get; set; }
        public decimal PostEntHours { get; set; }
        public DateTime? PostProDate { get; set; }
        public decimal PostProDays { get; set; }
        public decimal TakenHours { get; set; }
        public decimal DefPostEntHours { get; set; }
        public decimal UnprocessedDays { get; set; }
        public decimal UnprocessedHours { get; set; }
    }

    public class PayAdvicePDFView
    {
        public string EmpCode { get; set; }
        public int idPayAdvicePDF { get; set; }
        public DateTime? PeriodStart { get; set; }
        public DateTime? PeriodEnd { get; set; }
        public DateTime? PayAdviceDate { get; set; }
        /// <summary>
        /// Json.NET writes a byte array as a base64 string.
        /// </summary>
        public byte[] PayAdvicePDF { get; set; }
    }
}
