namespace EasyPayConnectLib.Data
{
    /// <summary>
    /// The ODBC data source of the payroll database. Controllers on several threads share it, so each
    /// controller opens its own connection.
    /// </summary>
    public class EasypayDbContext
    {
        public string DSN { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }

        public string ConnectionString
        {
            get { return "DSN=" + DSN + ";UID=" + UserID + ";PWD=" + Password; }
        }
    }
}
