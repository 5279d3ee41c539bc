namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Message and format strings of the utility library
    /// </summary>
    internal static class ResourceStrings
    {
        internal const string CyrarexUtil_HttpApiWrapper_msgsSidTemplate = "D:(A;;GX;;;{0})";
        internal const string CyrarexUtil_HttpApiWrapper_msgsFailedInitialization = "HttpInitialize failed: {0}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulSet = "Setting the URL reservation failed: {0}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulDelete = "Deleting the old URL reservation failed: {0}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulURLRemoval = "Removing the URL reservation failed: {0}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsucessfulRemovalExceptionTemplate = "Removing the URL reservation threw {0}: {1}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulURLAccess = "Reading the URL reservations failed: {0}";
        internal const string CyrarexUtil_HttpApiWrapper_msgsUnsucessfulQueryExceptionTemplate = "Reading the URL reservations threw {0}: {1}";
        internal const string CyrarexUtil_HttpApiWrapper_infoURLReservationDetails = "URL: {0}, security descriptor: {1}";
        internal const string CyrarexUtil_IntToString_ordinalSuffixOne = "st";
        internal const string CyrarexUtil_IntToString_ordinalSuffixTwo = "nd";
        internal const string CyrarexUtil_IntToString_ordinalSuffixThree = "rd";
        internal const string CyrarexUtil_IntToString_ordinalSuffixDefault = "th";
        internal const string CyrarexUtil_IntToString_valueToIntTemplate = "{0}";
    }
}

namespace BRANELOR.Cyrarex.Util.logs
{
    /// <summary>
    /// Log and validation messages of the utility library
    /// </summary>
    internal static class CyrarexUtil
    {
        internal const string msgsValueNotValidInteger = " The value is not a valid integer.";
        internal const string msgsInterpolatorBadDatatype = "Interpolation needs finite values.";
        internal const string msgsInterpolatorBadOrder = "The x values are not in increasing order.";
    }
}
