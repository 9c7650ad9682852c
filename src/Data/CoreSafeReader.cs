using System;
using System.Data;

namespace Quest.MaintenancePlan.PL.Data
{
	/// <summary>
	/// Wraps a data reader so that NULL reads as a default ("" for strings, null for GetValue, 0 or
	/// MinValue otherwise) and numbers convert from whatever integer type the column has
	/// (tinyint, smallint, int, bigint, bit, numeric). Disposing closes the reader, not the
	/// connection.
	/// </summary>
	public class CoreSafeReader : IDisposable
	{
		private readonly IDataReader reader;

		public CoreSafeReader(IDataReader reader)
		{
			this.reader = reader;
		}

		public IDataReader DataReader
		{
			get { return reader; }
		}

		public object this[int i]
		{
			get { return reader[i]; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public bool NextResult()
		{
			return reader.NextResult();
		}

		public bool IsDBNull(string name)
		{
			return reader.IsDBNull(reader.GetOrdinal(name));
		}

		public object GetValue(string name)
		{
			object value = reader.GetValue(reader.GetOrdinal(name));
			return value == DBNull.Value ? null : value;
		}

		public string GetString(int i)
		{
			return reader.IsDBNull(i) ? string.Empty : Convert.ToString(reader.GetValue(i));
		}

		public string GetString(string name)
		{
			return GetString(reader.GetOrdinal(name));
		}

		public short GetInt16(string name)
		{
			object value = GetValue(name);
			return value == null ? (short)0 : Convert.ToInt16(value);
		}

		public int GetInt32(string name)
		{
			object value = GetValue(name);
			return value == null ? 0 : Convert.ToInt32(value);
		}

		public long GetIntValue(string name)
		{
			object value = GetValue(name);
			return value == null ? 0 : Convert.ToInt64(value);
		}

		public DateTime GetDateTime(int i)
		{
			return reader.IsDBNull(i) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(i));
		}

		public DateTime GetDateTime(string name)
		{
			return GetDateTime(reader.GetOrdinal(name));
		}

		public Guid GetGuid(string name)
		{
			object value = GetValue(name);
			if (value == null)
				return Guid.Empty;
			return value is Guid ? (Guid)value : new Guid(Convert.ToString(value));
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
