/*
 * Reports non-fatal errors from an exception or a plain message; RestService sends each caught
 * failure here.
 */
using System;

namespace Belvivik.Utility.Services;

public interface ICrashlytics
{

    void ReportNonFatalException(Exception ex);

    void ReportNonFatalException(string message);
}
