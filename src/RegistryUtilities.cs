/*
 * Static helpers that read, write, delete, compare and test values under HKEY_LOCAL_MACHINE. Each
 * method opens its subkey through Registry.LocalMachine, logs through Log.TraceMsg or Log.TraceErr
 * and closes the key in a finally block. GetRegValue, DeleteRegValue and the two existence checks
 * log their listed exception types and return null or false, rethrowing any other, while
 * SetRegValue and CheckRegValue rethrow after logging. The existence checks count a
 * SecurityException as an existing key. SetRegValue calls CheckRegKeyExists to choose between
 * opening and creating the key.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace Obrotro.MSILogAnalyzer
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// Read RegValue of type int. Returns object. Cast object to type int.
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static object GetRegValue(string regKey, string keyName)
        {
            // rKey is closed in finally on every path; retVal stays null for a missing key, a
            // missing value or a logged exception.
            RegistryKey rKey = null;
            object retVal = null;

            try
            {
                // Returns null if key or value does not exist (If error, throws ex)
                rKey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rKey != null)
                {
                    Log.TraceMsg("GetRegValue: Key Opened successfully. {0}", regKey);
                    // The stored object comes back as is, e.g. a DWORD as a boxed int and a string
                    // value as a string, so callers must check for null and cast themselves.
                    retVal = rKey.GetValue(keyName);
                    if (retVal == null)
                    {
                        Log.TraceMsg("GetRegValue: GetValue() failed {0} {1}", regKey, keyName);
                    }
                    else
                    {
                        Log.TraceMsg("GetRegValue: Key Name queried successfully {0} {1}", regKey, keyName);
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                Log.TraceErr("GetRegValue failed {0}:  null reference. {1}", regKey, e.Message);
            }
            catch (ArgumentException e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : name is longer than the maximum length allowed (255 characters). {2}", regKey, keyName, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : The user does not have the permissions required to read from the registry key. {2}", regKey, keyName, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value is closed (closed keys cannot be accessed). {2}", regKey, keyName, e.Message);
            }
            catch (System.IO.IOException e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : The RegistryKey that contains the specified value has been marked for deletion. {2}", regKey, keyName, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : The user does not have the necessary registry rights. {2}", regKey, keyName, e.Message);
            }
            catch (Exception e)
            {
                Log.TraceErr("GetRegValue failed {0}: KeyName {1} : Unknown Exception {2}", regKey, keyName, e.Message);
                // Only exceptions outside the listed types propagate; the listed ones are logged
                // and null is returned.
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Sets a RegValue of any RegValueKind type. Ensure value type within object is according to RegValueKind specified.
        /// 
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <param name="regValueKind"></param>
        public static void SetRegValue(string regKey, string keyName, object value, RegistryValueKind regValueKind)
        {
            RegistryKey rKey = null;
            try
            {
                // Existing keys are opened writable and missing ones created along with any
                // missing parent keys. CheckRegKeyExists also returns true when access is denied;
                // if the writable open is then denied too, its SecurityException is logged and
                // rethrown below.
                if (RegistryUtilities.CheckRegKeyExists(regKey))
                {
                    rKey = Registry.LocalMachine.OpenSubKey(regKey, true);
                }
                else
                {
                    rKey = Registry.LocalMachine.CreateSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                // If rKey is null, nothing is written and no exception is raised.
                if (rKey != null)
                {
                    // The runtime type of value must fit regValueKind, e.g. an int for DWord; a
                    // mismatch raises ArgumentException, which is logged and rethrown below.
                    rKey.SetValue(keyName, value, regValueKind);
                    Log.TraceMsg("SetRegValue: Registry value {0} set successfully {1} {2}", value, regKey, keyName);
                }
            }
            catch (ArgumentNullException e)
            {
                Log.TraceErr("SetRegValue failed {0}:  null reference. {1}", regKey, e.Message);
                // Every catch in this method logs and then rethrows, so a failed write always
                // reaches the caller.
                throw;
            }
            catch (ArgumentException e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: name is longer than the maximum length allowed (255 characters) OR The type of value did not match the registry data type specified by valueKind, therefore the data could not be converted properly. {3}", regKey, keyName, value, e.Message);
                throw;
            }
            catch (System.Security.SecurityException e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: The user does not have the permissions required to wtite to the registry key. {3}", regKey, keyName, value, e.Message);
                throw;
            }
            catch (ObjectDisposedException e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed). {3}", regKey, keyName, value, e.Message);
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey is read-only, and cannot be written to. {3}", regKey, keyName, value, e.Message);
                throw;
            }
            catch (System.IO.IOException e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: The RegistryKey that contains the specified value has been marked for deletion OR The RegistryKey object represents a root-level node, and the operating system is Windows 2000, Windows XP, or Windows Server 2003. {3}", regKey, keyName, value, e.Message);
                throw;
            }
            catch (Exception e)
            {
                Log.TraceErr("SetRegValue failed {0}: KeyName {1} : Value {2}: Unknown Exception {3}", regKey, keyName, value, e.Message);
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a RegValue. Returns true on success
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static bool DeleteRegValue(string regKey, string keyName)
        {
            RegistryKey rKey = null;
            // True only after the key opened writable and DeleteValue returned; false for a
            // missing key or a logged exception.
            bool retVal = false;

            try
            {
                rKey = Registry.LocalMachine.OpenSubKey(regKey, true);
                if (rKey != null)
                {
                    // throwOnMissingSubKey = false
                    rKey.DeleteValue(keyName, false);
                    // Since a missing value is not treated as an error, true is also returned when
                    // keyName did not exist.
                    Log.TraceMsg("DeleteRegValue: Deleted {0} keyName:{1} successfully.", regKey, keyName);
                    retVal = true;
                }
            }
            catch (ArgumentNullException e)
            {
                Log.TraceErr("DeleteRegValue failed {0}:  null reference. {1}", regKey, e.Message);
            }
            catch (ArgumentException e)
            {
                Log.TraceErr("DeleteRegValue failed {0}: KeyName {1}: name is longer than the maximum length allowed (255 characters) OR is a null value. {2}", regKey, keyName, e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                Log.TraceErr("DeleteRegValue failed {0}: KeyName {1}: The user does not have the permissions required to access the registry key in the specified mode. {2}", regKey, keyName, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                Log.TraceErr("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey that contains the specified value is closed (closed keys cannot be accessed). {2}", regKey, keyName, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.TraceErr("DeleteRegValue failed {0}: KeyName {1}: The RegistryKey being manipulated is read-only. {2}", regKey, keyName, e.Message);
            }
            catch (Exception e)
            {
                Log.TraceErr("DeleteRegValue failed {0}: KeyName {1}: Unknown Exception {2}", regKey, keyName, e.Message);
                // Unlisted exceptions, IOException among them, are rethrown after logging.
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Check reg value of type int or type String.
        /// If int: ensure int can cast to type (int). Population cast to (int)
        /// If String: Will return true on case insensitive compare.
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="regValue"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool CheckRegValue(string regKey, string regValue, object value)
        {
            RegistryKey rKey = null;

            try
            {
                rKey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rKey != null)
                {
                    // A missing value gives false without any comparison.
                    object temp = rKey.GetValue(regValue, null);
                    if (temp == null)
                    {
                        return false;
                    }

                    Type tempType = temp.GetType();
                    // The int branch unboxes value as int, so passing a long or a string to
                    // compare with a DWORD throws InvalidCastException, which is logged and
                    // rethrown.
                    if (tempType == typeof(int))
                    {
                        return ((int)temp == (int)value);
                    }
                    else if (tempType == typeof(string))
                    {
                        // Ordinal case-insensitive match, e.g. stored "Yes" equals "yes"; a
                        // non-string value throws InvalidCastException and a null value compares
                        // false.
                        return ((String)temp).Equals((string)value, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch (InvalidCastException e)
            {
                Log.TraceErr("CheckRegValue: Type casting error reading registry value.\n{0}", e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Log.TraceErr("CheckRegValue: Error checking reg key, couldn't read registry key.\n{0}", e.ToString());
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }

            // Reached when the key is missing or the stored type is neither int nor string, e.g. a
            // binary or multi-string value.
            return false;
        }

        /// <summary>
        /// Check RegKey existence
        /// </summary>
        /// <param name="regKey"></param>
        /// <returns></returns>
        public static bool CheckRegKeyExists(string regKey)
        {
            RegistryKey rKey = null;
            // False for a missing key and for the logged argument or disposal errors; true when
            // the key opens or when access to it is denied.
            bool bRegKeyExists = false;
            try
            {
                // Returns null if key or value does not exist (If error, throws ex)
                rKey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rKey != null)
                {
                    Log.TraceMsg("CheckRegKeyExists: RegKey {0}: Opened Registry Key successfully.", regKey);
                    bRegKeyExists = true;
                }
            }
            catch (System.Security.SecurityException e)
            {
                // Key exists, but we dont have permissions to access it. Return true
                bRegKeyExists = true;
                Log.TraceErr("CheckRegKeyExists: RegKey {0}: The user does not have the permissions required to access the registry key in the specified mode. {1}", regKey, e.Message);
            }
            catch (ArgumentNullException e)
            {
                Log.TraceErr("CheckRegKeyExists: Null reference. {0}", e.Message);
            }
            catch (ArgumentException e)
            {
                Log.TraceErr("CheckRegKeyExists: RegKey {0}: Name is longer than the maximum length allowed (255 characters). {1}", regKey, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                Log.TraceErr("CheckRegKeyExists: RegKey {0}: The RegistryKey is closed (closed keys cannot be accessed). {1}", regKey, e.Message);
            }
            catch (Exception e)
            {
                Log.TraceErr("CheckRegKeyExists: RegKey {0}: Unknown Exception. Error opening reg key. {1}", regKey, e.ToString());
                // Unlisted exceptions are rethrown, so a caller such as SetRegValue stops instead
                // of going on to create the key.
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }

            return bRegKeyExists;
        }

        /// <summary>
        /// Check reg key and reg value
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="regValue"></param>
        /// <returns></returns>
        public static bool CheckRegKeyRegValueExists(string regKey, string regValue)
        {
            RegistryKey rKey = null;
            // True only when the value exists, or when access to the key is denied, in which case
            // the value itself is never checked.
            bool bRegKeyExists = false;
            try
            {
                // Returns null if key or value does not exist (If error, throws ex)
                rKey = Registry.LocalMachine.OpenSubKey(regKey);
                if (rKey != null)
                {
                    Log.TraceMsg("CheckRegKeyRegValueExists: RegKey {0}: Opened Registry Key successfully.", regKey);
                    // A value with empty data still counts as existing, since GetValue returns an
                    // empty string for it, not null.
                    if (rKey.GetValue(regValue, null) == null)
                    {
                        Log.TraceMsg("CheckRegKeyRegValueExists: RegValue {0}: Does not exist.", regValue);
                    }
                    else
                    {
                        Log.TraceMsg("CheckRegKeyRegValueExists: RegValue {0}: Exists", regValue);
                        bRegKeyExists = true;
                    }
                }
            }
            catch (System.Security.SecurityException e)
            {
                // Key exists, but we dont have permissions to access it. Return true
                bRegKeyExists = true;
                Log.TraceErr("CheckRegKeyRegValueExists: RegKey {0}, RegValue {1}: The user does not have the permissions required to access the registry key in the specified mode. {2}", regKey, regValue, e.Message);
            }
            catch (ArgumentNullException e)
            {
                Log.TraceErr("CheckRegKeyRegValueExists: Null reference. {0}", e.Message);
            }
            catch (ArgumentException e)
            {
                Log.TraceErr("CheckRegKeyRegValueExists: RegKey {0}, RegValue {1}: Name is longer than the maximum length allowed (255 characters). {2}", regKey, regValue, e.Message);
            }
            catch (ObjectDisposedException e)
            {
                Log.TraceErr("CheckRegKeyRegValueExists: RegKey {0}, RegValue {1}: The RegistryKey is closed (closed keys cannot be accessed). {2}", regKey, regValue, e.Message);
            }
            catch (Exception e)
            {
                Log.TraceErr("CheckRegKeyRegValueExists: RegKey {0}, RegValue {1}: Unknown Exception. Error opening reg key. {2}", regKey, regValue, e.ToString());
                // Unlisted exceptions are rethrown after logging.
                throw;
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Close();
                }
            }

            return bRegKeyExists;
        }
    }
}
