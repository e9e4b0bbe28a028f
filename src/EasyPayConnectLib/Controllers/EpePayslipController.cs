using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;
using WebApiViewModels;
using WebApiViewModels.PayrollViewModels;
using WebApiViewModels.ViewModels;
using WebApiViewModels.WageEasyViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpePayslipController : BaseController
    {
        public EpePayslipController(EasypayDbContext context) : base(context)
        {
        }

        public List<EpeBatchRptItemAdd> GetPaySlipsInfoList(List<int> batRptItemAddSysIds)
        {
            throw new NotImplementedException("issue 9");
        }

        public Tuple<EpeEmployee, PayAdvicePDFView> GetPayslip(int batchRptSysId, int batchRptItemSysId, int batRptItemAddSysId)
        {
            throw new NotImplementedException("issue 9");
        }

        public void UpdateBatRptItemAdd(EpeBatchRptItemAdd info, short result)
        {
            throw new NotImplementedException("issue 9");
        }
    }
}
