/*
 * Tests for the utility library, namely file writing, the daily text log and the static cache,
 * plus a site test that posts a three-part upload form and checks which parts are saved. The
 * upload test joins the site collection so it never runs alongside the other site tests.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FastOSAPIUtility.IO;
using Xunit;

namespace FastOSAPI.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Written files and the log folder are placed relative to this folder.
        /// </summary>
        private static readonly string AppFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        [Fact]
        public void WritePhysicalFileAppendsOrReplaces()
        {
            // A new GUID folder per run keeps earlier runs' lines out of the counts.
            var folder = "written/" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(AppFolder, folder, "a.txt");

            FastOSAPIUtility.IO.File.WritePhysicalFile(folder, "a.txt", "one", WriteType.拼接);
            FastOSAPIUtility.IO.File.WritePhysicalFile(folder, "a.txt", "two", WriteType.拼接);
            var lines = System.IO.File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            // Each written line ends with "]" and the text, so a bracketed prefix comes first.
            Assert.EndsWith("]one", lines[0]);
            Assert.EndsWith("]two", lines[1]);

            // 覆写 leaves a single line where the two 拼接 calls had left two.
            FastOSAPIUtility.IO.File.WritePhysicalFile(folder, "a.txt", "three", WriteType.覆写);
            lines = System.IO.File.ReadAllLines(path);
            Assert.Single(lines);
            Assert.EndsWith("]three", lines[0]);
        }

        [Fact]
        public void WriteTxtLogAppendsToTheDayFile()
        {
            var first = Guid.NewGuid().ToString("N");
            var second = Guid.NewGuid().ToString("N");
            // Each call reports success with true.
            Assert.True(Log.WriteTxtLog(first));
            Assert.True(Log.WriteTxtLog(second));

            var text = System.IO.File.ReadAllText(Path.Combine(AppFolder, "log", DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.True(text.IndexOf(first) >= 0 && text.IndexOf(first) < text.IndexOf(second));
        }

        [Fact]
        public void StaticCacheSetsReadsAndClears()
        {
            StaticCache.Set("a", 1);
            // Set returns the value it stored.
            Assert.Equal(2, StaticCache.Set("a", 2));
            StaticCache.Set("b", "text");
            Assert.Equal(2, StaticCache.GetActiveCache<int>("a"));

            StaticCache.ClearActiveCache("a");
            // A cleared int key reads as 0, and the other key is kept.
            Assert.Equal(0, StaticCache.GetActiveCache<int>("a"));
            Assert.Equal("text", StaticCache.GetActiveCache<string>("b"));

            StaticCache.ClearActiveCache();
            // Clearing with no key removes every entry; a missing string reads as null.
            Assert.Null(StaticCache.GetActiveCache<string>("b"));
        }
    }

    [Collection("site")]
    public class UploadTests
    {
        [Fact]
        public void UploadHttpFileSavesAllowedFilesOnly()
        {
            var wwwroot = Path.Combine(Site.Example, "demo/wwwroot");
            var upload = Path.Combine(wwwroot, "upload");
            // Files already there are counted so the test also passes after earlier uploads.
            var count = Directory.Exists(upload) ? Directory.GetFiles(upload).Length : 0;
            var form = new MultipartFormDataContent();
            form.Add(Part("hello", "text/plain"), "f1", "note.txt");
            // Harmless declared type but an .aspx name: refused, so the name is checked.
            form.Add(Part("<%@ Page %>", "image/png"), "f2", "page.aspx");
            // A .txt name but a shell content type: also refused, so the declared type is checked
            // too.
            form.Add(Part("#!/bin/sh", "application/x-sh"), "f3", "run.txt");

            // The reply holds one line per part, in form order.
            var answer = Site.Client.PostAsync("/upload.ashx", form).Result.Content.ReadAsStringAsync().Result.Split('\n');

            Assert.Equal(3, answer.Length);
            Assert.StartsWith("/upload/", answer[0]);
            Assert.EndsWith("_0.txt", answer[0]);
            // The first line is a site-relative path, so joining it to wwwroot gives the saved
            // file.
            Assert.Equal("hello", System.IO.File.ReadAllText(wwwroot + answer[0]));
            Assert.Equal("该文件类型禁止上传", answer[1]);
            Assert.Equal("该文件类型禁止上传", answer[2]);
            // Only the accepted part adds a file.
            Assert.Equal(count + 1, Directory.GetFiles(upload).Length);
        }

        private static ByteArrayContent Part(string text, string type)
        {
            var part = new ByteArrayContent(Encoding.UTF8.GetBytes(text));
            part.Headers.ContentType = new MediaTypeHeaderValue(type);
            return part;
        }
    }
}
