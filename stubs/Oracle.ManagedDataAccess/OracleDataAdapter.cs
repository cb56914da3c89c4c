// Oracle.ManagedDataAccess.Client.OracleDataAdapter の代替: SelectCommand (OracleCommand) で Fill(DataTable) する。
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
	public sealed class OracleDataAdapter : DbDataAdapter
	{
	}
}
