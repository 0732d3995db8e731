/*
 * Sends events to Firebase Analytics on Android. Parameters are copied into an Android Bundle
 * according to their runtime type. The Firebase instance is looked up on every event, and if the
 * lookup throws, the error goes to crashlytics and the event is skipped.
 */
using Firebase.Analytics;
using Belvivik.Utility.Services;

namespace Belvivik.Utility.Platforms.Android.Services;

public class AnalyticsService : IAnalyticsService
{
    private readonly ICrashlytics _crashlytics;

    public AnalyticsService(ICrashlytics crashlytics)
    {
        _crashlytics = crashlytics;
    }
    
    private FirebaseAnalytics? Analytics
    {
        get
        {
            try
            {
                return FirebaseAnalytics.GetInstance(global::Android.App.Application.Context);
            }
            catch (Exception e)
            {
                _crashlytics.ReportNonFatalException(e);
                return null;
            }
        }
    }

    /// <summary>
    /// A null parameter map sends the event with an empty bundle.
    /// </summary>
    public void LogEvent(string eventKey, Dictionary<string, object> parameters = null)
    {
        var bundle = new global::Android.OS.Bundle();
        if (parameters != null)
        {
            foreach (var pair in parameters) 
            {
                ResolveAndPutParameter(bundle, pair.Key, pair.Value);
            }
        }
    
        // The bundle is built even when Analytics is null, in which case the event is silently
        // dropped.
        Analytics?.LogEvent(eventKey, bundle);
    }
    
    /// <summary>
    /// Checks run in order and the first matching type wins. Values of any other type, including
    /// null, are skipped without error. Example: an int 5 goes through PutInt, a long 5 goes
    /// through PutLong, and a decimal is left out.
    /// </summary>
    private void ResolveAndPutParameter(global::Android.OS.Bundle bundle, string key, object value)
    {
        if (value is string strValue)
        {
            bundle.PutString(key, strValue);
        }
        else if (value is string[] strValueArray)
        {
            bundle.PutStringArray(key, strValueArray);
        }
        else if (value is IList<string> strValueList) 
        {
            bundle.PutStringArrayList(key, strValueList);
        }
        else if (value is int intValue) 
        {
            bundle.PutInt(key, intValue);
        }
        else if (value is int[] intValueArray) 
        {
            bundle.PutIntArray(key, intValueArray);
        }
        else if (value is double doubleValue) 
        {
            bundle.PutDouble(key, doubleValue);
        }
        else if (value is double[] doubleValueArray) 
        {
            bundle.PutDoubleArray(key, doubleValueArray);
        }
        else if (value is long longValue) 
        {
            bundle.PutLong(key, longValue);
        }
        else if (value is long[] longValueArray) 
        {
            bundle.PutLongArray(key, longValueArray);
        }
        else if (value is float floatValue) 
        {
            bundle.PutFloat(key, floatValue);
        }
        else if (value is float[] floatValueArray) 
        {
            bundle.PutFloatArray(key, floatValueArray);
        }
        else if (value is short shortValue) 
        {
            bundle.PutShort(key, shortValue);
        }
        else if (value is short[] shortValueArray) 
        {
            bundle.PutShortArray(key, shortValueArray);
        }
        else if (value is char charValue) 
        {
            bundle.PutChar(key, charValue);
        }
        else if (value is char[] charValueArray) 
        {
            bundle.PutCharArray(key, charValueArray);
        }
        else if (value is bool boolValue) 
        {
            bundle.PutBoolean(key, boolValue);
        }
        else if (value is bool[] boolValueArray) 
        {
            bundle.PutBooleanArray(key, boolValueArray);
        }
    }
}
