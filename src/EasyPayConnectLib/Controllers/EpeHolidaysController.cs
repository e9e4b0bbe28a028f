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
    public class EpeHolidaysController : BaseController
    {
        public EpeHolidaysController(EasypayDbContext context) : base(context)
        {
        }

        public List<PublicHolidayView> GetHolidays(string years)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
