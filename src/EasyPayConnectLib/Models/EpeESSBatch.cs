/*
 * Mirrors one essbatch row: its generated key, the job's ref id and type, and the latest status,
 * message and time written to it.
 */
using System;

namespace EasyPayConnectLib.Models
{
    public class EpeESSBatch
    {
        public int ESSBatchSysID { get; set; }
        public string ESSBatchRefId { get; set; }
        public string ESSBatchType { get; set; }
        public int ESSBatchStatus { get; set; }
        public string ESSBatchMessage { get; set; }
        public DateTime ESSBatchDate { get; set; }
    }
}
