/*
 * Holds Oracle credentials and a data source, builds a connection string from them, and can open a
 * connection kept in db_conn. The four-argument constructor opens db_conn and runs an optional
 * statement on it, while the three-argument one leaves db_conn null. Dispose closes db_conn if it
 * is not already closed and then clears it. ConnTest checks connectivity on its own short-lived
 * connection and never touches db_conn.
 */
using Dapper;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using BELTETO.MelleLio.DB.DBO;
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Net.Security;
using System.Security.AccessControl;
using System.Web;

namespace BELTETO.MelleLio.DB.DBO
{
	public class MCFrmDB : IDisposable
	{

		public string user { get; set; }
		public string passwd = "password";
		public string ds = "datasource";

		public OracleConnection db_conn;

		/// <summary>
		/// Opens nothing, so db_conn stays null until a caller assigns it.
		/// </summary>
		public MCFrmDB(string user, string passwd, string ds)
		{
			this.user = user;
			this.passwd = passwd;
			this.ds = ds;
		}

		public MCFrmDB(string user, string passwd, string ds, string initSql)
		{
			this.user = user;
			this.passwd = passwd;
			this.ds = ds;

			this.db_conn = new OracleConnection();
			this.db_conn.ConnectionString = this.ConnectionString();
			this.db_conn.Open();

			// A null or empty initSql is skipped; a failing statement throws out of the
			// constructor after the connection has been opened.
			if (!String.IsNullOrEmpty(initSql))
			{
				this.db_conn.Execute(initSql);
			}
		}

		public string ConnectionString() {
			return String.Format("User Id={0};Password={1};Data Source={2};", user, passwd, ds);
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~MCFrmDB()
		{
			if (db_conn != null)
			{
				if (db_conn.State != ConnectionState.Open)
				{
					db_conn.Close();
				}
				db_conn = null;
			}
		}

		/// <summary>
		/// Casting to IDisposable, or a using block, calls this method, which forwards to the
		/// public Dispose so the connection is closed.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (db_conn != null)
			{
				if (db_conn.State != ConnectionState.Closed)
				{
					db_conn.Close();
				}
				// Clearing the field makes a second Dispose call do nothing.
				db_conn = null;
			}
		}

		/// <summary>
		/// DB疎通確認を行います
		/// </summary>
		/// <returns>成功はstring.Emptyを返却する。</returns>
		public string ConnTest()
		{
			using (var conn = new OracleConnection())
			{
				conn.ConnectionString = this.ConnectionString();

				try
				{
					conn.Open();
					if (conn.State == ConnectionState.Open)
					{
						return string.Empty;
					}
					else
					{
						return "MSG-103: DB接続がオープンできません。";
					}
				}
				catch (Exception e)
				{
					return e.Message;
				}
			}
		}
	}
}
