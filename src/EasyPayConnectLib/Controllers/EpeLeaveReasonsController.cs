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
    public class EpeLeaveReasonsController : BaseController
    {
        public EpeLeaveReasonsController(EasypayDbContext context) : base(context)
        {
        }

        public PagedList<LeaveReasonView> GetLeaveReasons(int page, int size)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
