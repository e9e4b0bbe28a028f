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
    public class EpeLeaveApplicationController : BaseController
    {
        public EpeLeaveApplicationController(EasypayDbContext context, EpeLeaveController leaveController) : base(context)
        {
        }

        public Dictionary<string, EpeEmployee> EmployeeIdDict
        {
            get { throw new NotImplementedException("issue 10"); }
        }

        public List<EpeiLeaveApplication> GetILeaveApplications(List<string> refIds)
        {
            throw new NotImplementedException("issue 10");
        }

        public List<EpeESSBatchDetails> GetFailedBatchDetails()
        {
            throw new NotImplementedException("issue 10");
        }

        public LeaveApplicationStatusUpdateView SaveILeaveApplication(LeaveApplicationView view)
        {
            throw new NotImplementedException("issue 10");
        }
    }
}
