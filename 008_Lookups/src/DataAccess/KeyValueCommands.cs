/*
 * Defines eight internal SQLite command classes on CommandBase. Each supplies its SQL through
 * GetCommandText, and most also through a CommandText property. Each registers typed parameters in
 * BindParameters through the base AddParameter and keeps the returned SqliteParameter in a
 * property, so callers can set values before running. All SQL and parameter names come from
 * StringTable. Several commands share the same parameter-name entries, so editing one entry
 * renames that parameter in every command that uses it. Four of the commands expose the base
 * connection through a Connection property.
 */
using System;
using System.Data;
using Microsoft.Data.Sqlite;
using App.Strings;

namespace DataAccess
{
	/// <summary>
	/// Binds a key and a value parameter, both 64-bit integers, and is the only command here that
	/// overrides Execute.
	/// </summary>
	internal class FindCommand: CommandBase
	{
	    SqliteParameter _key;
	    SqliteParameter _value;

	    public SqliteParameter KeyParameter { get { return _key; } set { _key = value; } }
	    public SqliteParameter ValueParameter { get { return _value; } set { _value = value; } }

	    /// <summary>
	    /// Alternate SQL text, which Execute puts on the command when NeedPop is set. It is
	    /// separate from the text GetCommandText returns to the base class.
	    /// </summary>
	    protected override string CommandText { get { return StringTable.LookupText592(); } }

	    protected override string GetCommandText() { return StringTable.LookupText593(); }

	    /// <summary>
	    /// The returned parameters are kept so callers can assign KeyParameter.Value and
	    /// ValueParameter.Value before executing.
	    /// </summary>
	    protected override void BindParameters()
	    {
	        KeyParameter = AddParameter(StringTable.LookupText594(), DbType.Int64);
	        ValueParameter = AddParameter(StringTable.LookupText409(), DbType.Int64);
	    }

	    public override IRecordReader Execute()
	    {
	        // When the base NeedPop flag is true, the command text is overwritten with CommandText
	        // just before running, so the executed SQL is that string. When it is false, the text
	        // the command already holds is left as it is.
	        if (NeedPop)
	            DbCommand.CommandText = CommandText;

	        return base.Execute();
	    }
	}

	/// <summary>
	/// Takes four values: id, name and description as 64-bit integers, and a sort order as a 32-bit
	/// integer. Its id parameter name is the same entry used by FindCommand's key.
	/// </summary>
	internal class InsertCommand: CommandBase
	{
	    SqliteParameter _id;
	    SqliteParameter _name;
	    SqliteParameter _description;
	    SqliteParameter _sortOrder;

	    public SqliteParameter IdParameter { get { return _id; } set { _id = value; } }
	    public SqliteParameter NameParameter { get { return _name; } set { _name = value; } }
	    public SqliteParameter DescriptionParameter { get { return _description; } set { _description = value; } }
	    public SqliteParameter SortOrderParameter { get { return _sortOrder; } set { _sortOrder = value; } }

	    protected override string GetCommandText() { return StringTable.LookupText595(); }

	    protected override string CommandText { get { return StringTable.LookupText596(); } }

	    protected override void BindParameters()
	    {
	        IdParameter = AddParameter(StringTable.LookupText594(), DbType.Int64);
	        NameParameter = AddParameter(StringTable.LookupText597(), DbType.Int64);
	        DescriptionParameter = AddParameter(StringTable.LookupText598(), DbType.Int64);
	        SortOrderParameter = AddParameter(StringTable.LookupText599(), DbType.Int32);
	    }
	}

	/// <summary>
	/// Deletes by a single 64-bit id. Its parameter name entry is shared with UpdateCommand's key.
	/// </summary>
	internal class DeleteCommand: CommandBase
	{
	    SqliteParameter _id;

	    public SqliteParameter IdParameter { get { return _id; } set { _id = value; } }

	    protected override string GetCommandText() { return StringTable.LookupText600(); }

	    protected override void BindParameters()
	    {
	        IdParameter = AddParameter(StringTable.LookupText421(), DbType.Int64);
	    }
	}

	/// <summary>
	/// Binds no parameters, so the SQL from GetCommandText runs with none set.
	/// </summary>
	internal class ClearCommand: CommandBase
	{
	    protected override string GetCommandText() { return StringTable.LookupText601(); }

	    protected override void BindParameters()
	    {}
	}

	/// <summary>
	/// LookupCommand and ExistsCommand bind the same single key parameter, with the same name and
	/// type, and differ only in their SQL text.
	/// </summary>
	internal class LookupCommand: CommandBase
	{
	    SqliteParameter _key;

	    public SqliteParameter KeyParameter { get { return _key; } set { _key = value; } }
	    /// <summary>
	    /// Exposes the base Db connection so the caller chooses which connection the command runs
	    /// on.
	    /// </summary>
	    public SqliteConnection Connection { get { return Db; } set { Db = value; } }

	    protected override string CommandText { get { return StringTable.LookupText602(); } }

	    protected override string GetCommandText() { return StringTable.LookupText603(); }

	    protected override void BindParameters()
	    {
	        KeyParameter = AddParameter(StringTable.DecodedString19(), DbType.Int64);
	    }
	}

	internal class ExistsCommand: CommandBase
	{
	    SqliteParameter _key;

	    public SqliteParameter KeyParameter { get { return _key; } set { _key = value; } }
	    public SqliteConnection Connection { get { return Db; } set { Db = value; } }

	    protected override string CommandText { get { return StringTable.LookupText604(); } }

	    protected override string GetCommandText() { return StringTable.LookupText605(); }

	    protected override void BindParameters()
	    {
	        KeyParameter = AddParameter(StringTable.DecodedString19(), DbType.Int64);
	    }
	}

	internal class UpdateCommand: CommandBase
	{
	    SqliteParameter _name;
	    SqliteParameter _description;
	    SqliteParameter _type;
	    SqliteParameter _size;
	    SqliteParameter _count;
	    SqliteParameter _key;

	    public const int KeyOrdinal = 0;
	    public const int NameOrdinal = 1;
	    public const int TypeOrdinal = 2;
	    public const int SizeOrdinal = 3;

	    public SqliteParameter NameParameter { get { return _name; } set { _name = value; } }
	    public SqliteParameter DescriptionParameter { get { return _description; } set { _description = value; } }
	    public SqliteParameter TypeParameter { get { return _type; } set { _type = value; } }
	    public SqliteParameter SizeParameter { get { return _size; } set { _size = value; } }
	    public SqliteParameter CountParameter { get { return _count; } set { _count = value; } }
	    public SqliteParameter KeyParameter { get { return _key; } set { _key = value; } }
	    public SqliteConnection Connection { get { return Db; } set { Db = value; } }

	    /// <summary>
	    /// Reading CommandText on this command throws, so any path that uses the CommandText
	    /// property instead of GetCommandText fails for updates.
	    /// </summary>
	    protected override string CommandText { get { throw new Exception(StringTable.LookupText606()); } }

	    protected override string GetCommandText() { return StringTable.LookupText607(); }

	    /// <summary>
	    /// Binds six parameters: key, name and description as 64-bit integers, then type, size and
	    /// count as 32-bit integers. The names of the last five are shared with ReplaceCommand.
	    /// </summary>
	    protected override void BindParameters()
	    {
	        KeyParameter = AddParameter(StringTable.LookupText421(), DbType.Int64);
	        NameParameter = AddParameter(StringTable.LookupText608(), DbType.Int64);
	        DescriptionParameter = AddParameter(StringTable.LookupText609(), DbType.Int64);
	        TypeParameter = AddParameter(StringTable.LookupText610(), DbType.Int32);
	        SizeParameter = AddParameter(StringTable.LookupText611(), DbType.Int32);
	        CountParameter = AddParameter(StringTable.LookupText612(), DbType.Int32);
	    }
	}

	internal class ReplaceCommand: CommandBase
	{
	    SqliteParameter _key;
	    SqliteParameter _name;
	    SqliteParameter _description;
	    SqliteParameter _type;
	    SqliteParameter _size;
	    SqliteParameter _count;

	    /// <summary>
	    /// These ordinals match the order in which BindParameters adds the key, name, description
	    /// and type parameters.
	    /// </summary>
	    public const int KeyOrdinal = 0;
	    public const int NameOrdinal = 1;
	    public const int DescriptionOrdinal = 2;
	    public const int TypeOrdinal = 3;

	    public SqliteParameter KeyParameter { get { return _key; } set { _key = value; } }
	    public SqliteParameter NameParameter { get { return _name; } set { _name = value; } }
	    public SqliteParameter DescriptionParameter { get { return _description; } set { _description = value; } }
	    public SqliteParameter TypeParameter { get { return _type; } set { _type = value; } }
	    public SqliteParameter SizeParameter { get { return _size; } set { _size = value; } }
	    public SqliteParameter CountParameter { get { return _count; } set { _count = value; } }
	    public SqliteConnection Connection { get { return Db; } set { Db = value; } }

	    protected override string CommandText { get { return StringTable.LookupText613(); } }

	    protected override string GetCommandText() { return StringTable.LookupText614(); }

	    protected override void BindParameters()
	    {
	        // Same parameters as UpdateCommand except the key, whose name entry is shared with
	        // FindCommand and InsertCommand.
	        KeyParameter = AddParameter(StringTable.LookupText594(), DbType.Int64);
	        NameParameter = AddParameter(StringTable.LookupText608(), DbType.Int64);
	        DescriptionParameter = AddParameter(StringTable.LookupText609(), DbType.Int64);
	        TypeParameter = AddParameter(StringTable.LookupText610(), DbType.Int32);
	        SizeParameter = AddParameter(StringTable.LookupText611(), DbType.Int32);
	        CountParameter = AddParameter(StringTable.LookupText612(), DbType.Int32);
	    }
	}
}
