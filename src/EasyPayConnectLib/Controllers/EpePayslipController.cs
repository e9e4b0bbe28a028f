using System;
using System.Collections.Generic;
using System.Linq;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using WebApiViewModels.PayrollViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpePayslipController : BaseController
    {
        public EpePayslipController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The payslip files of those ids, with the ids of their pay report and item.
        /// </summary>
        public List<EpeBatchRptItemAdd> GetPaySlipsInfoList(List<int> batRptItemAddSysIds)
        {
            return Query("select a.batrptitemaddsysid, i.batchrptsysid, a.batchrptitemsysid, a.filename " +
                "from batchrptitemadd a join batchrptitem i on i.batchrptitemsysid = a.batchrptitemsysid " +
                "where a.batrptitemaddsysid in (" + Placeholders(batRptItemAddSysIds.Count) + ") order by 1",
                r => new EpeBatchRptItemAdd
                {
                    BatRptItemAddSysId = Convert.ToInt32(r[0]),
                    BatchRptSysId = Convert.ToInt32(r[1]),
                    BatchRptItemSysId = Convert.ToInt32(r[2]),
                    BatRptItFileName = r[3] as string
                }, batRptItemAddSysIds.Cast<object>().ToArray());
        }

        /// <summary>
        /// The employee of the item and the payslip: the pay period and pay date of the report and the
        /// PDF's bytes; null where the file holds no PDF.
        /// </summary>
        public Tuple<EpeEmployee, PayAdvicePDFView> GetPayslip(int batchRptSysId, int batchRptItemSysId, int batRptItemAddSysId)
        {
            var emp = GetEpeEmployees("where employeesysid = (select employeesysid from batchrptitem " +
                "where batchrptitemsysid = ?)", batchRptItemSysId).FirstOrDefault();
            var view = Query("select r.periodstart, r.periodend, r.paydate, a.filedata from batchrptitemadd a " +
                "join batchrptitem i on i.batchrptitemsysid = a.batchrptitemsysid " +
                "join batchrpt r on r.batchrptsysid = i.batchrptsysid where a.batrptitemaddsysid = ? " +
                "and i.batchrptitemsysid = ? and r.batchrptsysid = ? and length(a.filedata) > 0",
                r => new PayAdvicePDFView
                {
                    EmpCode = emp.EmployeeSysId.ToString(),
                    idPayAdvicePDF = batRptItemAddSysId,
                    PeriodStart = r[0] as DateTime?,
                    PeriodEnd = r[1] as DateTime?,
                    PayAdviceDate = r[2] as DateTime?,
                    PayAdvicePDF = (byte[])r[3]
                }, batRptItemAddSysId, batchRptItemSysId, batchRptSysId).FirstOrDefault();
            return view == null ? null : Tuple.Create(emp, view);
        }

        /// <summary>
        /// Records the upload's result on the file's row.
        /// </summary>
        public void UpdateBatRptItemAdd(EpeBatchRptItemAdd info, short result)
        {
            Execute("update batchrptitemadd set result = ? where batrptitemaddsysid = ?", result, info.BatRptItemAddSysId);
        }
    }
}
