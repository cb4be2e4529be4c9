using System;
using System.IO;
using System.Net;

namespace Obrotro.MSILogAnalyzer
{
    public static class XmlFileDownloader
    {
        /// <summary>
        /// GETs the file without following redirects. A redirect gives its Location as
        /// redirectUrl and writes nothing; otherwise the body is copied into the stream.
        /// Other failures throw WebException.
        /// </summary>
        public static void DownloadFile(Uri url, Stream output, out string redirectUrl)
        {
            redirectUrl = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                int status = (int)response.StatusCode;
                if (status >= 300 && status < 400)
                {
                    redirectUrl = response.Headers[HttpResponseHeader.Location];
                    return;
                }
                using (Stream body = response.GetResponseStream())
                {
                    CommonUtils.CopyStream(body, output, 4096);
                }
            }
        }
    }
}
