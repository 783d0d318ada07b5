/*
 * Event data carrying one numeric Id, set and read through a plain property.
 */
using Microsoft.Data.Sqlite;
using System;
using Utils;
using Seldevel.Common;

namespace DataAccess
{
	public class FileEventArgs : EventArgs
	{
		private long id;

		public long Id
		{
			get { return id; }
			set { id = value; }
		}
	}
}
