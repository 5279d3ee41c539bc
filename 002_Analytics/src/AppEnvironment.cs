/*
 * Provides process-wide helpers for the rest of the program. It finds the per-application folder
 * under the configured reporting root and formats dates, times and durations with format strings
 * from StringResources. It also reads the entry or executing assembly's name, version and build
 * configuration, and saves Settings.Default. Methods that touch the file system, the entry
 * assembly or settings storage catch every exception and fall back to null, false, a decoded
 * default name or nothing, so callers get a value instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BRANELOR.Analytics.Properties;
internal static class AppEnvironment
{
    internal static string GetReportFolder()
    {
        try
        {
            // Joins the reporting root with the entry assembly's file name minus its extension. A
            // null or malformed root makes Path.Combine throw, and that is returned as null.
            return Path.Combine(Settings.Default.Reporting_Server_Root, Path.GetFileNameWithoutExtension(AppEnvironment.GetAppName(false)));
        }
        catch
        {
            return null;
        }
    }
    internal static bool ReportServerExists()
    {
        try
        {
            return Directory.Exists(Settings.Default.Reporting_Server_Root);
        }
        catch
        {
            return false;
        }
    }
    internal static string FormatDate(DateTime date)
    {
        return string.Format(StringResources.DecodeString(-101520490), date.Year, date.Month, date.Day);
    }
    internal static string FormatTime(DateTime time, bool withMilliseconds)
    {
        string text = string.Format(StringResources.DecodeString(-101520499), time.Hour, time.Minute, time.Second);
        if (withMilliseconds)
        {
            text = string.Format(StringResources.DecodeString(-101520472), text, time.Millisecond);
        }
        return text;
    }
    internal static string FormatDuration(TimeSpan duration, bool withMilliseconds)
    {
        // TotalHours is truncated to int instead of using Hours, so a span of 1 day 2 h 5 min
        // gives 26 as the hour value, not 2.
        string text = string.Format(StringResources.DecodeString(-101520499), (int)duration.TotalHours, duration.Minutes, duration.Seconds);
        if (withMilliseconds)
        {
            text = string.Format(StringResources.DecodeString(-101520472), text, duration.Milliseconds);
        }
        return text;
    }
    internal static string GetVersionString()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        return string.Format(StringResources.DecodeString(-101520423), version.Major, version.Minor, version.Build, version.Revision);
    }
    internal static string GetAppName(bool withoutExtension)
    {
        try
        {
            // GetEntryAssembly is null when the process was started from unmanaged code; the
            // resulting exception falls through to the decoded default name.
            string text = Assembly.GetEntryAssembly().ManifestModule.Name;
            if (withoutExtension)
            {
                text = Path.GetFileNameWithoutExtension(text);
            }
            return text;
        }
        catch
        {
            return StringResources.DecodeString(-101520394);
        }
    }
    internal static string GetBuildConfiguration()
    {
        object[] array = Assembly.GetExecutingAssembly().GetCustomAttributes(true);
        // Only the first AssemblyConfigurationAttribute found is used; an assembly without one
        // yields an empty string rather than null.
        AssemblyConfigurationAttribute assemblyConfigurationAttribute = array.FirstOrDefault(attribute => attribute is AssemblyConfigurationAttribute) as AssemblyConfigurationAttribute;
        if (assemblyConfigurationAttribute != null)
        {
            return assemblyConfigurationAttribute.Configuration;
        }
        else
        {
            return string.Empty;
        }
    }
    internal static void SaveSettings()
    {
        try
        {
            Settings.Default.Save();
        }
        catch
        {
        }
    }
}
