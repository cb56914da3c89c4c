// Oracle.ManagedDataAccess.Client.OracleCommand の代替: 文を MariaDB (sql_mode=ORACLE) へ MySqlConnector で渡す。
// Oracle のバインド ":name" (Dapper が "in :list" を展開した ":list1" なども) を MySqlConnector の "@name" に書き換える。
// パラメーターにない名前 (トリガー本体の :NEW / :OLD、書式 'HH24:MI:SS' など) はそのまま。
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
	public sealed class OracleCommand : DbCommand
	{
		private readonly OracleParameterCollection parameters = new OracleParameterCollection();

		public override string CommandText { get; set; } = string.Empty;
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbParameterCollection DbParameterCollection => parameters;
		protected override DbTransaction DbTransaction { get; set; }

		/// <summary>名前で結び付ける (ここでは常に名前で結び付くので、設定は何も変えない)</summary>
		public bool BindByName { get; set; }

		public override int ExecuteNonQuery() => Run(c => c.ExecuteNonQuery());
		public override object ExecuteScalar() => Run(c => c.ExecuteScalar());
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(c => c.ExecuteReader(behavior));
		protected override DbParameter CreateDbParameter() => new OracleParameter();
		public override void Prepare() { }
		/// <summary>
		/// Cancel does nothing in this stub, whereas ODP.NET's OracleCommand tries to stop the
		/// command that is running.
		/// </summary>
		public override void Cancel() { }

		private T Run<T>(Func<MySqlCommand, T> execute)
		{
			var cmd = new MySqlCommand(RewriteBinds(CommandText), ((OracleConnection)DbConnection).Inner) { CommandTimeout = CommandTimeout };
			foreach (OracleParameter p in parameters)
			{
				cmd.Parameters.AddWithValue("@" + p.ParameterName, p.Value ?? DBNull.Value);
			}
			try
			{
				return execute(cmd);
			}
			catch (MySqlException e)
			{
				throw new OracleException(e);
			}
		}

		/// <summary>":name" のうち、パラメーターにある名前を "@name" にする</summary>
		private string RewriteBinds(string sql) => Binds.Replace(sql, m =>
			parameters.Contains(m.Groups[1].Value) ? "@" + m.Groups[1].Value : m.Value);

		private static readonly Regex Binds = new Regex(@":([A-Za-z_]\w*)");
	}
}
