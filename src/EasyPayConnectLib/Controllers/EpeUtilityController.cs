/*
 * Reads the four property columns of one sub-registry entry, chosen by its registry id and
 * sub-registry id.
 */
using System.Linq;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;

namespace EasyPayConnectLib.Controllers
{
    public class EpeUtilityController : BaseController
    {
        public EpeUtilityController(EasypayDbContext context) : base(context)
        {
        }

        public EpeSubRegistry GetSubRegistry(string regId, string subRegId)
        {
            // Returns null when no row matches. If several rows match, the first one the database
            // returns is used, because the query has no order.
            return Query("select regproperty1, regproperty2, regproperty3, regproperty4 from subregistry " +
                "where regid = ? and subregid = ?", r => new EpeSubRegistry
                {
                    RegProperty1 = r[0] as string,
                    RegProperty2 = r[1] as string,
                    RegProperty3 = r[2] as string,
                    RegProperty4 = r[3] as string
                }, regId, subRegId).FirstOrDefault();
        }
    }
}
