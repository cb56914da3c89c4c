/*
 * Looks up rows of FCT_BATCH_LOG_H_ALL by UPD_SRV_REQ_NO and returns them as a DataTable. The
 * Oracle connection comes from the caller and is kept, not disposed, by this class.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Fct_Batch_Log_H_dbo
    {
        OracleConnection conn;
        public Fct_Batch_Log_H_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        public DataTable GeByUpdSrvReqNo(string updSrvReqNo)
        {
            OracleDataAdapter broker = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();

            string sql = "SELECT * FROM FCT_BATCH_LOG_H_ALL ";
            sql += " WHERE UPD_SRV_REQ_NO = :updSrvReqNo";

            cmd.Connection = conn;
            cmd.CommandText = sql;
            // A null argument is bound as DBNull, and "= NULL" is never true in SQL, so the result
            // is then an empty table.
            cmd.Parameters.Add(new OracleParameter("updSrvReqNo", (object)updSrvReqNo ?? DBNull.Value));
            broker.SelectCommand = cmd;

            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            broker.Fill(dt);

            return dt;
        }
    }
}
