using System;
using System.Runtime.InteropServices;

namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Flags for HttpInitialize and HttpTerminate
  /// </summary>
  [Flags]
  public enum HttpInitFlags : uint
  {
    HTTP_INITIALIZE_SERVER = 0x00000001,
    HTTP_INITIALIZE_CONFIG = 0x00000002
  }

  /// <summary>
  /// HTTP_SERVICE_CONFIG_URLACL_KEY: the URL prefix of a reservation
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct HTTP_SERVICE_CONFIG_URLACL_KEY
  {
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pUrlPrefix;

    public HTTP_SERVICE_CONFIG_URLACL_KEY(string urlPrefix)
    {
      pUrlPrefix = urlPrefix;
    }
  }

  /// <summary>
  /// HTTP_SERVICE_CONFIG_URLACL_PARAM: the security descriptor (SDDL) of a reservation
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct HTTP_SERVICE_CONFIG_URLACL_PARAM
  {
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pStringSecurityDescriptor;

    public HTTP_SERVICE_CONFIG_URLACL_PARAM(string securityDescriptor)
    {
      pStringSecurityDescriptor = securityDescriptor;
    }
  }

  /// <summary>
  /// HTTP_SERVICE_CONFIG_URLACL_SET: one reservation record
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct HTTP_SERVICE_CONFIG_URLACL_SET
  {
    public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
    public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
  }

  /// <summary>
  /// HTTP_SERVICE_CONFIG_URLACL_QUERY: selects reservations by key or by index (dwToken)
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct HTTP_SERVICE_CONFIG_URLACL_QUERY
  {
    public WIN32_HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
    public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
    public uint dwToken;
  }
}
