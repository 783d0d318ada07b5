using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace DataAccess
{
	/// <summary>
	/// A statement kept ready on one connection: a command class gives its text and parameters,
	/// sets the parameters' values and runs it as often as it needs.
	/// </summary>
	public abstract class CommandBase : IDisposable
	{
		protected SqliteConnection Db;

		protected SqliteCommand DbCommand;

		/// <summary>
		/// True until the command has run on its connection; a command that runs another text than
		/// GetCommandText (its CommandText) sets it then.
		/// </summary>
		protected bool NeedPop { get; private set; }

		protected abstract string GetCommandText();

		protected virtual string CommandText
		{
			get { return GetCommandText(); }
		}

		protected virtual void BindParameters()
		{
		}

		protected SqliteParameter AddParameter(string name, DbType type)
		{
			SqliteParameter parameter = DbCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = type;
			DbCommand.Parameters.Add(parameter);
			return parameter;
		}

		internal void Attach(SqliteConnection connection)
		{
			Db = connection;
			DbCommand = connection.CreateCommand();
			DbCommand.CommandText = GetCommandText();
			BindParameters();
			NeedPop = true;
		}

		private SqliteCommand Ready()
		{
			if (DbCommand == null)
				Attach(Db);
			DbCommand.Connection = Db;
			// A command made now takes the connection's open transaction, which a kept statement has to run in too.
			using (SqliteCommand current = Db.CreateCommand())
				DbCommand.Transaction = current.Transaction;
			NeedPop = false;
			return DbCommand;
		}

		public virtual IRecordReader Execute()
		{
			return new DataReaderWrapper(Ready().ExecuteReader(), this);
		}

		public int ExecuteNonQuery()
		{
			return Ready().ExecuteNonQuery();
		}

		public object QueryScalar()
		{
			return Ready().ExecuteScalar();
		}

		public void Dispose()
		{
			DbCommand?.Dispose();
			DbCommand = null;
		}
	}
}
