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
    public class EpeLookupsController : BaseController
    {
        public EpeLookupsController(EasypayDbContext context) : base(context)
        {
        }

        public List<LookupView> GetLookups()
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
