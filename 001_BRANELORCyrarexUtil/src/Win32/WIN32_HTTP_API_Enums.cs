/*
 * Defines the HTTP Server API service configuration identifiers and query types as int-backed
 * enums, so their values line up with the native integer parameters.
 */
namespace BRANELOR.Cyrarex.Util.Win32
{
  #region enums
  public enum WIN32_HTTP_SERVICE_CONFIG_ID : int
  {
    HttpServiceConfigIPListenList = 0,
    HttpServiceConfigSSLCertInfo = 0x00000001,
    HttpServiceConfigUrlAclInfo = 0x00000002,
    HttpServiceConfigTimeout = 0x00000003,
    HttpServiceConfigCache = 0x00000004,
    HttpServiceConfigSslSniCertInfo = 0x00000005,
    HttpServiceConfigMax = 0x00000006
  }

  /// <summary>
  /// HTTP_SERVICE_CONFIG_QUERY_TYPE
  /// </summary>
  public enum WIN32_HTTP_SERVICE_CONFIG_QUERY_TYPE : int
  {
    HttpServiceConfigQueryExact = 0,
    /// <summary>
    /// Next walks entries one at a time by index, while Exact looks up a single entry by key.
    /// </summary>
    HttpServiceConfigQueryNext = 0x00000001,
    HttpServiceConfigQueryMax = 0x00000002
  }
  #endregion

}
