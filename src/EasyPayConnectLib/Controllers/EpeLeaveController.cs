/*
 * Checks a leave code against the payroll's leavecode table, using the base controller's Query
 * helper on its database context.
 */
using EasyPayConnectLib.Data;

namespace EasyPayConnectLib.Controllers
{
    public class EpeLeaveController : BaseController
    {
        public EpeLeaveController(EasypayDbContext context) : base(context)
        {
        }

        /// <summary>
        /// Whether the payroll has that leave code.
        /// </summary>
        public bool IsLeaveCode(string leaveCode)
        {
            // Each matching row maps to 1, so any match gives true and no match gives false.
            return Query("select 1 from leavecode where leavecode = ?", r => 1, leaveCode).Count > 0;
        }
    }
}
