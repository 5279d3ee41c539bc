namespace BRANELOR.Cyrarex.Util.Win32
{
  /// <summary>
  /// Maps scan codes to virtual-key codes and vice versa
  /// </summary>
  public enum WIN32_MapType
  {
    /// <summary>
    /// 	uCode is a virtual-key code and is translated into a scan code. If it is a virtual-key code that does not distinguish between left- and right-hand keys, 
    ///   the left-hand scan code is returned. If there is no translation, the function returns 0.
    /// </summary>
    MAPVK_VK_TO_VSC = 0,
    /// <summary>
    /// uCode is a scan code and is translated into a virtual-key code that does not distinguish between left- and right-hand keys. 
    ///   If there is no translation, the function returns 0.
    /// </summary>
    MAPVK_VSC_TO_VK = MAPVK_VK_TO_VSC + 1,
    /// <summary>
    /// uCode is a virtual-key code and is translated into an unshifted character value in the low order word of the return value. 
    ///   Dead keys (diacritics) are indicated by setting the top bit of the return value. 
    ///   If there is no translation, the function returns 0.
    /// </summary>
    MAPVK_VK_TO_CHAR = MAPVK_VSC_TO_VK + 1,
    /// <summary>
    /// uCode is a scan code and is translated into a virtual-key code that distinguishes between left- and right-hand keys. 
    ///   If there is no translation, the function returns 0.
    /// </summary>
    MAPVK_VSC_TO_VK_EX = MAPVK_VK_TO_CHAR + 1
  }
}
