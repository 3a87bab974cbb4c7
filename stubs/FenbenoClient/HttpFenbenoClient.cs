// Stand-in for the product maker's web client library (Prism.FenbenoClient): the JSON POST that
// the setup's callers use, written from those callers.
using System.IO;
using System.Net;
using System.Text;

namespace Prism.FenbenoClient
{
    public static class HttpFenbenoClient
    {
        /// <summary>
        /// Posts the JSON text and returns the response body; an HTTP error throws.
        /// </summary>
        public static string HttpPostRequest(string url, string json)
        {
            using (var reader = new StreamReader(Post(url, json), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Posts the JSON text and returns the response stream; an HTTP error throws.
        /// </summary>
        internal static Stream Post(string url, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 30 * 1000;
            var body = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return request.GetResponse().GetResponseStream();
        }
    }
}
