<%@ WebHandler Language="C#" Class="Upload" %>
using System;
using System.Web;
using FastOSAPIUtility.IO;

// Example of FastOSAPIUtility: saves the posted files under /upload, logs and caches what it got.
public class Upload : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        var saved = File.UploadHttpFile("upload", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        Log.WriteTxtLog("upload: " + string.Join(",", saved));
        StaticCache.Set("LastUpload", saved);
        context.Response.Write(string.Join("\n", saved));
    }
}
