/*
 * Reads every row of the payroll's code table as lookup views in a single list, with no paging,
 * ordered by code type and then by code.
 */
using System.Collections.Generic;
using EasyPayConnectLib.Data;
using WebApiViewModels.ViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLookupsController : BaseController
    {
        public EpeLookupsController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// The rows of the payroll's code tables.
        /// </summary>
        public List<LookupView> GetLookups()
        {
            return Query("select codetype, code, description from codetable order by codetype, code",
                r => new LookupView { Type = r[0] as string, Code = r[1] as string, Description = r[2] as string });
        }
    }
}
