/*
 * Finds service requests in FCT_SRV_REQUEST whose SRV_REQ_NO ends with a given value, newest
 * START_DT first, over a connection owned by the caller.
 */
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace BELTETO.MelleLio.DB.DBO
{
    public class Fct_Srv_Request_dbo
    {
        OracleConnection conn;
        public Fct_Srv_Request_dbo(OracleConnection conn)
        {
            this.conn = conn;
        }

        public DataTable GeByUpdSrvReqNo(string updSrvReqNo)
        {

            OracleDataAdapter broker = new OracleDataAdapter();
            OracleCommand cmd = new OracleCommand();

            string sql = "SELECT * FROM FCT_SRV_REQUEST ";

            sql += " WHERE SRV_REQ_NO like :srvReqNo";
            sql += " ORDER BY START_DT DESC";

            cmd.Connection = conn;
            cmd.CommandText = sql;
            // The leading "%" makes this a suffix match: "123" matches both "A0123" and "123". A
            // null argument concatenates to just "%", which matches every non-null SRV_REQ_NO.
            cmd.Parameters.Add(new OracleParameter("srvReqNo", "%" + updSrvReqNo));
            broker.SelectCommand = cmd;
            

            Log.WriteLine(sql, Log.MessageType_LOG);
            DataTable dt = new DataTable();
            broker.Fill(dt);

            return dt;
        }
    }
}
