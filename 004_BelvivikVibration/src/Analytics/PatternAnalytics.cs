/*
 * Sends analytics events for custom pattern lifecycle changes and pattern selection, all through
 * the injected analytics service. The add, edit and delete events send the same three fields and
 * differ only in their event name. The pattern list goes out as one JSON string rather than as
 * nested data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Belvivik.Utility.Services;
using Belvivik.Vibration.Patterns;

namespace Belvivik.Vibration.Analytics
{
    public class PatternAnalytics : IPatternAnalytics, IAnalytics
    {
        private readonly IAnalyticsService _analyticsService;

        public PatternAnalytics(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }


        /// <summary>
        /// A null pattern or a pattern with a null DeviceInfo throws a NullReferenceException
        /// before anything is logged; the edit and delete methods below behave the same way.
        /// </summary>
        public void LogAddCustomPatternEvent(BelvivikPattern pattern)
        {
            _analyticsService.LogEvent("added_custom_pattern", new Dictionary<string, object>
            {
                {
                    "name", pattern.Name
                },
                {
                    "device_name", pattern.DeviceInfo.DeviceName
                },
                {
                    "pattern", JsonConvert.SerializeObject(pattern.Patterns)
                }
            });
        }

        public void LogEditedCustomPatternEvent(BelvivikPattern pattern)
        {
            _analyticsService.LogEvent("edited_custom_pattern", new Dictionary<string, object>
            {
                {
                    "name", pattern.Name
                },
                {
                    "device_name", pattern.DeviceInfo.DeviceName
                },
                {
                    "pattern", JsonConvert.SerializeObject(pattern.Patterns)
                }
            });
        }

        public void LogDeletedCustomPatternEvent(BelvivikPattern pattern)
        {
            _analyticsService.LogEvent("deleted_custom_pattern", new Dictionary<string, object>
            {
                {
                    "name", pattern.Name
                },
                {
                    "device_name", pattern.DeviceInfo.DeviceName
                },
                {
                    "pattern", JsonConvert.SerializeObject(pattern.Patterns)
                }
            });
        }

        /// <summary>
        /// Only the given name and index are sent. Nothing checks that they refer to an existing
        /// pattern.
        /// </summary>
        public void LogPatternSelectedEvent(string pattern_name, int pattern_index)
        {
            _analyticsService.LogEvent("pattern_selected", new Dictionary<string, object>
            {
                {
                    "name", pattern_name
                },
                {
                    "index", pattern_index
                }
            });
        }
    }
}
