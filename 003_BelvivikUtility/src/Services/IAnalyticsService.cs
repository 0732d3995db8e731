/*
 * Logs a named analytics event with optional key-value parameters; ConfigureUtility registers it
 * as transient.
 */
using System.Collections.Generic;

namespace Belvivik.Utility.Services;

public interface IAnalyticsService
{
    void LogEvent(string eventKey, Dictionary<string, object>? parameters = null);
}
