/*
 * Wraps the Windows registry for code that may run against either the device registry exported by
 * coredll.dll or the desktop one in Advapi32.dll. It chooses between the two sets of P/Invoke
 * declarations by the flag given to the constructor. Each method that calls the registry directly
 * branches on that flag, so both paths must be changed together. Reads go through GetValue, which
 * opens the key, sizes and fills a byte buffer and closes the key, and GetString and GetInt then
 * decode those bytes. Writes create or open the key before setting a REG_SZ or REG_DWORD value,
 * and the handle OpenKey returns is what the enumeration methods take and what CloseKey releases.
 */
namespace LorvoRa
{
  #region Using Directives

  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Windows.Forms;

  #endregion
  //==============================================================================
  //==============================================================================
  public class BaseRegistry
  //==============================================================================
  //==============================================================================
  {
    // registry constants
    public const UInt32 HKEY_CLASSES_ROOT = 0x80000000;
    /// <summary>
    /// Predefined root keys carry their Win32 handle values and are passed as rootKey to the
    /// methods below.
    /// </summary>
    public const UInt32 HKEY_CURRENT_CONFIG = 0x80000005;
    public const UInt32 HKEY_CURRENT_USER = 0x80000001;
    public const UInt32 CurrentUser = HKEY_CURRENT_USER; // the name callers use
    public const UInt32 HKEY_DYN_DATA = 0x80000006;
    public const UInt32 HKEY_LOCAL_MACHINE = 0x80000002;
    public const UInt32 HKEY_PERFORMANCE_DATA = 0x80000004;
    public const UInt32 HKEY_USERS = 0x80000003;
    /// <summary>
    /// Access masks for the samDesired argument; KEY_READ and KEY_EXECUTE share a value, as in the
    /// Win32 headers.
    /// </summary>
    public const UInt32 KEY_ALL_ACCESS = 0xF003F;
    public const UInt32 KEY_CREATE_LINK = 0x20;
    public const UInt32 KEY_CREATE_SUB_KEY = 0x4;
    public const UInt32 KEY_ENUMERATE_SUB_KEYS = 0x8;
    public const UInt32 KEY_EXECUTE = 0x20019;
    public const UInt32 KEY_NOTIFY = 0x10;
    public const UInt32 KEY_QUERY_VALUE = 0x1;
    public const UInt32 KEY_READ = 0x20019;
    public const UInt32 KEY_SET_VALUE = 0x2;
    public const UInt32 KEY_WRITE = 0x20006;
    /// <summary>
    /// Value type codes sent as dwType: SetString writes REG_SZ and SetInt writes REG_DWORD.
    /// </summary>
    public const uint REG_BINARY = 3;
    public const uint REG_DWORD = 4;
    public const uint REG_SZ = 1;
    /// <summary>
    /// Dispositions reported by RegCreateKeyEx, which SetString and SetInt check before writing.
    /// </summary>
    public const uint REG_CREATED_NEW_KEY = 1;
    public const uint REG_OPENED_EXISTING_KEY = 2;
    public const uint ERROR_SUCCESS = 0;

    /// <summary>
    /// These coredll.dll imports serve the path taken when the constructor flag is false.
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegCreateKeyEx(IntPtr hKey, string lpSubKey,
      int reserved, StringBuilder keyClass, int ulOptions, int samDesired,
      IntPtr securityAttributes, ref IntPtr phkResult, ref uint disposition);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegDeleteKey(IntPtr hKey, string subKeyName);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, Int32 ulOptions, Int32 samDesired, ref IntPtr phkResult);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegCloseKey(IntPtr hKey);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegQueryValueEx(IntPtr hKey, string lpValueName,
      int lpReserved, out Int32 lpType, byte[] lpData, ref int lpcbData);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegSetValueEx(IntPtr hKey, string lpValueName, uint Reserved,
      uint dwType, byte[] lpData, uint cbData);

    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int RegDeleteValue(IntPtr hKey, string valueName);


    /// <summary>
    /// EntryPoint binds these Full-prefixed names to the same Advapi32.dll functions, keeping them
    /// distinct from the coredll imports; they serve the path taken when the flag is true.
    /// </summary>
    [DllImport("Advapi32.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
    public static extern int FullRegCreateKeyEx(IntPtr hKey, string lpSubKey,
      int reserved, StringBuilder keyClass, int ulOptions, int samDesired,
      IntPtr securityAttributes, ref IntPtr phkResult, ref uint disposition);

    [DllImport("Advapi32.dll", EntryPoint = "RegDeleteKey", SetLastError = true)]
    public static extern int FullRegDeleteKey(IntPtr hKey, string subKeyName);

    [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
    public static extern int FullRegOpenKeyEx(IntPtr hKey, string lpSubKey, Int32 ulOptions, Int32 samDesired, ref IntPtr phkResult);

    [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
    public static extern int FullRegCloseKey(IntPtr hKey);

    [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
    public static extern int FullRegQueryValueEx(IntPtr hKey, string lpValueName,
      int lpReserved, out Int32 lpType, byte[] lpData, ref int lpcbData);

    [DllImport("Advapi32.dll", EntryPoint = "RegSetValueEx", SetLastError = true)]
    public static extern int FullRegSetValueEx(IntPtr hKey, string lpValueName, uint Reserved,
      uint dwType, byte[] lpData, uint cbData);

    [DllImport("Advapi32.dll", EntryPoint = "RegDeleteValue", SetLastError = true)]
    public static extern int FullRegDeleteValue(IntPtr hKey, string valueName);

    [DllImport("Advapi32.dll", EntryPoint = "RegEnumKeyEx", SetLastError = true)]
    public static extern int FullRegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcName, int lpReserved, int lpClass, int lpcbClass, int lpftLastWriteTime);

    /// <summary>
    /// The enumeration imports carry no SetLastError, so callers here rely only on the returned
    /// code and not on Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("coredll.dll")]
    public static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcName, int lpReserved, int lpClass, int lpcbClass, int lpftLastWriteTime);

    /// <summary>
    /// lpData is a single byte passed by value and lpcbData an int, so these imports are called
    /// with zero for both, asking for the value name and type without the data.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegEnumValue")]
    public static extern int FullRegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName, int lpReserved, ref int lpType, byte lpData, int lpcbData);

    [DllImport("coredll.dll")]
    public static extern int RegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName, int lpReserved, ref int lpType, Byte lpData, int lpcbData);

    /// <summary>
    /// Set once in the constructor: true routes registry calls to Advapi32.dll, and false routes
    /// them to coredll.dll.
    /// </summary>
    private bool _fullFramework;
    /// <summary>
    /// Access mask that OpenKey and GetValue pass to RegOpenKeyEx on the Advapi32 path only; the
    /// coredll path passes 0, and DeleteValue, SetString and SetInt ask for KEY_ALL_ACCESS whatever
    /// this holds.
    /// </summary>
    private int _access;

    //==============================================================================
    public BaseRegistry(bool fullFramework)
    //==============================================================================
    {
      _fullFramework = fullFramework;
      // Defaults to full access until ACCESS is set, for example to KEY_READ (0x20019) for a key
      // the process may only read.
      _access = (int)BaseRegistry.KEY_ALL_ACCESS;
    }

    //==============================================================================
    //==============================================================================
    #region Public Properties
    //==============================================================================
    public int ACCESS
    //==============================================================================
    {
      // Write-only; the new mask applies to later OpenKey and GetValue calls on this instance.
      set
      {
        _access = value;
      }
    }
    #endregion

    //==============================================================================
    public uint OpenKey(uint rootKey, string keyName)
    //==============================================================================
    {
      IntPtr key = IntPtr.Zero;
      int ret = -1;
      // The root is cast through int, so HKEY_LOCAL_MACHINE, 0x80000002, becomes -2147483646 and
      // is sign-extended into the IntPtr, which is the form the native API expects for predefined
      // keys.
      if (_fullFramework)
        ret = FullRegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, _access, ref key);
      else
        ret = RegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, 0, ref key);
      // On success the caller owns the handle and must release it with CloseKey; 0 signals
      // failure.
      if (ret == ERROR_SUCCESS)
        return (uint)key.ToInt64();
      return 0;
    }

    //==============================================================================
    public void CloseKey(uint hKey)
    //==============================================================================
    {
      // A zero handle, as OpenKey returns on failure, is skipped, so callers can close without
      // checking first.
      if (hKey != 0)
      {
        if (_fullFramework)
          FullRegCloseKey((IntPtr)(int)hKey);
        else
          RegCloseKey((IntPtr)(int)hKey);
      }
    }

    //==============================================================================
    public int DeleteKey(uint hKey, string subKeyName)
    //==============================================================================
    {
      // Returns the native code unchanged, 0 on success; hKey may be a predefined root or a handle
      // from OpenKey.
      if (_fullFramework)
        return FullRegDeleteKey((IntPtr)(int)hKey, subKeyName);
      else
        return RegDeleteKey((IntPtr)(int)hKey, subKeyName);
    }
    //==============================================================================
    public string GetString(uint rootKey, string keyName, string valueName)
    //==============================================================================
    {
      string str = "";
      // Any failure, including a missing key or value, leaves the empty string as the result.
      try
      {
        byte[] retByteArr = GetValue(rootKey, keyName, valueName);
        if (retByteArr != null)
        {
          // On the Advapi32 path each stored byte becomes one character, which matches the ASCII
          // bytes that SetString writes there; the coredll path stores UTF-16 at two bytes per
          // character.
          if (_fullFramework)
          {
            for (int i = 0; i < retByteArr.Length; i++)
              str += ((char)retByteArr[i]).ToString();
          }
          else
            str = System.Text.Encoding.Unicode.GetString(retByteArr, 0, retByteArr.Length);
        }
      }
      catch
      {
      }
      // A stored terminating NUL decodes to '\0' and is stripped here; for example, 61 00 62 00 00
      // 00 read on the coredll path becomes "ab\0" and then "ab".
      return str.Trim(new char[] { '\0' });
    }

    //==============================================================================
    public int GetInt(uint rootKey, string keyName, string valueName)
    //==============================================================================
    {
      // -1 is returned when the key or value is missing, or when fewer than four bytes come back
      // and ToInt32 throws; bytes after the first four are ignored.
      int retVal = -1;
      try
      {
        byte[] retByteArr = GetValue(rootKey, keyName, valueName);
        if (retByteArr != null)
          retVal = BitConverter.ToInt32(retByteArr, 0);
      }
      catch
      {
      }
      return retVal;
    }

    //==============================================================================
    public byte[] GetValue(uint rootKey, string keyName, string valueName)
    //==============================================================================
    {
      byte[] retByteArr = null;
      IntPtr key = IntPtr.Zero;
      int ret = -1;
      try
      {
        if (_fullFramework)
          ret = FullRegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, _access, ref key);
        else
          ret = RegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, 0, ref key);
        // key stays IntPtr.Zero when the open fails, so the finally block closes nothing in that
        // case.
        if (ret == ERROR_SUCCESS)
        {
          //get arr size
          int type, arrSize = 0;
          // The first query passes a null buffer, so the native call only reports the value's size
          // in arrSize; the second call fills a buffer of exactly that size.
          if (_fullFramework)
            FullRegQueryValueEx(key, valueName, 0, out type, null, ref arrSize);
          else
            RegQueryValueEx(key, valueName, 0, out type, null, ref arrSize);
          // A missing value leaves arrSize at 0, and so does a value stored with no data; both
          // return null.
          if (arrSize != 0)
          {
            retByteArr = new byte[arrSize];
            if (_fullFramework)
              FullRegQueryValueEx(key, valueName, 0, out type, retByteArr, ref arrSize);
            else
              RegQueryValueEx(key, valueName, 0, out type, retByteArr, ref arrSize);
          }
        }
      }
      finally
      {
        // The finally block closes the key on every path, including exceptions thrown after the
        // open.
        if (key != IntPtr.Zero)
        {
          if (_fullFramework)
            FullRegCloseKey(key);
          else
            RegCloseKey(key);
        }
      }
      return retByteArr;
    }

    //==============================================================================
    public int DeleteValue(uint rootKey, string keyName, string valueName)
    //==============================================================================
    {
      IntPtr key = IntPtr.Zero;
      int ret = -1;
      try
      {
        // Opens with KEY_ALL_ACCESS whatever ACCESS holds, so the Advapi32 handle has the rights
        // the delete needs.
        if (_fullFramework)
          ret = FullRegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, (int)KEY_ALL_ACCESS, ref key);
        else
          ret = RegOpenKeyEx((IntPtr)(int)rootKey, keyName, 0, 0, ref key);
        if (ret == ERROR_SUCCESS)
        {
          if (_fullFramework)
            return FullRegDeleteValue(key, valueName);
          else
            return RegDeleteValue(key, valueName);
        }
        // Returns the open error when the key cannot be opened, otherwise the delete result; the
        // finally block closes the key after either return.
        return ret;
      }
      finally
      {
        if (key != IntPtr.Zero)
        {
          if (_fullFramework)
            FullRegCloseKey(key);
          else
            RegCloseKey(key);
        }
      }
    }

    //==============================================================================
    public void SetString(uint rootKey, string keyName, string valueName, string val)
    //==============================================================================
    {
      IntPtr key = IntPtr.Zero;
      uint disp = 0;
      int ret = -1;
      try
      {
        // RegCreateKeyEx opens the key if it exists or creates it, along with any missing keys on
        // its path, and reports which through disp.
        if (_fullFramework)
          ret = FullRegCreateKeyEx((IntPtr)(int)rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, IntPtr.Zero, ref key, ref disp);
        else
          ret = RegCreateKeyEx((IntPtr)(int)rootKey, keyName, 0, null, 0, 0, IntPtr.Zero, ref key, ref disp);
        if (ret == ERROR_SUCCESS)
        {
          // Only the two known dispositions proceed to the write.
          if (disp == REG_CREATED_NEW_KEY || disp == REG_OPENED_EXISTING_KEY)
          {
            byte[] retByteArr;
            // ASCII turns any character outside 0–127 into '?', while the coredll path keeps the
            // text as UTF-16; no NUL is appended, so "ab" is written as 2 bytes or 4 bytes
            // respectively.
            if (_fullFramework)
              retByteArr = Encoding.ASCII.GetBytes(val);
            else
              retByteArr = Encoding.Unicode.GetBytes(val);
            if (_fullFramework)
              ret = FullRegSetValueEx(key, valueName, 0, REG_SZ, retByteArr, (uint)retByteArr.Length);
            else
              ret = RegSetValueEx(key, valueName, 0, REG_SZ, retByteArr, (uint)retByteArr.Length);
          }
        }
      }
      finally
      {
        if (key != IntPtr.Zero)
        {
          if (_fullFramework)
            FullRegCloseKey(key);
          else
            RegCloseKey(key);
        }
      }
    }

    //==============================================================================
    public void SetInt(uint rootKey, string keyName, string valueName, int val)
    //==============================================================================
    {
      IntPtr key = IntPtr.Zero;
      uint disp = 0;
      int ret = -1;
      try
      {
        // This is the same create-or-open step as SetString, again with full access on the
        // Advapi32 path.
        if (_fullFramework)
          ret = FullRegCreateKeyEx((IntPtr)(int)rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, IntPtr.Zero, ref key, ref disp);
        else
          ret = RegCreateKeyEx((IntPtr)(int)rootKey, keyName, 0, null, 0, 0, IntPtr.Zero, ref key, ref disp);
        if (ret == ERROR_SUCCESS)
        {
          if (disp == REG_CREATED_NEW_KEY || disp == REG_OPENED_EXISTING_KEY)
          {
            // BitConverter gives the four bytes in machine order, which on little-endian hardware
            // matches REG_DWORD; 258 becomes 02 01 00 00, and GetInt decodes it back the same way.
            byte[] retByteArr = BitConverter.GetBytes(val);
            if (_fullFramework)
              ret = FullRegSetValueEx(key, valueName, 0, REG_DWORD, retByteArr, (uint)retByteArr.Length);
            else
              ret = RegSetValueEx(key, valueName, 0, REG_DWORD, retByteArr, (uint)retByteArr.Length);
          }
        }
      }
      finally
      {
        if (key != IntPtr.Zero)
        {
          if (_fullFramework)
            FullRegCloseKey(key);
          else
            RegCloseKey(key);
        }
      }
    }

    //==============================================================================
    public ArrayList GetSubKeyValueNames(int key)
    //==============================================================================
    {
      // key is a handle the caller has already opened, such as an OpenKey result cast to int, and
      // this method neither opens nor closes it.
      int index = 0;
      StringBuilder sb = new StringBuilder(256);
      int size = 256;
      Int32 retVal = 0;
      int type = 0;

      ArrayList arrList = new ArrayList();

      do
      {
        if (_fullFramework)
          retVal = FullRegEnumValue((IntPtr)key, index, sb, ref size, 0, ref type, 0, 0);
        else
          retVal = RegEnumValue((IntPtr)key, index, sb, ref size, 0, ref type, 0, 0);
        // Any nonzero code ends the loop: normally the no-more-items code after the last value,
        // but also a name too long for the 256-character buffer, which ends the list at that
        // index.
        if (retVal == 0) // SUCCESS
        {
          index++;
          arrList.Add(sb.ToString());
          // size is in-out, because the call overwrites it with the name's length, so it is reset
          // to the buffer capacity before the next index.
          size = 256;
        }
      } while (retVal == 0);
      return arrList;
    }

    //==============================================================================
    public ArrayList GetSubKeyNames(int key)
    //==============================================================================
    {
      // Mirrors GetSubKeyValueNames for subkey names, with the same caller-owned handle, the same
      // 256-character buffer and the same reset of size after each success.
      int index = 0;
      int size = 256;
      StringBuilder sb = new StringBuilder(256);
      Int32 retVal = 0;

      ArrayList arrList = new ArrayList();

      do
      {
        if (_fullFramework)
          retVal = FullRegEnumKeyEx((IntPtr)key, index, sb, ref size, 0, 0, 0, 0);
        else
          retVal = RegEnumKeyEx((IntPtr)key, index, sb, ref size, 0, 0, 0, 0);
        if (retVal == 0) // SUCCESS
        {
          index++;
          size = 256;
          // Names are collected in enumeration index order, and a key with no subkeys yields an
          // empty list.
          arrList.Add(sb.ToString());
        }
      } while (retVal == 0);
      return arrList;
    }
  }
}
