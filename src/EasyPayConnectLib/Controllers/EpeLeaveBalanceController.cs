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
    public class EpeLeaveBalanceController : BaseController
    {
        public EpeLeaveBalanceController(EasypayDbContext context) : base(context)
        {
        }

        public Dictionary<int, EpeEmployee> EmployeeDict { get; } = new Dictionary<int, EpeEmployee>();

        public List<EmployeeLeaveForecastView> GetEmployeeLeaveForecasts(int empSysId, DateTime asAt, bool single)
        {
            throw new NotImplementedException("issue 8");
        }

        public Task UpdateLeaveBatch(int empSysId, int batchId)
        {
            throw new NotImplementedException("issue 8");
        }
    }
}
