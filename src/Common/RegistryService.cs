/*
 * Reads, writes and deletes string registry values in two hives. The first is the hive of the user
 * logged on at the physical console, found by SID under HKEY_USERS; the second is the process
 * user's HKEY_CURRENT_USER. The SID comes from WTS session queries and is cached in the singleton.
 * Writes and deletes touch both hives, while reads try the console user's hive first and fall back
 * to the second. Failures inside the try blocks are discarded, so callers see empty or null
 * results rather than exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Microsoft.Win32;

namespace ezCapture.Common
{
    public class RegistryService
    {
        [DllImport("wtsapi32.dll")]
        static extern IntPtr WTSOpenServer(string pServerName);

        [DllImport("wtsapi32.dll")]
        static extern void WTSCloseServer(IntPtr hServer);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSQuerySessionInformation(
            IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass,
            out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        enum WTS_INFO_CLASS
        {
            WTSUserName = 5,
            WTSDomainName = 7,
        }

        string sid = "";

        private static readonly Lazy<RegistryService> instance = new Lazy<RegistryService>(() => new RegistryService());

        public static RegistryService Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// While sid is null or empty, every call retries the lookup. Exceptions from the lookup
        /// are discarded, so callers may get null or empty and the HKEY_USERS attempts then fail
        /// into their catch blocks.
        /// </summary>
        private string GetSid()
        {
            if (string.IsNullOrEmpty(sid))
            {
                try
                {
                    sid = GetLoggedInUserSid();
                }
                catch (Exception)
                {

                }
            }

            return sid;
        }

        /// <summary>
        /// CreateSubKey opens path or creates each missing level of it. When the process runs as
        /// the console user, both roots are the same hive, so the second write repeats the first.
        /// </summary>
        public void CreateRegistry(string path, string key, string value)
        {
            try
            {

                using RegistryKey rootKey = Registry.Users.OpenSubKey(GetSid(), true);
                using RegistryKey chkKey = rootKey.CreateSubKey(path);
                chkKey.SetValue(key, value);
                Registry.Users.Close();

            } catch
            { }

            try
            {
                RegistryKey rootKey = Registry.CurrentUser;
                using RegistryKey chkKey = rootKey.CreateSubKey(path);
                chkKey.SetValue(key, value);

                rootKey.Close();
            } catch (Exception)
            { }
        }

        public void DeleteRegistry(string path, string key)
        {
            try
            {

                using RegistryKey rootKey = Registry.Users.OpenSubKey(GetSid(), true);
                using RegistryKey chkKey = rootKey.OpenSubKey(path, true);

                // Checking first avoids an exception from deleting a value that does not exist.
                if (chkKey.GetValue(key) != null)
                {
                    chkKey.DeleteValue(key);
                }
            }
            catch (Exception)
            { }

            Registry.Users.Close();

            // The current user's hive is cleared too, since CreateRegistry writes both and
            // ReadRegistry falls back to it.
            try
            {
                using RegistryKey chkKey = Registry.CurrentUser.OpenSubKey(path, true);
                // Passing false makes a missing value a no-op; a missing key leaves chkKey null,
                // and the call throws into the empty catch.
                chkKey.DeleteValue(key, false);
            }
            catch (Exception)
            { }
        }

        public string ReadRegistry(string path, string key)
        {
            string val = "";

            try
            {
                using RegistryKey rootKey = Registry.Users.OpenSubKey(GetSid(), true);
                using RegistryKey chkKey = rootKey.OpenSubKey(path, true);
                // A value missing from an existing key yields null here, while an exception before
                // this assignment leaves val as "". When both hives fail, the method returns null
                // or an empty string depending on which step failed.
                val = chkKey.GetValue(key)?.ToString();
            } catch
            {

            }

            Registry.Users.Close();

            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }

            try
            {
                RegistryKey rootKey = Registry.CurrentUser;

                using RegistryKey chkKey = rootKey.OpenSubKey(path, true);
                val = chkKey.GetValue(key)?.ToString();
            } catch
            {

            }

            Registry.CurrentUser.Close();

            return val;
        }

        public static string GetLoggedInUserSid()
        {
            IntPtr buffer = IntPtr.Zero;
            uint bytesReturned;

            // Gives the session attached to the physical console, which can differ from this
            // process's own session, for example when it runs as a service.
            int consoleSessionId = WTSGetActiveConsoleSessionId();


            // IntPtr.Zero is the current-server handle for the local machine, so no WTSOpenServer
            // call is needed.
            if (WTSQuerySessionInformation(IntPtr.Zero, consoleSessionId, WTS_INFO_CLASS.WTSUserName, out buffer, out bytesReturned))
            {
                // The imports use the default ANSI character set, so the ANSI entry point fills
                // the buffer and it is read as ANSI, then freed right after copying.
                string username = Marshal.PtrToStringAnsi(buffer);
                WTSFreeMemory(buffer);

                // Pairs the console user's name with the console session's own domain, falling back
                // to this process's domain; Translate throws when the account cannot be resolved.
                string domain = Environment.UserDomainName;
                if (WTSQuerySessionInformation(IntPtr.Zero, consoleSessionId, WTS_INFO_CLASS.WTSDomainName, out IntPtr domainBuffer, out _))
                {
                    domain = Marshal.PtrToStringAnsi(domainBuffer);
                    WTSFreeMemory(domainBuffer);
                }
                var account = new NTAccount(domain, username);
                var sid = account.Translate(typeof(SecurityIdentifier));
                return sid.ToString();
            }

            // A failed user-name query returns null, which GetSid treats as not cached.
            return null;
        }
    }
}
