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
    public class EpeLeavePatternController : BaseController
    {
        public EpeLeavePatternController(EasypayDbContext context) : base(context)
        {
        }

        public List<EpeCalendar> GetEPECalendars()
        {
            throw new NotImplementedException("issue 6");
        }

        public List<WorkPatternView> GetLeavePatterns(List<EpeCalendar> calendars)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
