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
    public class EpeEmployeeController : BaseController
    {
        public EpeEmployeeController(EasypayDbContext context) : base(context)
        {
        }

        public Dictionary<int, EpeEmployee> EmployeeDict { get; } = new Dictionary<int, EpeEmployee>();

        public PagedList<EmployeeView> GetEmployees(List<string> sysIds, int page, int size)
        {
            throw new NotImplementedException("issue 7");
        }

        public PagedList<WeEmployeeBasicView> GetWeEmployeesBasic(List<string> sysIds, int page, int size)
        {
            throw new NotImplementedException("issue 8");
        }

        public string GetEmployeeLogPrefix(EpeEmployee emp)
        {
            throw new NotImplementedException("issue 7");
        }

        public EpeESSBatchDetails GetBatchDetail(int batchId, string tableName, int epeSysId)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task UpdateESSEmployee(int empSysId, int batchId)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
