/*
 * Static helpers for the host: privilege and processor checks, assembly file versions, stream
 * copying, https address validation, exception printing and machine identifiers. The processor
 * architecture is queried through GetNativeSystemInfo and cached in _architecture, with Unknown
 * marking an empty cache. The two identifier readers, one using WMI through GetWmiObjectProperties
 * and one using the registry, share the InvalidGuids list and turn any failure into null rather
 * than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Obrotro.MSILogAnalyzer
{
    internal static class CommonUtils
    {
        /// <summary>
        /// Values match the wProcessorArchitecture codes that GetNativeSystemInfo reports, so the
        /// raw field can be cast directly. Unknown also serves as the not-yet-read marker for the
        /// cache.
        /// </summary>
        internal enum ProcessorArchitecture : int
        {
            x86 = 0,
            IA64 = 6,
            x64 = 9,
            Unknown = 0xFFFF,
        }

        /// <summary>
        /// Tests the current Windows identity for the built-in Administrators role; under UAC, a
        /// non-elevated process gets false.
        /// </summary>
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Looks for the assembly's folder joined with its name plus the extension, so a Tool
        /// assembly gives Tool.EXE beside it, and returns that file's version. A null assembly, a
        /// missing file or a file without a version string gives "0.0".
        /// </summary>
        public static string GetAssemblyFileVersion(Assembly assembly, string fileExtension = ".EXE")
        {
            string exeFileVersion = null;
            string exePath = GetExePath(assembly);
            string assemblyName = GetAssemblyName(assembly);

            if (!string.IsNullOrEmpty(exePath) && !string.IsNullOrEmpty(assemblyName))
            {
                string exeFilePath = Path.Combine(exePath, assemblyName + fileExtension);
                if (File.Exists(exeFilePath))
                {
                    try
                    {
                        exeFileVersion = FileVersionInfo.GetVersionInfo(exeFilePath).FileVersion;
                    }
                    catch (FileNotFoundException)
                    {
                        // ignore it
                        exeFileVersion = null;
                    }
                }
            }

            return exeFileVersion ?? "0.0";
        }

        /// <summary>
        /// A null assembly yields an empty string, which GetAssemblyFileVersion treats as not
        /// found.
        /// </summary>
        public static string GetExePath(Assembly assembly)
        {
            if (assembly == null)
            {
                return string.Empty;
            }

            return Path.GetDirectoryName(assembly.Location);
        }

        public static string GetAssemblyName(Assembly assembly)
        {
            return assembly?.GetName().Name ?? string.Empty;
        }

        /// <summary>
        /// Copies from the input's current position to its end in chunkSize pieces, writing only as
        /// many bytes as each Read returned; neither stream is flushed, rewound or closed.
        /// </summary>
        public static void CopyStream(Stream inputStream, Stream outputStream, long chunkSize)
        {
            byte[] buffer = new byte[chunkSize];

            int bytesRead;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
        }

        public static string ParseUrlString(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                uri.Scheme == Uri.UriSchemeHttps)
            {
                // Allows only slash-led segments of letters, digits, dots and hyphens, each with
                // an optional :port, plus an optional trailing slash. A query, fragment, user info
                // or any other character makes the call throw ArgumentException. Because the
                // pattern is anchored, the match returned is the whole input.
                Regex rx = new Regex(@"^https:/((/[A-Za-z0-9.-]*)(:[0-9]*)?)+/?$");
                MatchCollection mc = rx.Matches(url);

                if (mc.Count == 1)
                {
                    Match m = mc[0];
                    if (m.Success && m.Captures.Count == 1)
                    {
                        return m.Captures[0].Value;
                    }
                }
            }

            throw new ArgumentException("Bad Argument: " + url);
        }

        /// <summary>
        /// Shows only the messages of the exception and its direct inner exception, with no deeper
        /// inner exceptions or stack trace.
        /// </summary>
        public static void PrintException(Exception exc, string operationWhenExceptionOccurred)
        {
            Console.WriteLine("Exception while " + operationWhenExceptionOccurred + ": " + exc.Message);
            if (exc.InnerException != null)
            {
                Console.WriteLine("Inner Exception: " + exc.InnerException.Message);
            }
        }

        /// <summary>
        /// IA64 and x86 both give false.
        /// </summary>
        public static bool IsX64()
        {
            return GetProcessorArchitecture() == ProcessorArchitecture.x64;
        }

        internal static ProcessorArchitecture GetProcessorArchitecture()
        {
            // A cached value is returned without another native call. If the OS itself reports
            // Unknown, the cache stays empty and each call queries again.
            if (_architecture != ProcessorArchitecture.Unknown)
            {
                return _architecture;
            }

            NativeMethods.SYSTEM_INFO systemInfo;
            systemInfo = new NativeMethods.SYSTEM_INFO();

            // The native variant reports the machine's architecture even when this process runs as
            // 32-bit under WOW64.
            NativeMethods.GetNativeSystemInfo(ref systemInfo);
            _architecture = (ProcessorArchitecture)systemInfo.wProcessorArchitecture;

            return _architecture;
        }

        public static string GetOSVersion()
        {            
            return Environment.OSVersion.ToString();
        }

        public static string GetComputerSystemUid()
        {
            try
            {
                // Uses the UUID of the first Win32_ComputerSystemProduct result; values in
                // InvalidGuids and any WMI failure give null.
                string[] uid = GetWmiObjectProperties<string>("localhost", "uuid", "SELECT UUID FROM Win32_ComputerSystemProduct");
                if (uid != null && InvalidGuids.All(s => s != uid[0]))
                {
                    return uid[0];
                }
            }
            catch { }

            return null;
        }

        public static string GetCryptoMachineUid()
        {
            try
            {
                // A missing key leaves key null, and a missing or non-string MachineGuid fails the
                // type pattern, so both cases return null.
                using (var key = Registry.LocalMachine.OpenSubKey("software\\microsoft\\Cryptography"))
                {
                    var uid = key?.GetValue("MachineGuid");
                    if (uid is string machineGuid && InvalidGuids.All(s => s != machineGuid))
                        return machineGuid;
                }
            }
            catch { }

            return null;
        }

        private static T[] GetWmiObjectProperties<T>(string host, string name, string query)
        {
            // Returns null rather than an empty array when nothing matches, which is why callers
            // test for null before reading element 0. A failed cast to T throws to the caller.
            ManagementScope scope
                = new ManagementScope(@"\\" + host + @"\root\CIMV2");
            scope.Connect();

            ObjectQuery objectQuery
                = new ObjectQuery(query);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery))
            {
                var list = new List<T>();
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    list.Add((T)mo[name]);
                }

                return list.Any() ? list.ToArray() : null;
            }
        }

        /// <summary>
        /// Values both machine-identifier readers treat as absent.
        /// </summary>
        private static readonly string[] InvalidGuids = {
            "00000000-0000-0000-0000-000000000000",
            "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"
        };

        #region private fields

        /// <summary>
        /// Process-wide cache for GetProcessorArchitecture, starting at Unknown.
        /// </summary>
        private static ProcessorArchitecture _architecture = ProcessorArchitecture.Unknown;

        #endregion
    }
}
