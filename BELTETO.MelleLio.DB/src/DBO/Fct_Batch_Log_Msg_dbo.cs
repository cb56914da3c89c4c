/*
 * Reads the message rows of one batch log from FCT_BATCH_LOG_MSG_ALL, ordered by SEQ, over a
 * connection owned by the caller, and returns them as a DataTable.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Fct_Batch_Log_Msg_dbo
    {
        OracleConnection conn;
        public Fct_Batch_Log_Msg_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        public DataTable GeByBatchLogNo(string batchLogNo)
        {
            OracleDataAdapter broker = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();

            string sql = "SELECT * FROM FCT_BATCH_LOG_MSG_ALL ";
            sql += " WHERE BATCH_LOG_NO = :batchLogNo";
            sql += " ORDER BY SEQ";

            cmd.Connection = conn;
            cmd.CommandText = sql;
            // Null is bound as DBNull; since "= NULL" is never true in SQL, that gives an empty
            // table.
            cmd.Parameters.Add(new OracleParameter("batchLogNo", (object)batchLogNo ?? DBNull.Value));
            broker.SelectCommand = cmd;

            // Only the statement text with its placeholder is logged, not the bound value.
            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            broker.Fill(dt);

            return dt;
        }
    }
}
