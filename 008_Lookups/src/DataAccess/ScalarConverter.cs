using System;

namespace DataAccess
{
	public static class ScalarConverter
	{
		/// <summary>
		/// A value read from the database as T, or the default when it is null or DBNull.
		/// </summary>
		public static T ToValue<T>(object value, T defaultValue)
		{
			if (value == null || value is DBNull)
				return defaultValue;
			if (value is T typed)
				return typed;
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Convert.ChangeType(value, type);
		}
	}
}
