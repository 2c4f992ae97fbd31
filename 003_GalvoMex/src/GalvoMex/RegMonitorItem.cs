/*
 * Watches one registry key for changes and reports them through a ManualResetEvent. Init opens the
 * key and registers an asynchronous notification covering the whole subtree, which signals
 * EventNotify. The caller waits on that event, then calls Reset, which clears it and registers
 * again, because each registration signals only once. The key handle in _openKeyPtr is shared by
 * these calls and kept across re-registrations, and Stop and Dispose close it. Failures from the
 * native calls go to ExceptionHandler.HandleException instead of propagating.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace GalvoMex {
    internal class RegMonitorItem : IDisposable {
        private const int KEY_QUERY_VALUE = 1;
        private const int KEY_NOTIFY = 16;
        /// <summary>
        /// OpenRegKey combines these as 131072 | 1 | 16 = 131089. It then adds the 64-bit or 32-bit
        /// view flag when Subject.View asks for one.
        /// </summary>
        private const int STANDARD_RIGHTS_READ = 131072;
        private const int KEY_WOW64_64KEY = 256;
        private const int KEY_WOW64_32KEY = 512;

        /// <summary>
        /// Zero means no key is open, and Init, Reset and OpenRegKey all branch on that.
        /// </summary>
        private IntPtr _openKeyPtr = IntPtr.Zero;
        /// <summary>
        /// These are the predefined hive handles. The unchecked Int32 cast lets the high-bit values
        /// fit an int, and the IntPtr is built from that signed int.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((Int32)0x80000000));
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((Int32)0x80000001));
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((Int32)0x80000002));
        private static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((Int32)0x80000003));
        private static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((Int32)0x80000004));
        private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((Int32)0x80000005));
        private static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((Int32)0x80000006));

        /// <summary>
        /// Starts unsignaled. Its raw handle is passed to RegNotifyChangeKeyValue, so the event
        /// must stay alive while a registration is pending.
        /// </summary>
        private ManualResetEvent _eventNotify = new ManualResetEvent(false);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        public RegMonitorItem(RegistryLocation subject, RegChangeNotifyFilter filter) {

            if (subject == null) throw new ArgumentNullException("subject");
            Subject = subject;
            Filter = filter;

        }

        public ManualResetEvent EventNotify {
            get { return _eventNotify; }
        }

        public RegChangeNotifyFilter Filter { get; set; }

        public RegistryLocation Subject { get; private set; }

        public void Reset() {
            // only start the watching if the registry key is opened correctly
            if (!_eventNotify.WaitOne(0)) return;

            _eventNotify.Reset();
            // Watching restarts only while the key handle is open. After Stop, Reset still clears
            // the event but starts no new watch.
            if (_openKeyPtr != System.IntPtr.Zero) {
                StartWatching();
            }
        }

        private void StartWatching() {
            try {
                if (!OpenRegKey()) return;
                // bWatchSubtree set to true also reports changes under child keys. fAsynchronous
                // set to true makes the call return at once and signal the event later.
                int retResult = RegNotifyChangeKeyValue(_openKeyPtr, true, Filter, _eventNotify.SafeWaitHandle. DangerousGetHandle(), true);
                if (retResult != 0) {
                    throw new System.ComponentModel.Win32Exception(retResult);
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
        }

        public void Init() {
            // only need to start it once, not every time through the loop
            if (_openKeyPtr == System.IntPtr.Zero) {
                StartWatching();
            }
        }

        public void Stop() {
            CloseRegKey();
        }


        private bool OpenRegKey() {
            RegistryView regview = RegistryView.Default;
            bool ret = false;

            try {
                int access = STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_NOTIFY;

                regview = Subject.View;
                if (regview == RegistryView.Registry64) access |= KEY_WOW64_64KEY;
                else if (regview == RegistryView.Registry32) access |= KEY_WOW64_32KEY;

                IntPtr openKeyTemp;
                int RetVal = RegOpenKeyEx(GetPtrToHive(Subject.Hive), Subject.Key, 0, access, out openKeyTemp);
                // A failed open also closes any key already held, leaving _openKeyPtr at zero.
                // Later Reset calls then stop re-arming until Init runs again.
                if (RetVal != 0) {
                    CloseRegKey();
                    ret = false;
                }
                else {
                    // Every later successful open, such as each re-arm from Reset, keeps the first
                    // handle and closes the new one. Only one handle is ever held.
                    if (_openKeyPtr == System.IntPtr.Zero) {
                        _openKeyPtr = openKeyTemp;
                    }
                    else {
                        RegCloseKey(openKeyTemp);
                        openKeyTemp = System.IntPtr.Zero;
                    }
                    ret = true;
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }

            // Stays false if an exception was caught before the success branch ran.
            return ret;
        }

        private bool CloseRegKey() {

            bool result = false;
            try {
                if (_openKeyPtr != System.IntPtr.Zero) {
                    RegCloseKey(_openKeyPtr);
                    _openKeyPtr = System.IntPtr.Zero;
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Maps a RegistryHive to its predefined handle. A value not listed returns IntPtr.Zero,
        /// which makes RegOpenKeyEx fail and OpenRegKey return false.
        /// </summary>
        private IntPtr GetPtrToHive(RegistryHive hive) {
            IntPtr HIVE = IntPtr.Zero;
            try {
                switch (hive) {
                    case RegistryHive.ClassesRoot:
                        HIVE = HKEY_CLASSES_ROOT;
                        break;
                    case RegistryHive.CurrentConfig:
                        HIVE = HKEY_CURRENT_CONFIG;
                        break;
                    case RegistryHive.CurrentUser:
                        HIVE = HKEY_CURRENT_USER;
                        break;
                    case RegistryHive.DynData:
                        HIVE = HKEY_DYN_DATA;
                        break;
                    case RegistryHive.LocalMachine:
                        HIVE = HKEY_LOCAL_MACHINE;
                        break;
                    case RegistryHive.PerformanceData:
                        HIVE = HKEY_PERFORMANCE_DATA;
                        break;
                    case RegistryHive.Users:
                        HIVE = HKEY_USERS;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex);
            }
            return HIVE;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the key handle in the same way as Stop.
        /// </summary>
        public void Dispose() {
            CloseRegKey();
        }

        #endregion
    }
}
