using BRANELOR.Cyrarex.Util.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// HTTP API Wrapper
    /// Project: Core Utility
    ///
    /// @project Core Utility
    /// @since 8.4.2
    /// </summary>
    /// <remarks>
    /// This class simplifies working with the HTTP_API. 
    /// It centers around viewing, creating, and deleting URL reservations.
    /// 
    /// For further information about this Microsoft API, see
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa364510(v=vs.85).aspx
    /// </remarks>
    public class HttpApiWrapper
    {
        /// <summary>
        /// Sets the permission to listen on a specified URL. 
        /// The permission applies to all users of that computer.
        /// </summary>
        /// <param name="networkURL">The network URL (such as http://+:8082 or http://+:8082/services/*)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>True if the command succeeds; False otherwise.</returns>
        public static bool AddURLReservationForEveryone(String networkURL, IDebugReporter errorReporter = null)
        {
            // Reservations made through this overload are granted to the group named by
            // Win32_SecurityAPIWrapper.AuthorizedUsersGroupName, passed straight through as the
            // descriptor text with no SID lookup, unlike AddURLReservationForUser.
            return _AddURLReservationForUser(networkURL, Win32_SecurityAPIWrapper.AuthorizedUsersGroupName, errorReporter);
        } // AddURLReservationForEveryone

        /// <summary>
        /// Sets the permission to listen on a specified URL. 
        /// The permission applies to the user that is specified and only for that computer.
        /// </summary>
        /// <param name="networkURL">The network URL (such as http://+:8082 or http://+:8082/services/*)</param>        
        /// <param name="user">The user (e.g. system)</param>
        /// <param name="domain">The user's domain (e.g. NT AUTHORITY)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>True if the command succeeds; False otherwise.</returns>
        public static bool AddURLReservationForUser(String networkURL, String user, String domain, IDebugReporter errorReporter = null)
        {
            // The account is resolved to a SID before anything touches the HTTP API, so an unknown
            // user or domain throws here; nothing in this method catches it, so the exception
            // reaches the caller instead of becoming a false return.
            String userSID = _GetSIDString(user, domain);
            return _AddURLReservationForUser(networkURL, userSID, errorReporter);
        } // AddURLReservationForUser

        /// <summary>
        /// Returns user SID for given user/domain.
        /// </summary>
        /// <param name="user">The user (e.g. system)</param>
        /// <param name="domain">The user's domain (e.g. NT AUTHORITY)</param>
        /// <returns>SID (as string)</returns>
        private static String _GetSIDString(String user, String domain)
        {
            // NTAccount.Translate throws IdentityNotMappedException when the account cannot be
            // mapped, so this helper never returns an empty SID for a bad name.
            String userSID = new System.Security.Principal.NTAccount(domain, user).Translate(typeof(System.Security.Principal.SecurityIdentifier)).ToString();
            // The raw SID is wrapped by a resource template; callers pass the formatted result as
            // the reservation's security descriptor text, so the template and the descriptor
            // format must stay in step.
            return string.Format(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsSidTemplate, userSID);
        } // End _GetSIDString

        /// <summary>
        ///  Sets the permission to listen on a specified URL. 
        /// </summary>
        /// <param name="networkURL">The network URL (such as http://+:8082 or http://+:8082/services/*)</param>        
        /// <param name="userSID">The user's security identifier</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>True if the command succeeds; False otherwise.</returns>
        private static bool _AddURLReservationForUser(String networkURL, String userSID, IDebugReporter errorReporter)
        {
            // Starts at success so that a path leaving the try early still reports a defined
            // status.
            var result = WIN32_ErrorCodes.ERROR_SUCCESS;
            
            // This try has no catch: marshalling or Win32 failures propagate to the caller, but
            // the finally still runs HttpTerminate.
            try
            {
                // Every configuration call below needs HTTP_INITIALIZE_CONFIG to be in effect; the
                // matching HttpTerminate in the finally must use the same flag.
                result = HttpInitialize(new WIN32_HTTPAPI_VERSION(1, 0), HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (result != WIN32_ErrorCodes.ERROR_SUCCESS)
                {
                    // On failed initialization the method returns at once; the finally still calls
                    // HttpTerminate even though initialization did not succeed.
                    if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsFailedInitialization, result);
                    return false;
                }


                //
                // Create the config record and set it.
                //
                var urlAcl = new HTTP_SERVICE_CONFIG_URLACL_SET();
                // The key holds the URL prefix; the same prefix string is what
                // HttpDeleteServiceConfiguration matches on when a reservation already exists.
                urlAcl.KeyDesc = new HTTP_SERVICE_CONFIG_URLACL_KEY(networkURL);
                urlAcl.ParamDesc = new HTTP_SERVICE_CONFIG_URLACL_PARAM(userSID);

                // The struct is copied to unmanaged memory because the API takes a raw pointer
                // plus byte size; the size passed below must stay equal to this allocation.
                var inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(urlAcl));
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure whose strings would need freeing.
                Marshal.StructureToPtr(urlAcl, inputPtr, false);

                // Service handle and overlapped pointer are reserved and passed as zero.
                result = HttpSetServiceConfiguration(
                    IntPtr.Zero,
                    WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                    inputPtr,
                    Marshal.SizeOf(urlAcl),
                    IntPtr.Zero);

                // An existing reservation for the same prefix is replaced rather than treated as
                // success: the old entry is deleted and the set is retried, so the new descriptor
                // always wins.
                if (result == WIN32_ErrorCodes.ERROR_ALREADY_EXISTS)
                {
                    // The delete reuses the same key block; only the URL prefix identifies the
                    // entry to remove.
                    result = HttpDeleteServiceConfiguration(
                        IntPtr.Zero,
                        WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                        inputPtr,
                        Marshal.SizeOf(urlAcl),
                        IntPtr.Zero);

                    // The set is retried only after a successful delete; if the delete fails, its
                    // error code becomes the method's result.
                    if (result == WIN32_ErrorCodes.ERROR_SUCCESS)
                    {
                        result = HttpSetServiceConfiguration(
                            IntPtr.Zero,
                            WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                            inputPtr,
                            Marshal.SizeOf(urlAcl),
                            IntPtr.Zero);

                        // The retry's own status decides the return value, so a failed second set
                        // returns false.
                        if ((WIN32_ErrorCodes.ERROR_SUCCESS != result) && (errorReporter != null)) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulSet, result);
                    }
                    else if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulDelete, result);
                }
                else if ((result != WIN32_ErrorCodes.ERROR_SUCCESS) && (errorReporter != null)) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulSet, result);                

                // This free is skipped if anything above throws, because it is not in the finally
                // block. The strings that StructureToPtr copied are destroyed first.
                Marshal.DestroyStructure(inputPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(inputPtr);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed
                // HttpInitialize.
                HttpTerminate(HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }

            // True only when the last API call made on this path reported success.
            return (WIN32_ErrorCodes.ERROR_SUCCESS == result);
        } // End _AddURLReservationForUser

        /// <summary>
        /// Removes specified URL from ACL
        /// </summary>
        /// <param name="networkURL">The network URL (such as http://+:8082 or http://+:8082/services/*)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>True if the command succeeds; False otherwise.</returns> 
        public static bool RemoveURLReservation(String networkURL, IDebugReporter errorReporter = null)
        {
            // Passing no user and no domain leaves the parameter part of the record empty, so the
            // delete is keyed on the URL alone.
            return RemoveURLReservation(networkURL, null, null, errorReporter);
        } // RemoveURLReservation

        /// <summary>
        /// Removes specified URL from ACL for a single user
        /// </summary>
        /// <param name="networkURL">The network URL (such as http://+:8082 or http://+:8082/services/*)</param>     
        /// <param name="user">The user (e.g. system)</param>
        /// <param name="domain">The user's domain (e.g. NT AUTHORITY)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>True if the command succeeds; False otherwise.</returns>        
        public static bool RemoveURLReservation(String networkURL, String user, String domain, IDebugReporter errorReporter = null)
        {
            // Defaults to success so the final comparison has a value even if an exception is
            // caught before any call sets it.
            var result = WIN32_ErrorCodes.ERROR_SUCCESS;

            try
            {
                // Initialization must succeed before the delete; on failure the method returns
                // false without touching the configuration.
                result = HttpInitialize(new WIN32_HTTPAPI_VERSION(1, 0), HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (result != WIN32_ErrorCodes.ERROR_SUCCESS)
                {
                    if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsFailedInitialization, result);
                    return false;
                }

                HTTP_SERVICE_CONFIG_URLACL_SET urlAcl = new HTTP_SERVICE_CONFIG_URLACL_SET();
                urlAcl.KeyDesc = new HTTP_SERVICE_CONFIG_URLACL_KEY(networkURL);
                // Both user and domain are needed to build a SID; if either is null the descriptor
                // is left unset and removal is by URL only.
                if ((user != null) && (domain != null))
                {
                    // An unmappable account throws from _GetSIDString, and the catch below turns
                    // that into a reported false return.
                    urlAcl.ParamDesc = new HTTP_SERVICE_CONFIG_URLACL_PARAM(_GetSIDString(user, domain));
                }

                // The unmanaged copy is needed because the API reads the record through a pointer
                // with an explicit byte length.
                var inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(urlAcl));
                Marshal.StructureToPtr(urlAcl, inputPtr, false);

                // A missing reservation comes back as a non-success code and is reported, not
                // treated as already removed.
                result = HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                    inputPtr,
                    Marshal.SizeOf(urlAcl),
                    IntPtr.Zero);

                // Reported only when a reporter is supplied; the return value still reflects the
                // failure either way.
                if ((WIN32_ErrorCodes.ERROR_SUCCESS != result) && (errorReporter != null)) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulURLRemoval, result);
                // If an exception is thrown between the allocation and this line, the block is not
                // freed. The strings that StructureToPtr copied are destroyed first.
                Marshal.DestroyStructure(inputPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                Marshal.FreeCoTaskMem(inputPtr);
            }
            catch (Exception ex)
            {
                // Exceptions are reported by type name and message and converted to a false
                // return, unlike the add path, which lets them propagate.
                if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsucessfulRemovalExceptionTemplate, ex.GetType().Name, ex.Message);
                return false;
            }
            finally
            {
                // Always pairs with the HttpInitialize above, including after a failed
                // initialization or a caught exception.
                HttpTerminate(HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }
            // True only when the delete call itself reported success.
            return (WIN32_ErrorCodes.ERROR_SUCCESS == result);
        } // RemoveURLReservation

        /// <summary>
        /// Queries the list of URL reservations that match the search pattern. 
        /// </summary>
        /// <param name="searchPattern">The search pattern (such as http://+:8082 or http://+:8082/services/*)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>A set containing the reservations found.</returns>
        public static HashSet<String> GetReservedURLs(String searchPattern, IDebugReporter errorReporter = null)
        {
            // Always returned, possibly empty, on initialization failure, on error, and when no
            // pattern is given.
            HashSet<String> hs = new HashSet<string>();
            // Stays null for a null or whitespace pattern, and then no reservation is added to the
            // set.
            Regex reSearchPattern = null;
            // An empty or whitespace pattern skips regex building, so every row is enumerated but
            // none is added.
            if (!string.IsNullOrWhiteSpace(searchPattern))
            {
                // The pattern is anchored at both ends, so it must match the whole URL prefix and
                // not just a substring.
                StringBuilder sb = new StringBuilder(@"^");
                // A pattern with no wildcard is wrapped in '*' on both sides, turning it into a
                // contains search; for example "8082" becomes "*8082*".
                if (!searchPattern.Contains('*', '?')) searchPattern = @"*" + searchPattern + @"*";
                // The builder holds only "^" at this point, so its length is 1 and no '|' is ever
                // added here.
                if (sb.Length > 1) sb.Append('|');

                sb.Append(Regex.Escape(searchPattern).Replace(@"\*", @".*").Replace(@"\?", "."));
                sb.Append('$');

                // Matching ignores case, so a search for "HTTP" finds lowercase "http" prefixes.
                reSearchPattern = new Regex(sb.ToString(), RegexOptions.Compiled | RegexOptions.IgnoreCase);
            }

            try
            {
                // On failure an empty set is returned, so the caller cannot tell "no matches" from
                // "could not query" except through the reporter.
                var result = HttpInitialize(new WIN32_HTTPAPI_VERSION(1, 0), HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (result != WIN32_ErrorCodes.ERROR_SUCCESS)
                {
                    if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsFailedInitialization, result);
                    return hs;
                }

                HTTP_SERVICE_CONFIG_URLACL_QUERY queryDesc = new HTTP_SERVICE_CONFIG_URLACL_QUERY();
                // QueryNext walks all reservations by index, with the index taken from dwToken.
                queryDesc.QueryDesc = WIN32_HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext;
                // The key stays empty because QueryNext selects entries by token, not by URL.
                queryDesc.KeyDesc = default(HTTP_SERVICE_CONFIG_URLACL_KEY);
                // Enumeration starts at the first entry; the token is moved forward only after a
                // row is read successfully.
                queryDesc.dwToken = 0;

                // The query block is allocated once and rewritten in place for every token value.
                var inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_URLACL_QUERY)));

                /* Copy the input params struct to the unmanaged input ptr */
                Marshal.StructureToPtr(queryDesc, inputPtr, false);

                HTTP_SERVICE_CONFIG_URLACL_SET row = new HTTP_SERVICE_CONFIG_URLACL_SET();
                // A zero-length buffer forces the first call to report ERROR_INSUFFICIENT_BUFFER
                // together with the needed size.
                var returnPtr = Marshal.AllocCoTaskMem(0);
                // Passed both as the buffer size in and as the required size out, so after a
                // short-buffer reply it holds the size to allocate.
                int returnLength = 0;

                // Ends only on a status other than success or short buffer; ERROR_NO_MORE_ITEMS
                // after the last entry is the normal way out.
                while (true)
                {
                    // The same token is queried again after a resize, so a short-buffer reply does
                    // not skip an entry.
                    result = HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                        inputPtr,
                        Marshal.SizeOf(queryDesc),
                        returnPtr,
                        returnLength,
                        out returnLength,
                        IntPtr.Zero);

                    // The buffer is replaced at the reported size and the loop repeats without
                    // advancing the token.
                    if (result == WIN32_ErrorCodes.ERROR_INSUFFICIENT_BUFFER)
                    {
                        // The old block is freed before being replaced; the buffer only grows when
                        // the API says it is too small, so a larger earlier buffer serves later,
                        // smaller rows.
                        Marshal.FreeCoTaskMem(returnPtr);
                        returnPtr = Marshal.AllocCoTaskMem(returnLength);
                    }
                    else if (result != WIN32_ErrorCodes.ERROR_SUCCESS)
                    {
                        // Every status other than success or a short buffer ends the loop; the
                        // checks below decide which ones count as errors.
                        break;
                    }
                    else
                    {
                        // The returned record's string fields are marshalled into managed strings
                        // here, which is why the prefix can still be added to the set after the
                        // buffer is reused.
                        row = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(returnPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                        // With a null regex nothing is collected, so a blank pattern always yields
                        // an empty set.
                        if (reSearchPattern != null && reSearchPattern.IsMatch(row.KeyDesc.pUrlPrefix))
                        {
                            // The HashSet keeps each prefix once even if it appears more than
                            // once.
                            hs.Add(row.KeyDesc.pUrlPrefix);
                        }
                        // The token is advanced and the query block rewritten so the next call
                        // asks for the following entry.
                        ++queryDesc.dwToken;
                        // The unmanaged copy must be refreshed, since the API reads the token from
                        // inputPtr and not from the managed struct.
                        Marshal.StructureToPtr(queryDesc, inputPtr, false);
                    }
                }

                // If the result is ERROR_NO_MORE_ITEMS or ERROR_FILE_NOT_FOUND, then there is nothing else to see here.
                if ((WIN32_ErrorCodes.ERROR_NO_MORE_ITEMS == result) ||
                    (WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == result))
                {
                    // Running out of entries, or having none at all, is normal completion and is
                    // not reported.
                    result = WIN32_ErrorCodes.ERROR_SUCCESS;
                }

                // Any other ending status is reported, but the matches collected before it are
                // still returned.
                if ((WIN32_ErrorCodes.ERROR_SUCCESS != result) && (errorReporter != null)) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulURLAccess, result);

                // Both blocks are freed only on the normal path; an exception skips these frees.
                Marshal.FreeCoTaskMem(inputPtr);
                // returnPtr may be the zero-length block or the last grown buffer; either way it
                // came from AllocCoTaskMem and is freed here.
                Marshal.FreeCoTaskMem(returnPtr);
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed after reporting, and the partly filled set is returned.
                if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsucessfulQueryExceptionTemplate, ex.GetType().Name, ex.Message);
            }
            finally
            {
                // HttpTerminate is wrapped so that a failure here cannot replace the set being
                // returned.
                try
                {
                    // Called even when initialization failed, matching the other methods.
                    HttpTerminate(HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                }
                catch
                {
                    // Not much we can do at this point. It's not necessarily critical either...
                }
            }
            // Contains only prefixes that matched the pattern, in no set order.
            return hs;
        } // End GetReservedURLs

        /// <summary>
        /// Returns the AddACL details for the given URL.
        /// </summary>
        /// <param name="networkURL">The given URL (such as http://+:8082 or http://+:8082/services/*)</param>
        /// <param name="errorReporter">Debug reporter for troubleshooting (to proc when an error occurs).</param>
        /// <returns>A string representing discovered permissions.</returns>
        public static String GetURLReservationDetails(String networkURL, IDebugReporter errorReporter = null)
        {
            // Stays null when there is no such reservation, when anything fails, or when the
            // second query does not succeed.
            String result = null;
            try
            {
                // Initialization failure is reported and yields null, the same as "not found".
                var hr = HttpInitialize(new WIN32_HTTPAPI_VERSION(1, 0), HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
                if (hr != WIN32_ErrorCodes.ERROR_SUCCESS)
                {
                    if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsFailedInitialization, hr);
                    return null;
                }

                HTTP_SERVICE_CONFIG_URLACL_QUERY queryDesc = new HTTP_SERVICE_CONFIG_URLACL_QUERY();
                // QueryExact looks up only the reservation whose prefix equals networkURL.
                queryDesc.QueryDesc = WIN32_HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact;
                queryDesc.KeyDesc = new HTTP_SERVICE_CONFIG_URLACL_KEY(networkURL);
                // The token has no role in an exact query and stays zero.
                queryDesc.dwToken = 0;

                // Sized from the instance, which gives the same byte count as sizing from the
                // type.
                var inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(queryDesc));

                /* Copy the input params struct to the unmanaged input ptr */
                Marshal.StructureToPtr(queryDesc, inputPtr, false);

                HTTP_SERVICE_CONFIG_URLACL_SET row = new HTTP_SERVICE_CONFIG_URLACL_SET();
                // The first query is made with an empty buffer only to learn the size it needs.
                var returnPtr = Marshal.AllocCoTaskMem(0);
                int returnLength = 0;

                // A reservation that exists answers with ERROR_INSUFFICIENT_BUFFER here, because
                // the buffer has no room.
                hr = HttpQueryServiceConfiguration(
                    IntPtr.Zero,
                    WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                    inputPtr,
                    Marshal.SizeOf(queryDesc),
                    returnPtr,
                    returnLength,
                    out returnLength,
                    IntPtr.Zero);

                // Only this branch can produce details; a success on the zero-length call leaves
                // result null.
                if (WIN32_ErrorCodes.ERROR_INSUFFICIENT_BUFFER == hr)
                {
                    Marshal.FreeCoTaskMem(returnPtr);
                    // The buffer is resized to exactly the length the first call reported.
                    returnPtr = Marshal.AllocCoTaskMem(returnLength);

                    // The same query is repeated into the resized buffer.
                    hr = HttpQueryServiceConfiguration(
                        IntPtr.Zero,
                        WIN32_HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                        inputPtr,
                        Marshal.SizeOf(queryDesc),
                        returnPtr,
                        returnLength,
                        out returnLength,
                        IntPtr.Zero);

                    // If the entry changes between the two calls and the retry fails, the error is
                    // reported and null is returned.
                    if (hr == WIN32_ErrorCodes.ERROR_SUCCESS)
                    {
                        // The record's strings are marshalled to managed strings before the buffer
                        // is freed below.
                        row = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(returnPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                        // The text combines the URL prefix with its security descriptor string
                        // through a resource template.
                        result = string.Format(ResourceStrings.CyrarexUtil_HttpApiWrapper_infoURLReservationDetails, row.KeyDesc.pUrlPrefix, row.ParamDesc.pStringSecurityDescriptor);
                    }
                }
                else if (WIN32_ErrorCodes.ERROR_FILE_NOT_FOUND == hr)
                {
                    /*
                     * If the result is ERROR_FILE_NOT_FOUND, then there is nothing else to see here.
                     * Null is returned in this case.
                    */
                    hr = WIN32_ErrorCodes.ERROR_SUCCESS;

                }

                // ERROR_FILE_NOT_FOUND was already turned into success above, so a missing
                // reservation returns null silently.
                if ((WIN32_ErrorCodes.ERROR_SUCCESS != hr) && (errorReporter != null)) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsuccessfulURLAccess, hr);

                // As elsewhere, these frees are skipped if an exception is thrown earlier in the
                // try. The URL string that StructureToPtr copied is destroyed first.
                Marshal.DestroyStructure(inputPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_QUERY));
                Marshal.FreeCoTaskMem(inputPtr);
                Marshal.FreeCoTaskMem(returnPtr);
            }
            catch (Exception ex)
            {
                // The exception is reported and null is returned through result.
                if (errorReporter != null) errorReporter.DebugReport(ResourceStrings.CyrarexUtil_HttpApiWrapper_msgsUnsucessfulQueryExceptionTemplate, ex.GetType().Name, ex.Message);
            }
            finally
            {
                // Unlike GetReservedURLs, an exception thrown by HttpTerminate here would escape
                // to the caller.
                HttpTerminate(HttpInitFlags.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
            }

            // Null means no details: not found, failed, or an exception.
            return result;
        } // End GetURLReservationDetails

        //
        // P/Invoked methods
        //

        /// <summary>
        /// Initialize http api
        /// </summary>
        /// <param name="version">Data structure that describes the HTTPAPI version</param>
        /// <param name="dFlags">Flags that specify the API functionality to be initialized</param>
        /// <param name="pReserved">Reserved parameter. Must be passed as NULL.</param>
        /// <returns>Win32 status code</returns>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern WIN32_ErrorCodes HttpInitialize(WIN32_HTTPAPI_VERSION version, HttpInitFlags dFlags, IntPtr pReserved);

        
        /// <summary>
        /// Create setter for URL
        /// </summary>
        /// <param name="serviceHandle">Reserved parameter. Must be NULL</param>
        /// <param name="type">A HTTP_SERVICE_CONFIG_URLACL_SET</param>
        /// <param name="pConfigInformation">pointer to configuration record type</param>
        /// <param name="cbConfigInformation">Size of configuration information</param>
        /// <param name="pOverlapped">Reserved parameter. Must be NULL</param>
        /// <returns>Win32 status code</returns>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern WIN32_ErrorCodes HttpSetServiceConfiguration(
            IntPtr serviceHandle,
            WIN32_HTTP_SERVICE_CONFIG_ID type,
            IntPtr pConfigInformation,
            Int32 cbConfigInformation,
            IntPtr pOverlapped);

        /// <summary>
        /// Delete an URL from ACL.
        /// </summary>
        /// <param name="serviceHandle">Reserved parameter. Must be NULL</param>
        /// <param name="type">A HTTP_SERVICE_CONFIG_URLACL_SET</param>
        /// <param name="pConfigInformation">pointer to configuration record type</param>
        /// <param name="cbConfigInformation">Size of configuration information</param>
        /// <param name="pOverlapped">Reserved parameter. Must be NULL</param>
        /// <returns>Win32 status code</returns>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern WIN32_ErrorCodes HttpDeleteServiceConfiguration(
            IntPtr serviceHandle,
            WIN32_HTTP_SERVICE_CONFIG_ID type,
            IntPtr pConfigInformation,
            Int32 cbConfigInformation,
            IntPtr pOverlapped);

        /// <summary>
        /// pReturnLength tells how many bytes are needed when the call reports
        /// ERROR_INSUFFICIENT_BUFFER, which is why the callers make two calls.
        /// </summary>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern WIN32_ErrorCodes HttpQueryServiceConfiguration(IntPtr serviceHandle, WIN32_HTTP_SERVICE_CONFIG_ID configID, IntPtr pInputConfigInfo, Int32 inputConfigInfoLength, IntPtr pOutputConfigInfo, Int32 outputConfigInfoLength, [Optional] out Int32 pReturnLength, IntPtr pOverlapped);

        /// <summary>
        /// Close the http api
        /// </summary>
        /// <param name="dFlags">Initialization flags.</param>
        /// <param name="pReserved">Reserved value. Must be NULL.</param>
        /// <returns>Win32 status code</returns>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern WIN32_ErrorCodes HttpTerminate(HttpInitFlags dFlags, IntPtr pReserved);
    } // End class
} // End namespace
