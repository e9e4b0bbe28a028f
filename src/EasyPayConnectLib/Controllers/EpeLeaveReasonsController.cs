/*
 * Returns the payroll's leave reasons one page at a time, ordered by leave type and then by reason
 * code.
 */
using EasyPayConnectLib.Data;
using WebApiViewModels;
using WebApiViewModels.ViewModels;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLeaveReasonsController : BaseController
    {
        public EpeLeaveReasonsController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// One page of the leave reasons; page 1 holds the first size rows.
        /// </summary>
        public PagedList<LeaveReasonView> GetLeaveReasons(int page, int size)
        {
            // The offset is (page - 1) * size, so page 2 with size 25 skips 25 rows and returns
            // rows 26 to 50. page must therefore be 1 or more.
            return new PagedList<LeaveReasonView>
            {
                Items = Query("select leavetype, leavereasoncode, leavereasondescription from leavereason " +
                    "order by leavetype, leavereasoncode limit ? offset ?", r => new LeaveReasonView
                    {
                        LeaveType = r[0] as string,
                        LeaveReasonCode = r[1] as string,
                        LeaveReasonDescription = r[2] as string
                    }, size, (page - 1) * size)
            };
        }
    }
}
