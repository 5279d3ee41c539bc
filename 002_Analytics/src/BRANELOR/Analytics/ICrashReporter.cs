/*
 * Contract for supplying application-state text and a crash-report attachment.
 */
namespace BRANELOR.Analytics
{
    public interface ICrashReporter
    {
        string GetApplicationState(bool internalReport);
        string GetCrashReportAttachment(bool internalReport);
    }

}
