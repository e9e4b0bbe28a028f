namespace EasyPayConnectLib.Models
{
    /// <summary>
    /// A file (a payslip PDF) added to an item of a pay report.
    /// </summary>
    public class EpeBatchRptItemAdd
    {
        public int BatRptItemAddSysId { get; set; }
        public int BatchRptSysId { get; set; }
        public int BatchRptItemSysId { get; set; }
        public string BatRptItFileName { get; set; }
    }
}
