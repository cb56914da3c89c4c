// Oracle.ManagedDataAccess.Client.OracleException の代替: MariaDB のエラー (MySqlException) を包む。
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
	public sealed class OracleException : DbException
	{
		internal OracleException(MySqlException inner) : base(inner.Message, inner)
		{
		}
	}
}
