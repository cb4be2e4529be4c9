using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Saves the failure record and sends it to Obrotro Insight Services.
    /// </summary>
    public static class UploadClient
    {
        public static void Save(string fileName, string json)
        {
            File.WriteAllText(fileName, json);
        }

        /// <summary>
        /// Posts the record to the CisUploadUrl setting and prints the id of the stored record.
        /// Throws when the service cannot be reached, refuses the record or answers without an id.
        /// </summary>
        public static void UploadAnonymously(string json)
        {
            Uploader uploader = PostJson;
            CisResponse response = JsonSerialiser.FromJson<CisResponse>(uploader(json));
            if (response == null || string.IsNullOrEmpty(response.Id))
            {
                throw new GenericException("Obrotro Insight Services returned no id.");
            }
            Console.WriteLine("Uploaded to Obrotro Insight Services with id " + response.Id);
        }

        private static string PostJson(string jsonData)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(ConfigurationManager.AppSettings["CisUploadUrl"], "POST", jsonData);
            }
        }
    }
}
