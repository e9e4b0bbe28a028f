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
    public class EpeEmployeeLeavePatternController : BaseController
    {
        public EpeEmployeeLeavePatternController(EasypayDbContext context) : base(context)
        {
        }

        public List<EmployeeWorkPatternView> GetEmployeeLeavePatterns(List<string> sysIds)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
