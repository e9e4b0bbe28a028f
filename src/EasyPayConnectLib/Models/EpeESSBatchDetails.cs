/*
 * Mirrors one essbatchdetails row: its batch, the table and record it reports on, and that
 * record's status and message.
 */
namespace EasyPayConnectLib.Models
{
    public class EpeESSBatchDetails
    {
        public int ESSBatchDetailsSysId { get; set; }
        public int ESSBDBatchSysId { get; set; }
        public string ESSBDTableName { get; set; }
        public int ESSBDEPESysId { get; set; }
        public int ESSBDStatus { get; set; }
        public string ESSBDMessage { get; set; }
    }
}
