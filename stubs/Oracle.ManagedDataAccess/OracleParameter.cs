// Oracle.ManagedDataAccess.Client.OracleParameter / OracleParameterCollection の代替: 名前と値を持つだけで、
// 実行時に OracleCommand が MySqlConnector のパラメーターへ移す。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
	/// <summary>
	/// Only ParameterName and Value reach the server, because OracleCommand passes each one by
	/// value. DbType, Size and Direction are stored but never read, so an output parameter gets
	/// nothing back, unlike ODP.NET, which binds with them.
	/// </summary>
	public sealed class OracleParameter : DbParameter
	{
		public OracleParameter() { }

		public OracleParameter(string parameterName, object value)
		{
			this.ParameterName = parameterName;
			this.Value = value;
		}

		public override DbType DbType { get; set; } = DbType.String;
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; } = string.Empty;
		public override int Size { get; set; }
		public override string SourceColumn { get; set; } = string.Empty;
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }
		public override void ResetDbType() => DbType = DbType.String;
	}

	public sealed class OracleParameterCollection : DbParameterCollection
	{
		private readonly List<OracleParameter> items = new List<OracleParameter>();

		public override int Count => items.Count;
		public override object SyncRoot => items;
		public override int Add(object value)
		{
			items.Add((OracleParameter)value);
			return items.Count - 1;
		}
		public override void AddRange(Array values)
		{
			foreach (object v in values) Add(v);
		}
		public override void Clear() => items.Clear();
		public override bool Contains(object value) => items.Contains((OracleParameter)value);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
		public override IEnumerator GetEnumerator() => items.GetEnumerator();
		public override int IndexOf(object value) => items.IndexOf((OracleParameter)value);
		public override int IndexOf(string parameterName) =>
			items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		public override void Insert(int index, object value) => items.Insert(index, (OracleParameter)value);
		public override void Remove(object value) => items.Remove((OracleParameter)value);
		public override void RemoveAt(int index) => items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
		protected override DbParameter GetParameter(int index) => items[index];
		protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => items[index] = (OracleParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OracleParameter)value;
	}
}
