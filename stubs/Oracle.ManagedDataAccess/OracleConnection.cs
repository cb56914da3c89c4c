// Oracle.ManagedDataAccess.Client.OracleConnection の代替: Oracle サーバーの代わりに、このマシンの MariaDB へ
// MySqlConnector で接続し、セッションを sql_mode=ORACLE (と STRICT_ALL_TABLES) にする (start-mariadb.sh が起動し schema.sql を読み込む)。
// 接続文字列 "User Id=…;Password=…;Data Source=host[:port][/database];"。database を省くとユーザーIDと同じ名前。
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
	public sealed class OracleConnection : DbConnection
	{
		internal readonly MySqlConnection Inner = new MySqlConnection();
		private string connectionString = string.Empty;

		public OracleConnection() { }

		public OracleConnection(string connectionString)
		{
			this.ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value ?? string.Empty;
				var ora = new DbConnectionStringBuilder { ConnectionString = connectionString };
				object user, pwd, ds;
				ora.TryGetValue("User Id", out user);
				ora.TryGetValue("Password", out pwd);
				string dataSource = ora.TryGetValue("Data Source", out ds) ? (string)ds : string.Empty;

				// Data Source: host[:port][/database]
				var b = new MySqlConnectionStringBuilder { UserID = (string)user ?? string.Empty, Password = (string)pwd ?? string.Empty,
					SslMode = MySqlSslMode.None, AllowUserVariables = true, CharacterSet = "utf8mb4" };
				string hostPort = dataSource;
				int slash = dataSource.IndexOf('/');
				// The part after the slash becomes a MariaDB database, not an Oracle service name.
				// For example, "localhost:3307/XE" gives server localhost, port 3307 and database
				// XE, while "db1" gives server db1 on the default port and a database named after
				// the user id.
				b.Database = slash < 0 ? b.UserID : dataSource.Substring(slash + 1);
				if (slash >= 0) hostPort = dataSource.Substring(0, slash);
				int colon = hostPort.LastIndexOf(':');
				b.Server = colon < 0 ? hostPort : hostPort.Substring(0, colon);
				if (colon >= 0) b.Port = uint.Parse(hostPort.Substring(colon + 1));
				Inner.ConnectionString = b.ConnectionString;
			}
		}

		public override string Database => Inner.Database;
		public override string DataSource => Inner.DataSource;
		public override string ServerVersion => Inner.ServerVersion;
		public override ConnectionState State => Inner.State;

		public override void Open()
		{
			try
			{
				Inner.Open();
				// 桁・型に合わない値は (Oracle と同じく) 切り詰めずにエラーとする
				new MySqlCommand("SET SESSION sql_mode = 'ORACLE,STRICT_ALL_TABLES'", Inner).ExecuteNonQuery();
			}
			catch (MySqlException e)
			{
				throw new OracleException(e);
			}
		}

		public override void Close() => Inner.Close();

		public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

		protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

		protected override void Dispose(bool disposing)
		{
			if (disposing) Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
