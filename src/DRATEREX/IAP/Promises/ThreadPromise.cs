/*
 * Runs an action on a background thread and settles a promise with its outcome back on the main
 * thread. Each promise starts itself in its constructor through the runner. The runner wraps the
 * action in a task that catches exceptions and then queues the resolve or reject call, so promise
 * callbacks run on the main thread. The generic form resolves with whatever the action stored in
 * Result.
 */
using System;
using DRATEREX.Base;
 
namespace DRATEREX.IAP.Promises
{
	public class ThreadPromise : Promise
	{
		public readonly Action Action;
		public string		   Error;
 
		public ThreadPromise(Action action)
		{
			// Action has to be assigned before Execute, because the task built there reads it when
			// it runs.
			Action = action;
			ThreadPromiseRunner.Execute(this);
		}
	}
 
	public class ThreadPromise<T> : Promise<T>
	{
		public readonly Action Action;
		public string		   Error;
		/// <summary>
		/// The runner never sets this; the action must assign it before returning, or the promise
		/// resolves with the default value.
		/// </summary>
		public T			   Result;
 
		public ThreadPromise(Action action)
		{
			Action = action;
			ThreadPromiseRunner.Execute(this);
		}
	}
 
	public class ThreadPromiseRunner
	{
		public static void Execute(ThreadPromise threadPromise)
		{
			DPBaseThreadManager.RunAsync(GetPromiseTask(threadPromise));
		}
 
		private static Action GetPromiseTask(ThreadPromise threadPromise)
		{
			return (() =>
			{
				// Action runs off the main thread, so it must not touch Unity objects; it reports
				// failure by setting Error, and an exception it throws is kept as Error.
				try
				{
					threadPromise.Action.Invoke();
				}
				catch(Exception e)
				{
					threadPromise.Error = e.ToString();
				}
				
				// A null or empty Error counts as success, whether Error was left unset by the
				// action or never filled by an exception.
				DPBaseThreadManager.QueueOnMainThread(() =>
				{
					if(string.IsNullOrEmpty(threadPromise.Error) == true)
					{
						threadPromise.Resolve();
					}
					else
					{
						threadPromise.Reject(new PromiseException(threadPromise.Error));
					}
				});
			});
		}
		
		public static void Execute<T>(ThreadPromise<T> threadPromise)
		{
			DPBaseThreadManager.RunAsync(GetPromiseTask<T>(threadPromise));
		}
 
		private static Action GetPromiseTask<T>(ThreadPromise<T> threadPromise)
		{
			return (() =>
			{
				try
				{
					threadPromise.Action.Invoke();
				}
				catch(Exception e)
				{
					threadPromise.Error = e.ToString();
				}
				
				DPBaseThreadManager.QueueOnMainThread(() =>
				{
					if(string.IsNullOrEmpty(threadPromise.Error) == true)
					{
						threadPromise.Resolve(threadPromise.Result);
					}
					else
					{
						threadPromise.Reject(new PromiseException(threadPromise.Error));
					}
				});
			});
		}
	}
}
