/*
 * Holds one failure found in an MSI log and decides when two failures count as the same. Equality
 * builds a text key from product MSI, error code, action, operation, object category and object
 * info, and hashes it with SHA-256 through StringToUniqueId. The short IDs are then compared, and
 * the other properties play no part. GetHashCode and GetErrorCode read ErrorCode alone, as hex
 * with a 0x or 0X prefix or as plain decimal.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

#pragma warning disable CA1062

namespace Obrotro.MSILogAnalyzer
{
    public class MsiErrorInfo
    {
        public string ProductMsi { get; set; }

        public string ErrorCode { get; set; }

        public string Action { get; set; }

        public string Operation { get; set; }

        public DateTime ActionStartTime { get; set; }

        public string FailingBinary { get; set; }

        public string ActionData { get; set; }

        public string ActionDataStr { get; set; }

        public string ActionDataInt { get; set; }
        public ObjectCategory ActionObjectCategory { get; set; }
        public string ActionObjectInfo { get; set; }
        public List<string> UnknownMessages { get; set; }
        public List<string> MsisMessages { get; set; }
        public InstallType TheInstallType { get; set; }

        /// <summary>
        /// Each constructor creates both message lists, so a new instance starts with empty lists
        /// rather than null ones.
        /// </summary>
        public MsiErrorInfo(string productMsi, string errorCode, string failureAction, string failureOperation)
        {
            ProductMsi = productMsi;
            ErrorCode = errorCode;
            Action = failureAction;
            Operation = failureOperation;
            UnknownMessages = new List<string>();
            MsisMessages = new List<string>();
        }
        public MsiErrorInfo(string productMsi, string errorCode, string failureAction, string failureOperation, ObjectCategory actionObjectCategory, string actionObjectInfo)
        {
            ProductMsi = productMsi;
            ErrorCode = errorCode;
            Action = failureAction;
            Operation = failureOperation;
            ActionObjectCategory = actionObjectCategory;
            ActionObjectInfo = actionObjectInfo;
            UnknownMessages = new List<string>();
            MsisMessages = new List<string>();
        }
        public MsiErrorInfo()
        {
            UnknownMessages = new List<string>();
            MsisMessages = new List<string>();
        }
        /// <summary>
        /// Returns the numeric error code, so "0x643" and "1603" both hash to 1603, because
        /// Convert.ToInt32 with base 16 accepts the 0x/0X prefix itself. Text that parses neither
        /// way hashes to -1.
        /// </summary>
        public override int GetHashCode()
        {
            if (ErrorCode.Contains("0X") || ErrorCode.Contains("0x"))
            {
                return Convert.ToInt32(ErrorCode, 16);
            }
            else if (int.TryParse(ErrorCode, out int temp))
            {
                return temp;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Parses the same way as GetHashCode but into a long. Decimal text goes through int.Parse
        /// with the current culture, so a non-numeric code throws FormatException instead of giving
        /// -1.
        /// </summary>
        public long GetErrorCode()
        {
            if (ErrorCode.Contains("0X") || ErrorCode.Contains("0x"))
            {
                return Convert.ToInt64(ErrorCode, 16);
            }
            else return int.Parse(ErrorCode, CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Turns a string into "prefix:XXXXXXXX" from the first four digest bytes, read
        /// little-endian. For example, bytes 01 02 03 04 give 0x04030201, which becomes
        /// "CMLA:04030201". A fourth byte of 0x80 or more gives a negative int, which X8 still
        /// prints as eight hex digits. Any failure is logged and returns null.
        /// </summary>
        public static String StringToUniqueId(String s, string prefix)
        {
            try
            {
                var code = Encoding.UTF8.GetBytes(s);
                byte[] hash;
                try
                {
                    using (var cryptoProvider = new SHA256CryptoServiceProvider())
                    {
                        hash = cryptoProvider.ComputeHash(code);
                    }
                }
                catch (Exception ex)
                {
                    // The managed implementation computes the same SHA-256 digest, so the ID does
                    // not depend on which path ran.
                    Log.TraceErr("Error while attempting to generate Unique Id with native crypto:\n{0}", ex);
                    using (var cryptoProvider = new SHA256Managed())
                    {
                        hash = cryptoProvider.ComputeHash(code);
                    }
                }

                var intId = (int)(hash[0] | (hash[1] << 8) | (hash[2] << 16) | (hash[3] << 24));
                return string.Format(CultureInfo.InvariantCulture, "{0}:{1:X8}", prefix, intId);
            }
            catch (Exception ex)
            {
                Log.TraceErr("Error while attempting to generate Unique Id:\n{0}", ex);
                return null;
            }
        }
        public override bool Equals(Object obj)
        {
            return Equals(obj as MsiErrorInfo);
        }

        /// <summary>
        /// Builds the key that Equals hashes, as "Name: value;" pairs. Only ProductMsi and
        /// ErrorCode are upper-cased, so those two compare case-insensitively, while Action,
        /// Operation and ObjectInfo must match exactly.
        /// </summary>
        public string GenerateErrorId(MsiErrorInfo eInfo)
        {
            var finalString = new StringBuilder();
            finalString.AppendFormat(CultureInfo.InvariantCulture, "ProductMsi: {0};", eInfo.ProductMsi.ToUpperInvariant());
            finalString.AppendFormat(CultureInfo.InvariantCulture, "ErrorCode: {0};", eInfo.ErrorCode.ToUpperInvariant());
            finalString.AppendFormat(CultureInfo.InvariantCulture, "Action: {0};", eInfo.Action);
            finalString.AppendFormat(CultureInfo.InvariantCulture, "Operation: {0};", eInfo.Operation);
            finalString.AppendFormat(CultureInfo.InvariantCulture, "ObjectCategory: {0};", eInfo.ActionObjectCategory);
            finalString.AppendFormat(CultureInfo.InvariantCulture, "ObjectInfo: {0};", eInfo.ActionObjectInfo);
            return finalString.ToString();
        }
        /// <summary>
        /// Equal means the two keys give the same 32-bit ID, so distinct keys that collide also
        /// compare equal.
        /// </summary>
        public bool Equals(MsiErrorInfo eInfo)
        {
            if (eInfo == null)
                return false;
            var id1 = GenerateErrorId(eInfo);
            var id2 = GenerateErrorId(this);
            var result = StringToUniqueId(id1, "CMLA").Equals(StringToUniqueId(id2, "CMLA"), StringComparison.OrdinalIgnoreCase);
            return result;
        }
    }
}
