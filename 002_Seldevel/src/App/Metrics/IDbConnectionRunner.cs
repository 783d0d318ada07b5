/*
 * Runs caller-supplied work against a TConnection that implements IDbConnection: Execute forms
 * take an Action and return nothing, query forms take a Func and return its result. Covariance
 * lets a runner of a derived connection type stand in for one of its base type.
 */
using System;
using System.Data.Common;

namespace App.Metrics
{
	public interface IDbConnectionRunner<out TConnection> where TConnection : System.Data.IDbConnection
	{
		void Execute(Action<TConnection> connectionAction, bool fileMustExist = false);
		void ExecuteAsync(Action<TConnection> connectionAction, bool fileMustExist = false);
		TReturn QueryAsync<TReturn>(Func<TConnection, TReturn> connectionAction, bool fileMustExist = false);
		TReturn ExecuteQuery<TReturn>(Func<TConnection, TReturn> connectionAction, bool fileMustExist = false);
	}
}
