/*
 * Runs named actions on the main thread while a matching activity is resumed; otherwise it can
 * hold them for later. Activity state events flip an active flag. On resume, the held plain
 * actions are posted to the main thread first, and then the held async actions are awaited one at
 * a time. Each queue is a dictionary keyed by action name. Exceptions raised while dispatching are
 * reported to crashlytics instead of reaching the caller.
 */
using Microsoft.Maui.ApplicationModel;
using Belvivik.Utility.Services;

namespace Belvivik.Utility.Platforms.Android.Services
{
	public class ActionInvokingQueService : IActionInvokingQueService
	{
		/// <summary>
		/// Each queue has its own lock, so work on one queue does not block the other.
		/// </summary>
		private readonly object invokeActionsLock = new object();
		private readonly object invokeAsyncActionsLock = new object();

		private Dictionary<string, Action> ActionQue { get; }

		private Dictionary<string, Func<Task>> AsyncActionQue { get; }

		/// <summary>
		/// Starts false, so until the first Resumed event every call either queues its action or
		/// drops it.
		/// </summary>
		private bool IsApplicationActive { get; set; }

	    private readonly ICrashlytics _crashlytics;

		public ActionInvokingQueService(ICrashlytics crashlytics)
		{
			ActionQue = new Dictionary<string, Action>();
			AsyncActionQue = new Dictionary<string, Func<Task>>();

			Microsoft.Maui.ApplicationModel.Platform.ActivityStateChanged += ActivityStateChanged;
			_crashlytics = crashlytics;
		}

		public void ApplicationMovedToBackground()
		{
			IsApplicationActive = false;
		}

		/// <summary>
		/// The flag is set before draining so that calls waiting on the lock run at once instead of
		/// joining the queue. The async drain is started but not awaited.
		/// </summary>
		public void ApplicationMovedToForeground()
		{
			IsApplicationActive = true;
			lock (invokeActionsLock)
			{
			    InvokeActions();
			}
			InvokeAsyncActions();
		}

		public void ClearQue()
		{
			lock (invokeActionsLock)
			{
				ActionQue.Clear();
			}
			lock (invokeAsyncActionsLock)
			{
				AsyncActionQue.Clear();
			}
		}

		public void InvokeAction(string actionName, bool addToQue, Action action)
		{
			if (null == actionName)
				throw new ArgumentNullException(nameof(actionName));

			if (null == action)
				throw new ArgumentNullException(nameof(action));

			// An empty name passes the null check but fails here with ArgumentOutOfRangeException.
			if (String.IsNullOrEmpty(actionName))
				throw new ArgumentOutOfRangeException(nameof(actionName));

			lock (invokeActionsLock)
			{
				if (IsApplicationActive)
				{
					try
					{
						InvokeOnMainThread(action);
					}
					catch (ArgumentOutOfRangeException argOutOfRangeEx)
					{
						_crashlytics.ReportNonFatalException(argOutOfRangeEx);
					}
					catch (Exception exception)
					{
						_crashlytics.ReportNonFatalException(exception);
					}
				}
				else
				{
					// When addToQue is false and the app is inactive, the action is dropped.
					if (addToQue)
						AddActionToQue(actionName, action);
				}
			}
		}

		public async Task InvokeActionAsync(string actionName, bool addToQue, Func<Task> action)
		{
			if (null == actionName)
				throw new ArgumentNullException(nameof(actionName));

			if (null == action)
				throw new ArgumentNullException(nameof(action));

			if (String.IsNullOrEmpty(actionName))
				throw new ArgumentOutOfRangeException(nameof(actionName));

			if (IsApplicationActive)
			{   
				try
				{
					await InvokeOnMainThreadAsync(action);
				}
				catch (ArgumentOutOfRangeException argOutOfRangeEx)
				{
					_crashlytics.ReportNonFatalException(argOutOfRangeEx);
				}
				catch (Exception exception)
				{
					_crashlytics.ReportNonFatalException(exception);
				}
			}
			else
			{
				if (addToQue)
				{
				    lock (invokeAsyncActionsLock)
                    {
                        AddActionToQue(actionName, action);
                    }
				}
			}
		}

		private void InvokeActions()
		{
			// Removing the entry that ran and stepping i back keeps the loop reading index 0. An
			// entry that hits ArgumentOutOfRangeException stays queued, and i moves past it.
			// Example: with A and B queued and A failing that way, B runs and is removed, while A
			// is left for the next resume.
			for (int i = 0; i < ActionQue.Count; i++)
			{
				// Going inactive mid-drain stops the loop and leaves the rest queued.
				if (IsApplicationActive == false)
					break;

				try
				{
					InvokeOnMainThread(ActionQue.ElementAt(i).Value);
				}
				catch (ArgumentOutOfRangeException argOutOfRangeEx)
				{
					_crashlytics.ReportNonFatalException(argOutOfRangeEx);
					continue;
				}
				catch (Exception exception)
				{
					_crashlytics.ReportNonFatalException(exception);
				}

				ActionQue.Remove(ActionQue.ElementAt(i).Key);
				i--;
			}
		}

		private async void InvokeAsyncActions()
		{
			for (int i = 0; i < AsyncActionQue.Count; i++)
			{
				if (IsApplicationActive == false)
					break;

				// Taken out of the queue under its lock before it runs, so that a clear, a new
				// action or a second resume while it is awaited neither runs it twice nor throws.
				KeyValuePair<string, Func<Task>> queuedAction;
				lock (invokeAsyncActionsLock)
				{
					if (i >= AsyncActionQue.Count)
						break;

					queuedAction = AsyncActionQue.ElementAt(i);
					AsyncActionQue.Remove(queuedAction.Key);
				}

				try
				{
					await InvokeOnMainThreadAsync(queuedAction.Value);
				}
				catch (ArgumentOutOfRangeException argOutOfRangeEx)
				{
					_crashlytics.ReportNonFatalException(argOutOfRangeEx);
					// Queued again for the next resume, unless a newer action took its name.
					lock (invokeAsyncActionsLock)
					{
						AsyncActionQue.TryAdd(queuedAction.Key, queuedAction.Value);
					}
					continue;
				}
				catch (Exception exception)
				{
					_crashlytics.ReportNonFatalException(exception);
				}

				// The entry was already removed, so stepping back keeps reading index 0.
				i--;
			}
		}

		private void InvokeOnMainThread(Action action)
		{
			MainThread.BeginInvokeOnMainThread(action);
		}

		/// <summary>
		/// The returned task completes with the delegate's own task, so the delegate's exceptions
		/// reach the callers' catch blocks.
		/// </summary>
		private Task InvokeOnMainThreadAsync(Func<Task> action)
		{
			return MainThread.InvokeOnMainThreadAsync(action);
		}

		/// <summary>
		/// A repeated name replaces the earlier action, so queuing "save" twice while paused runs
		/// only the second one.
		/// </summary>
		private void AddActionToQue(string actionName, Action action)
		{
			if (!ActionQue.ContainsKey(actionName))
				ActionQue.Add(actionName, action);
			else
				ActionQue[actionName] = action;
		}

		private void AddActionToQue(string actionName, Func<Task> action)
		{
			if (!AsyncActionQue.ContainsKey(actionName))
				AsyncActionQue.Add(actionName, action);
			else
				AsyncActionQue[actionName] = action;
		}

		private void ActivityStateChanged(object sender, ActivityStateChangedEventArgs e)
		{
			// Only activities whose type namespace starts with "Belvivik" change the state; all
			// others are ignored.
			if (!(e.Activity.GetType().Namespace?.StartsWith("Belvivik") ?? false))
				return;

			// Only Resumed and Paused change the flag; other states leave it as it is.
			if (e.State == ActivityState.Resumed)
				ApplicationMovedToForeground();
			else if (e.State == ActivityState.Paused)
				ApplicationMovedToBackground();
		}
	}
}
