/*
 * Runs an action after a delay, with an optional per-key guard so that repeat requests made during
 * the wait are dropped or replace the pending action. A key counts as pending only while it sits
 * in a dictionary. A blocking call stores its action under the key, waits, runs whatever is stored
 * at that point, and then removes the key. Non-blocking calls store nothing, so each one waits and
 * runs on its own. Sync and async requests use separate dictionaries, so the same key can be
 * pending in both.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belvivik.Utility.Extensions;


namespace Belvivik.Utility.Services;

public class DelayedInvokingService : IDelayedInvokingService
{
    private readonly Dictionary<string, Action> _delayedActionMethodQue;
    private readonly Dictionary<string, Func<Task>> _delayedAsyncFuncMethodQue;



    public DelayedInvokingService()
    {
        _delayedActionMethodQue = new Dictionary<string, Action>();
        _delayedAsyncFuncMethodQue = new Dictionary<string, Func<Task>>();
    }

    public async void DelayMethodInvokation(int delay_ms, object instance, string methodName, bool block_other_calls = false, bool overrideAction = false, params object[] methodParameters)
    {
        // The key joins the instance's type name and the method name, so calls for one method on
        // two objects of the same type share a key; GetMethod finds only public methods, and when
        // none matches, the ?. makes the call do nothing.
        var actionName = instance.GetType().Name + methodName;

        if (!_delayedActionMethodQue.ContainsKey(actionName))
        {
            // Only a blocking call marks the key as pending. For example, a blocking call at t=0
            // with 500 ms, followed at t=100 by a call with overrideAction, makes the second call
            // return at once, and at t=500 only the second call's action runs; without
            // overrideAction, the second call is dropped.
            if (block_other_calls)
            {
                _delayedActionMethodQue.Add(actionName,
                    () => instance.GetType().GetMethod(methodName)?.Invoke(instance, methodParameters));
            }

            await Task.Delay(delay_ms);
            // Runs whatever is stored when the delay ends, which may be a replacement set by a
            // later call; without a stored action, the call's own method runs.
            _delayedActionMethodQue.GetValueOrDefault(actionName, () => instance.GetType().GetMethod(methodName)?.Invoke(instance, methodParameters))?.Invoke();
            _delayedActionMethodQue.Remove(actionName);
        }
        else if (overrideAction)
        {
            _delayedActionMethodQue[actionName] =
                () => instance.GetType().GetMethod(methodName)?.Invoke(instance, methodParameters);
        }
    }

    public async void DelayMethodInvokation(int delay_ms, string actionName, Action action, bool block_other_calls = false, bool overrideAction = false)
    {
        if (!_delayedActionMethodQue.ContainsKey(actionName))
        {
            if (block_other_calls)
            {
                _delayedActionMethodQue.Add(actionName, action);
            }

            await Task.Delay(delay_ms);
            _delayedActionMethodQue.GetValueOrDefault(actionName, action)?.Invoke();
            _delayedActionMethodQue.Remove(actionName);
        }
        else if (overrideAction)
        {
            _delayedActionMethodQue[actionName] = action;
        }
    }

    public async Task DelayMethodInvokationAsync(int delay_ms, string actionName, Func<Task> action, bool block_other_calls = false, bool overrideAction = false)
    {
        if (!_delayedAsyncFuncMethodQue.ContainsKey(actionName))
        {
            if (block_other_calls)
            {
                _delayedAsyncFuncMethodQue.Add(actionName, action);
            }

            await Task.Delay(delay_ms);
            try
            {
                await _delayedAsyncFuncMethodQue.GetValueOrDefault(actionName, action)();
            }
            finally
            {
                // Removal waits for the awaited action, so the key stays pending while the action
                // runs, and it is removed when the action throws too.
                _delayedAsyncFuncMethodQue.Remove(actionName);
            }
        }
        else if (overrideAction)
        {
            _delayedAsyncFuncMethodQue[actionName] = action;
        }
    }
}
