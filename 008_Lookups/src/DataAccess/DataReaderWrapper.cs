/*
 * Adapts a SqliteDataReader to the IRecordReader and IDataReader interfaces by forwarding each
 * member to the wrapped reader. IsExhausted is the only member that changes the result, by
 * negating HasRows. Several IDataRecord/IDataReader members are implemented explicitly and
 * delegate to public methods with a 2 suffix. Code holding the class type therefore calls
 * GetByte2, GetSchemaTable2 and so on, while code holding IDataReader uses the standard names, and
 * both reach the same reader call. As with any data reader, Read must move to a row before fields
 * are read.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace DataAccess
{
	public class DataReaderWrapper: IRecordReader,
				  IDataReader,
				  IEnumerable
	{
		/// <summary>
		/// The wrapped reader. All field access, cursor movement, Close and Dispose act on it
		/// directly.
		/// </summary>
		private readonly SqliteDataReader _dataReader;
		private readonly CommandBase _command;

		public DataReaderWrapper(SqliteDataReader dataReader,
						   CommandBase command)
		{
			_dataReader = dataReader;
			_command = command;
		}


		/// <summary>
		/// HasRows reports whether the current result set contains any rows at all. This is
		/// therefore true only for an empty result, and it stays false after Read has moved past
		/// the last row.
		/// </summary>
		public bool IsExhausted
		{
			get { return !_dataReader.HasRows; }
		}

		public bool GetBoolean(int i)
		{
			return _dataReader.GetBoolean(i);
		}

		/// <summary>
		/// Public counterpart of IDataRecord.GetByte. The explicit interface member forwards here,
		/// so behaviour changes belong in this method.
		/// </summary>
		public byte GetByte2(int i)
		{
			return _dataReader.GetByte(i);
		}

		public long GetBytes2(int i, long fieldOffset, byte[] buffer,
								 int bufferoffset, int length)
		{
			return _dataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		}

		public char GetChar2(int i)
		{
			return _dataReader.GetChar(i);
		}

		public long GetChars2(int i, long fieldoffset, char[] buffer,
								 int bufferoffset, int length)
		{
			return _dataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		}

		public IDataReader GetData2(int i)
		{
			return _dataReader.GetData(i);
		}

		public string GetDataTypeName(int i)
		{
			return _dataReader.GetDataTypeName(i);
		}

		public DateTime GetDateTime2(int i)
		{
			return _dataReader.GetDateTime(i);
		}

		public decimal GetDecimal2(int i)
		{
			return _dataReader.GetDecimal(i);
		}

		public double GetDouble2(int i)
		{
			return _dataReader.GetDouble(i);
		}


		public Type GetFieldType(int i)
		{
			return _dataReader.GetFieldType(i);
		}

		public float GetFloat(int i)
		{
			return _dataReader.GetFloat(i);
		}

		public Guid GetGuid2(int i)
		{
			return _dataReader.GetGuid(i);
		}

		public Int16 GetInt162(int i)
		{
			return _dataReader.GetInt16(i);
		}

		public int GetInt32(int i)
		{
			return _dataReader.GetInt32(i);
		}

		public long GetInt64(int i)
		{
			return _dataReader.GetInt64(i);
		}

		public string GetName(int i)
		{
			return _dataReader.GetName(i);
		}

		public int GetOrdinal(string name)
		{
			return _dataReader.GetOrdinal(name);
		}

		public string GetString(int i)
		{
			return _dataReader.GetString(i);
		}

		public object GetValue(int i)
		{
			return _dataReader.GetValue(i);
		}

		/// <summary>
		/// Fills the array up to the smaller of its length and FieldCount, and returns how many
		/// values were copied.
		/// </summary>
		public int GetValues(object[] values)
		{
			return _dataReader.GetValues(values);
		}

		public bool IsDBNull(int i)
		{
			return _dataReader.IsDBNull(i);
		}

		public int FieldCount => _dataReader.FieldCount;

		/// <summary>
		/// Indexers return the raw provider value, which for a NULL column is DBNull rather than
		/// null, so check IsDBNull first when that matters.
		/// </summary>
		public object this[int i]
		{
			get { return _dataReader[i]; }
		}

		public object this[string name]
		{
			get { return _dataReader[name]; }
		}

		public void Close()
		{
			_dataReader.Close();
		}

		public DataTable GetSchemaTable2()
		{
			return _dataReader.GetSchemaTable();
		}

		/// <summary>
		/// Moves to the next result set of a multi-statement command; ordinals and FieldCount then
		/// describe the new set.
		/// </summary>
		public bool NextResult2()
		{
			return _dataReader.NextResult();
		}

		public bool Read()
		{
			return _dataReader.Read();
		}

		public int Depth
		{
			get { return _dataReader.Depth; }
		}

		public bool IsClosed
		{
			get { return _dataReader.IsClosed; }
		}

		public int RecordsAffected
		{
			get { return _dataReader.RecordsAffected; }
		}

		/// <summary>
		/// Enumerates the wrapped reader directly, so iterating advances the same cursor that Read
		/// moves.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _dataReader.GetEnumerator();
		}

		public void Dispose()
		{
			_dataReader.Dispose();
		}

		/// <summary>
		/// The explicit interface members from here on only route the standard names to the
		/// 2-suffixed public methods and add no logic.
		/// </summary>
		byte IDataRecord.GetByte(int i)
		{
			return GetByte2(i);
		}

		long IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer,
								 int bufferoffset, int length)
		{
			return GetBytes2(i, fieldOffset, buffer, bufferoffset, length);
		}

		char IDataRecord.GetChar(int i)
		{
			return GetChar2(i);
		}

		long IDataRecord.GetChars(int i, long fieldoffset, char[] buffer,
								 int bufferoffset, int length)
		{
			return GetChars2(i, fieldoffset, buffer, bufferoffset, length);
		}

		IDataReader IDataRecord.GetData(int i)
		{
			return GetData2(i);
		}

		DateTime IDataRecord.GetDateTime(int i)
		{
			return GetDateTime2(i);
		}

		decimal IDataRecord.GetDecimal(int i)
		{
			return GetDecimal2(i);
		}

		double IDataRecord.GetDouble(int i)
		{
			return GetDouble2(i);
		}

		Guid IDataRecord.GetGuid(int i)
		{
			return GetGuid2(i);
		}

		Int16 IDataRecord.GetInt16(int i)
		{
			return GetInt162(i);
		}

		DataTable IDataReader.GetSchemaTable()
		{
			return GetSchemaTable2();
		}

		bool IDataReader.NextResult()
		{
			return NextResult2();
		}
	}
}
