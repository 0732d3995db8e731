/*
 * Delays a call under a name, optionally holding that name so repeat requests during the wait are
 * dropped or replace the pending action; DelayedInvokingService implements it.
 */
using System;
using System.Threading.Tasks;


namespace Belvivik.Utility.Services;

public interface IDelayedInvokingService
{
    void DelayMethodInvokation(int delay_ms, object instance, string methodName, bool block_other_calls = false, bool overrideAction = false, params object[] methodParameters);

    void DelayMethodInvokation(int delay_ms, string actionName, Action action, bool block_other_calls = false, bool overrideAction = false);

    Task DelayMethodInvokationAsync(int delay_ms, string actionName, Func<Task> action, bool block_other_calls = false, bool overrideAction = false);
}
