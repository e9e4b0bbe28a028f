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
    public class EpeLeaveController : BaseController
    {
        public EpeLeaveController(EasypayDbContext context) : base(context)
        {
        }

        public bool IsLeaveCode(string leaveCode)
        {
            throw new NotImplementedException("issue 10");
        }
    }
}
