/*
 * Helpers shared by the site tests: fixed paths to the repository and the example site, and one
 * HttpClient that sends GETs with an optional Referer and Range.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xunit;

namespace FastOSAPI.Tests
{
    // The example site that test.sh brings up with 001_FastOSAPIModule/example/start.sh; its tests run one at a time.
    [CollectionDefinition("site")]
    public class Site
    {
        /// <summary>
        /// Four levels up from the test binaries' folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Example = Path.Combine(Root, "001_FastOSAPIModule/example");
        public static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080") };

        public static HttpResponseMessage Get(string path, string referer = null, bool range = false)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (referer != null)
            {
                request.Headers.Referrer = new Uri(referer);
            }
            if (range)
            {
                // Asks for bytes 0 to 3, the first four bytes.
                request.Headers.Range = new RangeHeaderValue(0, 3);
            }
            // Blocks on the async send, so each call finishes before the next.
            return Client.SendAsync(request).Result;
        }

        public static int Served(string path, string referer = null)
        {
            var response = Get(path, referer);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Asserts 200 and returns the body length, which the meter test adds up.
            return response.Content.ReadAsByteArrayAsync().Result.Length;
        }
    }
}
