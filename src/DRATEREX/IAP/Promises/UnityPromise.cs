/*
 * Wraps a Unity coroutine in a promise: a task built by the runner yields the coroutine, then
 * resolves, or rejects with Error if Error was set. The coroutine reports through the promise's
 * Error field and, in the generic form, its Result field. A promise made with the parameterless
 * constructor has no task until Start builds one. Coroutine must be set before that task first
 * steps, because the wrapper reads it only then.
 */
using System.Collections;
using DRATEREX.Base;
 
namespace DRATEREX.IAP.Promises
{
	public class UnityPromise : Promise
	{
		public IEnumerator Coroutine;
		public string	   Error;
 
		private DPBaseTask _task;
 
		public UnityPromise()
		{
			
		}
 
		public UnityPromise(IEnumerator coroutine, bool autostart = true)
		{
			Coroutine = coroutine;
			// This constructor starts the task at once only when autostart is true; the
			// autostart argument is passed on here.
			_task  = UnityPromiseRunner.Execute(this, autostart);
		}
 
		public void Start()
		{
			if(_task == null)
			{
				_task = UnityPromiseRunner.Execute(this, false);
			}
 
			_task.Start();
		}
	}
 
	public class UnityPromise<T> : Promise<T>
	{
		public IEnumerator Coroutine;
		public string	   Error;
		public T		   Result;
 
		private DPBaseTask _task;
 
		public UnityPromise()
		{
		}
 
		public UnityPromise(IEnumerator coroutine, bool autostart = true)
		{
			Coroutine = coroutine;
			_task  = UnityPromiseRunner.Execute(this, autostart);
		}
 
		public void Start()
		{
			if(_task == null)
			{
				_task = UnityPromiseRunner.Execute(this, false);
			}
 
			_task.Start();
		}
	}
 
	public static class UnityPromiseRunner
	{
		public static DPBaseTask Execute(UnityPromise unityPromise, bool autostart = true)
		{
			return new DPBaseTask(PromiseCoroutine(unityPromise), autostart);
		}
 
		/// <summary>
		/// Unlike the generic form, this yields the coroutine on the task's first step, with no
		/// extra frame before it.
		/// </summary>
		private static IEnumerator PromiseCoroutine(UnityPromise unityPromise)
		{
			yield return unityPromise.Coroutine;
 
			// Error and Result are read only after the yielded coroutine, so the coroutine itself
			// must set them.
			if(string.IsNullOrEmpty(unityPromise.Error) == true)
			{
				unityPromise.Resolve();
			}
			else
			{
				unityPromise.Reject(new PromiseException(unityPromise.Error));
			}
		}
		
		public static DPBaseTask Execute<T>(UnityPromise<T> unityPromise, bool autostart = true)
		{
			return new DPBaseTask(PromiseCoroutine<T>(unityPromise), autostart);
		}
 
		private static IEnumerator PromiseCoroutine<T>(UnityPromise<T> unityPromise)
		{
			yield return null;	// Yield one frame, in order to allow the caller to subscribe to the events
			yield return unityPromise.Coroutine;
 
			if(string.IsNullOrEmpty(unityPromise.Error) == true)
			{
				unityPromise.Resolve(unityPromise.Result);
			}
			else
			{
				unityPromise.Reject(new PromiseException(unityPromise.Error));
			}
		}
	}
}
