using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace FastOSAPI.Tests
{
    [Collection("site")]
    public class ModuleTests
    {
        [Fact]
        public void AntiTheftRefusesOnlyForeignReferersOnListedExtensions()
        {
            var refused = Site.Get("/pic.jpg", "http://other.test/page.html");
            Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
            Assert.Equal("访问不合法", refused.Content.ReadAsStringAsync().Result);

            Site.Served("/pic.jpg");
            Site.Served("/pic.jpg", "http://127.0.0.1:8080/index.html");
            Site.Served("/pic.jpg", "http://partner.test/page.html");
            // The foreign referer that refused the picture is let through for an .html page.
            Site.Served("/index.html", "http://other.test/page.html");
        }

        [Fact]
        public void FlowCounterAddsEachResponseOnceToTheMonthFile()
        {
            // The meter file name is the current month as yyyyMM plus .txt, under the demo site's
            // data folder.
            var meter = Path.Combine(Site.Example, "run/FastOSAPI/data/cvhost_meter/demo", DateTime.Now.ToString("yyyyMM") + ".txt");
            Thread.Sleep(6000); // the traffic of earlier tests reaches the file within one 5 s tick
            var before = Read(meter);

            // Only the sizes of 200 bodies are added; the refused 404 and the ranged request below
            // are left out, so the final equality shows neither is metered.
            var sent = Site.Served("/index.html") + Site.Served("/pic.jpg");
            Assert.Equal(HttpStatusCode.NotFound, Site.Get("/pic.jpg", "http://other.test/").StatusCode);
            sent += Site.Served("/pic.jpg", "http://partner.test/") + Site.Served("/index.html");
            Site.Get("/pic.jpg", null, true);

            // Poll for up to about 20 s until the expected total appears; the extra 6 s wait
            // afterwards lets any double counting show before the exact comparison.
            for (var i = 0; i < 20 && Read(meter) < before + sent; i++)
            {
                Thread.Sleep(1000);
            }
            Thread.Sleep(6000);
            Assert.Equal(before + sent, Read(meter));
        }

        private static long Read(string meter)
        {
            // A missing file counts as zero; the file holds a single integer.
            return System.IO.File.Exists(meter) ? long.Parse(System.IO.File.ReadAllText(meter)) : 0;
        }
    }
}
