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
    public class BaseController : IDisposable
    {
        public BaseController(EasypayDbContext context)
        {
        }

        public EpeESSBatch CreateOrUpdateBatch(string refId, string type, int status, string message)
        {
            throw new NotImplementedException("issue 3");
        }

        public EpeESSBatch UpdateBatch(EpeESSBatch batch, int status, string message)
        {
            throw new NotImplementedException("issue 3");
        }

        public Task CreateBatchDetail(EpeESSBatch batch, string tableName, int epeSysId, int status, string message)
        {
            throw new NotImplementedException("issue 3");
        }

        public void UpdateBatchDetailStatus(int detailId, int status, string message)
        {
            throw new NotImplementedException("issue 3");
        }

        public void Dispose()
        {
        }
    }
}
