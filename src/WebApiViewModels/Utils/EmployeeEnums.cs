namespace WebApiViewModels.Utils
{
    public class EmployeeEnums
    {
        /// <summary>
        /// Numbered from 1: a failed status post stores minus the value, and 0 marks an unknown status.
        /// </summary>
        public enum EChangeStatus
        {
            Pending = 1,
            Approved,
            Rejected
        }
    }
}
