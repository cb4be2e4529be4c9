/*
 * Reads the full text of an MSI verbose log and pulls out summary facts: log and product language
 * numbers, start and end times, manufacturer, main engine return code, product MSI name and a
 * marker-word flag. GetMsiInfo runs every extractor over the same string, and each writes its
 * result into a property of this instance; several also return it. Three methods test the same
 * localized "product language" phrases in the same order, so the first phrase found decides which
 * tokens the language and manufacturer parsers cut between. LocalTokens holds static strings that
 * all start empty.
 */
using System;
using System.Globalization;

namespace Obrotro.MSILogAnalyzer
{
    public class MsiInfo
    {
        public string ProductName { get; set; }

        public string ProductMsi { get; set; }

        public string ProductVersion { get; set; }

        public int MsiLogLanguageId { get; set; }

        public int MsiProductLanguageId { get; set; }

        public DateTime MsiStartTime { get; set; }

        public DateTime MsiEndTime { get; set; }

        public String MsiManufacturerName { get; set; }

        public string MainEngineReturnCode { get; set; }

		public Boolean _isObrotroInstaller { get; set; }

		/// <summary>
		/// Does a case-sensitive substring test over the whole log. Each call overwrites the flag,
		/// so it is set false when the word is absent.
		/// </summary>
		public void IsObrotroInstaller(string input)
        {
			if (input.Contains("Obrotro"))
            {
				_isObrotroInstaller = true;
			} else
            {
				_isObrotroInstaller = false;
			}			
        }

        /// <summary>
        /// Cuts the text between a language-specific start token and end token and hands it to
        /// Util.FindErrorCode. A recognised number is kept only if a return-value phrase in that
        /// same language also appears; otherwise, as for 1033 or any unknown value, the result is
        /// 1033. For example, "Produktsprache: 1031. Hersteller" gives 1031 when "Rückgabewert" is
        /// in the log, and 1033 when it is not.
        /// </summary>
        public Int32 FindMsiLogLanguageId(string input)
        {
			string token = "Product Language: ";
			string token2 = "Manufacturer";
			if (input.Contains("Product Language:"))
            {
				token = "Product Language:";
				token2 = ". Manufacturer";
			}
            else if (input.Contains("Produktsprache:"))
            {
				token = "Produktsprache:";
				token2 = ". Hersteller";
			}
            else if (input.Contains("製品の言語:"))
            {
				token = "製品の言語:";
				token2 = "、製造元";
			}
            else if (input.Contains("Langue du produit"))
            {
				token = "Langue du produit";
				token2 = ". Fabricant";
			}
            else if (input.Contains("Idioma del producto"))
            {
				token = "Idioma del producto";
				token2 = ". Fabricante";
			}
            else if (input.Contains("Idioma do Produto"))
            {
				token = "Idioma do Produto";
				token2 = ". Fabricante";
			}
            else if (input.Contains("제품 언어"))
            {
				token = "제품 언어";
				token2 = ". 제조 업체";
			}

			int startIndex = input.IndexOf(token, StringComparison.CurrentCulture);
			string tempstring = "";
			// With the end token present, the slice runs to its first occurrence, so "Product
			// Language: 1033. Manufacturer" yields " 1033", keeping its leading space. Without the
			// end token, the slice stops at the first space after the start token.
			if (input.Contains(token2))
			{
				int endIndex = input.IndexOf(token2, StringComparison.CurrentCulture);
				tempstring = input.Substring(startIndex + token.Length, endIndex - startIndex - token.Length);
			}
			else
			{
				tempstring = input.Substring(startIndex + token.Length, input.IndexOf(" ", startIndex + token.Length, StringComparison.CurrentCulture) - startIndex - token.Length);
			}

			var tempLanguage = Util.FindErrorCode(tempstring);
			
			switch (tempLanguage)
			{
				case "1041":
					if (input.Contains("戻り値"))
						MsiLogLanguageId = 1041;
					else
						MsiLogLanguageId = 1033;
					break;
				case "1031":
					if (input.Contains("Rückgabewert"))
						MsiLogLanguageId = 1031;
					else
						MsiLogLanguageId = 1033;
					break;
				case "1036":
					if (input.Contains("Valeur de retour"))
						MsiLogLanguageId = 1036;
					else
						MsiLogLanguageId = 1033;
					break;
				case "1034":
					if (input.Contains("Valor devuelto"))
						MsiLogLanguageId = 1034;
					else
						MsiLogLanguageId = 1033;
					break;
				case "1046":
					if (input.Contains("Valor de retorno"))
						MsiLogLanguageId = 1046;
					else
						MsiLogLanguageId = 1033;
					break;
				case "2070":
					if (input.Contains("Valor de retorno"))
						MsiLogLanguageId = 2070;
					else
						MsiLogLanguageId = 1033;
					break;
				case "9":
					if (input.Contains("回報值"))
						MsiLogLanguageId = 9;
					else
						MsiLogLanguageId = 1033;
					break;
				case "1033":
					MsiLogLanguageId = 1033;
					break;
				default:
					MsiLogLanguageId = 1033;
					break;
			}
			
            return MsiLogLanguageId;
        }

		/// <summary>
		/// Here the product language comes only from which localized marker appears, not from the
		/// number.
		/// </summary>
		public Int32 FindMsiProductLanguageId(string input)
        {
			// The phrases are tested in the same order as in FindMsiLogLanguageId, so a log
			// containing several takes the earliest one in this chain. A log containing none is
			// treated as 1033.
			if (input.Contains("Product Language:"))
            {
				MsiProductLanguageId = 1033;
			}
            else if (input.Contains("Produktsprache:"))
            {
				MsiProductLanguageId = 1031;
			}
            else if (input.Contains("製品の言語:"))
            {
				MsiProductLanguageId = 1041;
			}
            else if (input.Contains("Langue du produit"))
            {
				MsiProductLanguageId = 1036;
			}
            else if (input.Contains("Idioma del producto"))
            {
				MsiProductLanguageId = 1034;
			}
            else if (input.Contains("Idioma do Produto"))
            {
				MsiProductLanguageId = 1046;
			}
            else if (input.Contains("제품 언어"))
            {
				MsiProductLanguageId = 9;
			}
            else
            {
				MsiProductLanguageId = 1033;
			}
			return MsiProductLanguageId;
		}

        /// <summary>
        /// Expects a date part, two separator characters, then H:MM:SS with nothing after the
        /// seconds. For example, a date followed by "  13:07:42" gives hours 13, minutes 7 and
        /// seconds 42. Empty input and an unparseable date both yield the 01/01/0001 value, so
        /// callers cannot tell them apart.
        /// </summary>
        private static DateTime ProcessDateTime(string tempDateTime)
        {
            DateTime temp;
            if (string.IsNullOrEmpty(tempDateTime))
            {
                temp = DateTime.Parse("01/01/0001", CultureInfo.InvariantCulture);
                return temp;
            }
            var datePart = tempDateTime.Substring(0, tempDateTime.IndexOf(' '));

            var firstColon = tempDateTime.IndexOf(':');
            // The +2 skips the two characters between the date part and the hour.
            var hours = int.Parse(tempDateTime.Substring(datePart.Length + 2, firstColon - datePart.Length - 2), CultureInfo.InvariantCulture);
            var minutes = int.Parse(tempDateTime.Substring(firstColon + 1, tempDateTime.IndexOf(':', firstColon + 1) - firstColon - 1), CultureInfo.InvariantCulture);
            var seconds = int.Parse(tempDateTime.Substring(tempDateTime.LastIndexOf(':') + 1), CultureInfo.InvariantCulture);
            var dateFormats = new[]
            {
            //mdy
            "MM/dd/yyyy" , "MM/d/yyyy", "M/dd/yyyy","M/dd/yyyy","M/d/yyyy",
            "dd/MM/yyyy","dd/M/yyyy","d/MM/yyyy","d/MM/yyyy","d/M/yyyy",
            "MM/dd/yy","MM/d/yy","M/dd/yy","M/dd/yy","M/d/yy",
            "dd/MM/yy","dd/M/yy","d/MM/yy","d/MM/yy","d/M/yy",

            "MM-dd-yyyy","MM-d-yyyy","M-dd-yyyy","M-dd-yyyy","M-d-yyyy",
            "dd-MM-yyyy","dd-M-yyyy","d-MM-yyyy","d-MM-yyyy","d-M-yyyy",
            "MM-dd-yy","MM-d-yy","M-dd-yy","M-dd-yy","M/d/yy",
            "dd-MM-yy","dd-M-yy","d-MM-yy","d-MM-yy","d/M/yy",
            "MM.dd.yyyy","MM.d.yyyy","M.dd.yyyy","M.dd.yyyy","M.d.yyyy",
            "dd.MM.yyyy","dd.M.yyyy","d.MM.yyyy","d.MM.yyyy","d.M.yyyy",
            "MM.dd.yy","MM.d.yy","M.dd.yy","M.dd.yy","M/d/yy",
            "dd.MM.yy","dd.M.yy","d.MM.yy","d.MM.yy","d/M/yy",
            //ymd
            "yyyy/MM/dd","yyyy/MM/d","yyyy/M/dd","yyyy/M/dd","yyyy/M/d",
            "yyyy/dd/MM","yyyy/dd/M","yyyy/d/MM","yyyy/d/MM","yyyy/d/M",
            "yy/MM/dd","yy/MM/d","yy/M/dd","yy/M/dd","yy/M/d",
            "yy/dd/MM","yy/dd/M","yy/d/MM","yy/d/MM","yy/d/M",

            "yyyy-MM-dd","yyyy-MM-d","yyyy-M-dd","yyyy-M-dd","yyyy-M-d",
            "yyyy-dd-MM","yyyy-dd-M","yyyy-d-MM","yyyy-d-MM","yyyy-d-M",
            "yy-MM-dd","yy-MM-d","yy-M-dd","yy-M-dd","yy-M-d",
            "yy-dd-MM","yy-dd-M","yy-d-MM","yy-d-MM","yy-d-M",
            "yyyy.MM.dd","yyyy.MM.d","yyyy.M.dd","yyyy.M.dd","yyyy.M.d",
            "yyyy.dd.MM","yyyy.dd.M","yyyy.d.MM","yyyy.d.MM","yyyy.d.M",
            "yy.MM.dd","yy.MM.d","yy.M.dd","yy.M.dd","yy.M.d",
            "yy.dd.MM","yy.dd.M","yy.d.MM","yy.d.MM","yy.d.M"

            };
            // TryParseExact tries the patterns in array order and keeps the first that fits. A
            // date whose first two numbers are both 12 or less is therefore read month-first. The
            // time is then added onto the parsed midnight.
            if (DateTime.TryParseExact(datePart, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out temp))
            {
                temp = temp.AddHours(hours);
                temp = temp.AddMinutes(minutes);
                temp = temp.AddSeconds(seconds);
            }
            else
            {
                temp = DateTime.Parse("01/01/0001", CultureInfo.InvariantCulture);
            }
            return temp;
        }

        public String FindMsiStartTime(string input)
        {
            // The end token has two leading spaces, so the cut text ends right after the seconds,
            // which ProcessDateTime needs.
            string tempDateTime = Util.FindToken(input, "=== Verbose logging started: ", "  Build type:");
            MsiStartTime = ProcessDateTime(tempDateTime);

            return MsiStartTime.ToString(CultureInfo.InvariantCulture);
        }

        public String FindMsiEndTime(string input)
        {
            // The closing " ===" ends the cut text right after the seconds.
            string tempDateTime = Util.FindToken(input, "=== Verbose logging stopped: ", " ===");
            MsiEndTime = ProcessDateTime(tempDateTime);

            return MsiEndTime.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the manufacturer name that follows the localized language phrase. In "… 1033.
        /// Manufacturer: X. Product Code …", the read starts two characters past ". Manufacturer",
        /// skipping ": ", and stops at the next ". ", giving "X". A name that itself contains the
        /// end token is cut short there.
        /// </summary>
        public string FindMsiCompanyName(string input)
        {
            string token = "Manufacturer";
            string token2 = ". ";
			if (input.Contains("Product Language:"))
            {
				token = ". Manufacturer";
				token2 = ". ";
			}
            else if (input.Contains("Produktsprache:"))
            {
				token = ". Hersteller";
				token2 = ". ";
			}
            else if (input.Contains("製品の言語:"))
            {
				token = "、製造元";
				token2 = "、";
			}
            else if (input.Contains("Langue du produit"))
            {
				token = ". Fabricant";
				token2 = ". ";
			}
            else if (input.Contains("Idioma del producto"))
            {
				token = ". Fabricante";
				token2 = ". ";
			}
            else if (input.Contains("Idioma do Produto"))
            {
				token = ". Fabricante";
				token2 = ". ";
			}
            else if (input.Contains("제품 언어"))
            {
				token = ". 제조 업체";
				token2 = ". ";
			}
			if (input.Contains(token))
            {
				int startIndex = input.IndexOf(token, StringComparison.CurrentCulture);
				var tempCompany = input.Substring(startIndex);
				startIndex = tempCompany.IndexOf(token, StringComparison.CurrentCulture);

				MsiManufacturerName = tempCompany.Substring(startIndex + token.Length + 2, tempCompany.IndexOf(token2, startIndex + token.Length + 2, StringComparison.CurrentCulture) - startIndex - token.Length - 2);
				// If the end token lies on a later line, only the text before the first line break
				// is kept.
				if (MsiManufacturerName.Contains("\r\n"))
					MsiManufacturerName = MsiManufacturerName.Substring(0, MsiManufacturerName.IndexOf("\r\n"));
			}
			else
			{
				// Used when the inline form is absent. The token's first two characters are
				// dropped and "name = value" is read to the end of the line, so ". Manufacturer"
				// looks for "Manufacturer = ". If that is also missing, the name is "Unknown".
				if (input.Contains(token.Substring(2) + " = "))
				{
					MsiManufacturerName = Util.FindToken(input, token.Substring(2) + " = ", "\r\n");
				}
				else
				{
					MsiManufacturerName = "Unknown";
				}
			}

			MsiManufacturerName = MsiManufacturerName.Trim();
			return MsiManufacturerName.Trim();
		}

        /// <summary>
        /// Reads the text after the returning marker through Util.FindExitCode. The test is
        /// position &gt; 0, so a marker at the very first character counts as absent and gives
        /// "-1", which returns -1. A stored value that is not an integer makes int.Parse throw.
        /// </summary>
        public int GetMainReturnCode(string input)
        {
            var returningMarker = "MainEngineThread is returning ";
            var position = input.IndexOf(returningMarker, StringComparison.CurrentCulture);
            if (position > 0)
            {
                MainEngineReturnCode = Util.FindExitCode(input.Substring(position + returningMarker.Length));
            }
            else
            {
                MainEngineReturnCode = "-1";
            }
            return int.Parse(MainEngineReturnCode, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Uses the same marker rule as GetMainReturnCode, reading the name through
        /// Util.FindProductMsi after the product token.
        /// </summary>
        public void GetProductMsiName(string input)
        {
            string token = "******* Product: ";
            var position = input.IndexOf(token, StringComparison.CurrentCulture);
            if (position > 0)
            {
                ProductMsi = Util.FindProductMsi(input.Substring(position + token.Length));
            }
            else
            {
                ProductMsi = ""; //Can not find the MSI file in the log.
            }
        }

        /// <summary>
        /// Each extractor reads the input independently, so the call order changes no result. An
        /// exception in one stops the rest, though: a failing return-code parse leaves ProductMsi
        /// and the flag as they were.
        /// </summary>
        public void GetMsiInfo(String input)
        {
            FindMsiLogLanguageId(input);
            FindMsiProductLanguageId(input);
            FindMsiStartTime(input);
            FindMsiEndTime(input);
            FindMsiCompanyName(input);
            GetMainReturnCode(input);
            GetProductMsiName(input);
            IsObrotroInstaller(input);
        }
    }	
	/// <summary>
	/// All fields start empty. Because they are static and writable, any value assigned is seen
	/// throughout the process until it is reassigned.
	/// </summary>
	internal static class LocalTokens
	{
		internal static string productName = "";
        internal static string productVersion = "";
        internal static string productLanguage = "";
        internal static string returnValue = "";
        internal static string product = "";
        internal static string error2 = "";
        internal static string stoptoken1 = "";
        internal static string stoptoken0 = "";
        internal static string stoptokennospace = "";
        internal static string actionstart = "";
        internal static string msiservertoken = "";
        internal static string msipackageextractedtoken = "";
        internal static string msipackageretrievedtoken = "";
        internal static string msicustomactionscheduletoken = "";
        internal static string msitargettoken = "";
        internal static string msiactiontypetoken = "";
        internal static string msicustomactiondatatoken = "";
        internal static string msidisablerollbacktoken = "";
        internal static string msirollbackinfotoken = "";
        internal static string msiactionstartnametoken = "";
        internal static string msiinvokingremotecustomactiontoken = "";
        internal static string msientrypointtoken = "";
        internal static string msiexecutingoptoken = "";
        internal static string msinotetoken = "";
        internal static string msinote2token = "";
        internal static string msierrortoken = "";
        internal static string msicustomactiontoken = "";
        internal static string msireturnedactualerrorcodetoken = "";
        internal static string msiselectactiontoken = "";
        internal static string msiinstallerrollbacktoken = "";
        internal static string msiexecutingactiontoken = "";
        internal static string msicontactvendoractiontoken = "";
        internal static string msiclienttoken = "";
        internal static string msidebugerrortoken = "";
        internal static string msimainenginethreadisreturningtoken = "";
        internal static string prodstoptoken1 = "";
        internal static string operationentrytoken = "";
        internal static string xmlSchema = "";
    }
}
