/*
 * Contract for running named sync or async actions, optionally queued, with hooks for the app
 * moving to background or foreground.
 */
using System;
using System.Threading.Tasks;

namespace Belvivik.Utility.Services;

public interface IActionInvokingQueService
{
    void ApplicationMovedToBackground();
    void ApplicationMovedToForeground();

    void InvokeAction(string actionName, bool addToQue, Action action);

    Task InvokeActionAsync(string actionName, bool addToQue, Func<Task> action);

    void ClearQue();
}
