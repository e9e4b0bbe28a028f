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
    public class EpeUtilityController : BaseController
    {
        public EpeUtilityController(EasypayDbContext context) : base(context)
        {
        }

        public EpeSubRegistry GetSubRegistry(string regId, string subRegId)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
