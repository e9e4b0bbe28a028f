/*
 * Gives each payroll controller one open ODBC connection, the query helpers built on it, and the
 * writes for job batches and their detail rows. Command binds the arguments in order to the
 * positional ? markers. Execute and Query wrap Command so that every command and reader is
 * disposed after use, and GetEpeEmployees and the batch methods run through them. A batch is found
 * by its ref id and reused, or inserted, and detail rows are then written against its sysid. The
 * connection is opened in the constructor and stays open until Dispose, so each instance must be
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;
using EasyPayConnectLib.Data;
using EasyPayConnectLib.Models;

namespace EasyPayConnectLib.Controllers
{
    /// <summary>
    /// Opens its own connection on the shared context and keeps the batch of a job and its detail
    /// rows. Every value is passed as an ODBC parameter.
    /// </summary>
    public class BaseController : IDisposable
    {
        /// <summary>
        /// Opened once per controller and used by every command it builds; subclasses query through
        /// it, and Dispose closes it.
        /// </summary>
        protected readonly OdbcConnection Connection;

        public BaseController(EasypayDbContext context)
        {
            // Opening here makes a bad DSN or login fail when the controller is constructed,
            // before any query runs.
            Connection = new OdbcConnection(context.ConnectionString);
            Connection.Open();
        }

        protected OdbcCommand Command(string sql, object[] args)
        {
            var cmd = new OdbcCommand(sql, Connection);
            foreach (var arg in args)
            {
                // ODBC binds by position, not by name, so args must come in the order of the ?
                // markers; the names p0, p1 and so on only keep the parameters distinct. A null
                // argument is sent as DBNull.Value so that it reaches the database as SQL NULL.
                cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, arg ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// The placeholders of an "in (...)" list of count values; with none, a list that matches nothing.
        /// </summary>
        protected static string Placeholders(int count)
        {
            // Example: 3 gives "?, ?, ?". With 0 the list is "null", so "in (null)" is still valid
            // SQL.
            return count == 0 ? "null" : string.Join(", ", Enumerable.Repeat("?", count));
        }

        /// <summary>
        /// The employees that the condition (a where clause and what follows it) selects.
        /// </summary>
        protected List<EpeEmployee> GetEpeEmployees(string condition, params object[] args)
        {
            // A trailing space separates the condition from the table name, and an empty condition
            // reads every employee. The mapping reads the columns by ordinal 0 to 3, so it must
            // follow the order of the select list.
            return Query("select employeesysid, employeeid, employeename, cessationdate from employee " + condition,
                r => new EpeEmployee
                {
                    EmployeeSysId = Convert.ToInt32(r[0]),
                    EmployeeId = r[1] as string,
                    EmployeeName = r[2] as string,
                    CessationDate = r[3] as DateTime?
                }, args);
        }

        /// <summary>
        /// Returns the affected row count, and the command is disposed even if the statement
        /// throws.
        /// </summary>
        protected int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every row is copied into the list before the reader closes, so the connection is free
        /// for the caller's next command. map gets the live reader and must copy values out rather
        /// than keep the record.
        /// </summary>
        protected List<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] args)
        {
            var list = new List<T>();
            using (var cmd = Command(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
            }
            return list;
        }

        /// <summary>
        /// Reuses the latest batch of that ref id with the new type, status and message; otherwise
        /// stores a new one.
        /// </summary>
        public EpeESSBatch CreateOrUpdateBatch(string refId, string type, int status, string message)
        {
            // Only the sysid is read. When a ref id has several batches, the descending order and
            // FirstOrDefault pick the newest one.
            var batch = Query("select essbatchsysid from essbatch where essbatchrefid = ? order by essbatchsysid desc",
                r => new EpeESSBatch { ESSBatchSysID = Convert.ToInt32(r[0]), ESSBatchRefId = refId }, refId)
                .FirstOrDefault();
            if (batch == null)
            {
                // "returning essbatchsysid" makes ExecuteScalar yield the new key from the insert
                // itself.
                using (var cmd = Command("insert into essbatch (essbatchrefid, essbatchtype, essbatchstatus, " +
                    "essbatchmessage, essbatchdate) values (?, ?, ?, ?, ?) returning essbatchsysid",
                    new object[] { refId, type, status, message, DateTime.Now }))
                {
                    return new EpeESSBatch
                    {
                        ESSBatchSysID = Convert.ToInt32(cmd.ExecuteScalar()),
                        ESSBatchRefId = refId,
                        ESSBatchType = type,
                        ESSBatchStatus = status,
                        ESSBatchMessage = message
                    };
                }
            }
            // The found batch was read without its type, and UpdateBatch writes ESSBatchType back.
            // Without this line the stored type would be overwritten with null.
            batch.ESSBatchType = type;
            return UpdateBatch(batch, status, message);
        }

        public EpeESSBatch UpdateBatch(EpeESSBatch batch, int status, string message)
        {
            // The caller's object is changed in place and the same instance is returned, so the
            // object matches the row after the update.
            batch.ESSBatchStatus = status;
            batch.ESSBatchMessage = message;
            batch.ESSBatchDate = DateTime.Now;
            Execute("update essbatch set essbatchtype = ?, essbatchstatus = ?, essbatchmessage = ?, " +
                "essbatchdate = ? where essbatchsysid = ?",
                batch.ESSBatchType, status, message, batch.ESSBatchDate, batch.ESSBatchSysID);
            return batch;
        }

        /// <summary>
        /// The insert runs synchronously, and the returned task is already complete.
        /// </summary>
        public Task CreateBatchDetail(EpeESSBatch batch, string tableName, int epeSysId, int status, string message)
        {
            Execute("insert into essbatchdetails (essbdbatchsysid, essbdtablename, essbdepesysid, essbdstatus, " +
                "essbdmessage) values (?, ?, ?, ?, ?)", batch.ESSBatchSysID, tableName, epeSysId, status, message);
            return Task.CompletedTask;
        }

        public void UpdateBatchDetailStatus(int detailId, int status, string message)
        {
            // Keyed by the detail's own sysid, unlike CreateBatchDetail, which keys on the batch.
            // An unknown id updates no row and raises no error.
            Execute("update essbatchdetails set essbdstatus = ?, essbdmessage = ? where essbatchdetailssysid = ?",
                status, message, detailId);
        }

        /// <summary>
        /// Virtual so that a subclass holding other controllers can dispose them before this closes
        /// the connection.
        /// </summary>
        public virtual void Dispose()
        {
            Connection.Dispose();
        }
    }
}
