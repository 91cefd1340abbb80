/*
 * File helpers for a web app. Two identical writers prepend a bracketed timestamp, add CRLF, and
 * either append to or replace a file under the application base folder. An uploader saves the
 * current request's posted files under a mapped virtual folder after checking MIME type and
 * extension. The writers share one static lock, so within this AppDomain their writes do not
 * overlap.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Collections.Generic;

namespace FastOSAPIUtility.IO
{
    /// <summary>
    /// Value 1 makes the writers append; value 2 makes them truncate the file first.
    /// </summary>
    public enum WriteType
    {
        拼接 = 1,
        覆写 = 2
    }

    public class File
    {
        private static readonly object TextLock = new object();

        public static bool WritePhysicalFile(string FilePath, string FileName, string WriteStr, WriteType wt)
        {
            lock (TextLock)
            {
                // FFFFFFF prints up to seven fraction digits and drops trailing zeros.
                WriteStr = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF") + "]" + WriteStr+"\r\n";
                string physicalFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                physicalFolder = physicalFolder + "\\" + FilePath.Replace("/", "\\");

                //去除两个斜杠，
                physicalFolder = physicalFolder.Replace("\\\\", "\\");
                string physicalUrl = physicalFolder + "\\" + FileName;
                physicalUrl = physicalUrl.Replace("\\\\", "\\");

                // 如果路径不存在
                if (!Directory.Exists(physicalFolder))
                {
                    Directory.CreateDirectory(physicalFolder);
                }

                // Encoding.Default is the system ANSI code page on .NET Framework, so the bytes
                // written for non-ASCII text depend on the machine.
                byte[] byData = Encoding.Default.GetBytes(WriteStr);
                // OpenOrCreate opens an existing file without truncating it, leaving that choice
                // to wt below. FileShare.ReadWrite lets other handles read and write the file
                // while it is open here.
                FileStream myf = new FileStream(physicalUrl, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                if (wt == WriteType.覆写)
                {
                    myf.SetLength(0);
                }
                // Seeking to the end makes the write an append; after SetLength(0) the end is 0,
                // so the overwrite case writes from the start.
                myf.Seek(0, SeekOrigin.End);
                myf.Write(byData, 0, byData.Length);
                myf.Close();
                myf.Dispose();
            }

            // Returns true whenever it gets here; IO failures surface as exceptions, not as false.
            return true;
        }

        /// <summary>
        /// Same steps as WritePhysicalFile, with the same lock and base folder.
        /// </summary>
        public static bool WriteWebFile(string FilePath, string FileName, string WriteStr, WriteType wt)
        {
            lock (TextLock)
            {
                WriteStr = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF") + "]" + WriteStr+"\r\n";
                string physicalFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                physicalFolder = physicalFolder + "\\" + FilePath.Replace("/", "\\");

                //去除两个斜杠，
                physicalFolder = physicalFolder.Replace("\\\\", "\\");
                string physicalUrl = physicalFolder + "\\" + FileName;
                physicalUrl = physicalUrl.Replace("\\\\", "\\");

                // 如果路径不存在
                if (!Directory.Exists(physicalFolder))
                {
                    Directory.CreateDirectory(physicalFolder);
                }

                byte[] byData = Encoding.Default.GetBytes(WriteStr);
                FileStream myf = new FileStream(physicalUrl, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                if (wt == WriteType.覆写)
                {
                    myf.SetLength(0);
                }
                myf.Seek(0, SeekOrigin.End);
                myf.Write(byData, 0, byData.Length);
                myf.Close();
                myf.Dispose();
            }

            return true;
        }

        public static  List<string> UploadHttpFile(string FilePath, string FileName)
        {
            // The folder is mapped from FilePath as given, while each file is saved at the rooted
            // path /FilePath/FileName_i.ext.
            var physicalFolder = HttpContext.Current.Server.MapPath(FilePath);

            //如果路径不存在
            if (!Directory.Exists(physicalFolder))
            {
                Directory.CreateDirectory(physicalFolder);
            }

            string[] allowTypes = { "image/", "audio/", "video/", "application/msword", "text/plain", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/vnd.ms-excel", "application/x-excel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.ms-powerpoint", "application/vnd.openxmlformats-officedocument.presentationml.presentation", "application/x-zip-compressed", "application/octet-stream", "application/pdf", "application/x-pdf" };

            var ret = new List<string>();

            var files = HttpContext.Current.Request.Files;
            for (var i = 0; i < files.Count; i++)
            {
                //遍历请求中的文件列表
                var file = files[i]; //请求中的文件对象
                var contentType = file.ContentType; //请求中文件的MIME类型
                // A type passes if the part before the slash plus "/" is a listed prefix
                // (image/png gives image/) or the whole type is listed (application/pdf). The type
                // is the value the client sent.
                if ((Array.IndexOf(allowTypes, contentType.Split('/')[0] + "/") >= 0) || (Array.IndexOf(allowTypes, contentType) >= 0))
                {

                    if (!String.IsNullOrEmpty(file.FileName))
                    {
                        var fileExt = Path.GetExtension(file.FileName); //获取上传文件类型的扩展名
                        string[] notAllowExt = { ".aspx", ".dll", ".exe", ".asp", ".php", ".cgi", ".ashx", ".asmx", ".ascx", ".asax", ".asa", ".axd", ".cshtml", ".vbhtml", ".config", ".svc", ".soap", ".rem", ".master", ".xamlx", ".cer", ".cdx", ".shtml", ".shtm", ".stm", ".pl", ".py", ".jsp" };
                        int notAllowExtFlag = 0;
                        foreach (var filetype in notAllowExt)
                        {
                            // This is a substring test on the lowercased extension, so .Aspx,
                            // .php5 and .plist are all refused (.plist contains .pl).
                            if (fileExt.ToLowerInvariant().Contains(filetype))
                            {
                                notAllowExtFlag = 1;
                                break;
                            }
                        }
                        if (notAllowExtFlag==1)
                        {
                            ret.Add("该文件类型禁止上传");
                        }
                        else{
                            // Index i keeps names apart within one call, e.g. FilePath upload,
                            // FileName x and a third file ending .png give /upload/x_2.png. A
                            // FilePath that starts with / collapses to one slash.
                            var webUrl = "/" + FilePath + "/" + FileName + "_" + i + fileExt; //获取要保存在服务器上的文件名
                            webUrl = webUrl.Replace("//", "/");
                            var physicalUrl = HttpContext.Current.Server.MapPath(webUrl); //把相对路径转换成物理路径
                            ret.Add(webUrl);

                            //保存文件
                            file.SaveAs(physicalUrl);
                        
                        }
                    
                    }
                    else
                    {
                        // An entry is still added, so ret holds exactly one entry per posted file,
                        // in order.
                        ret.Add("");
                    }
                }
                else
                {
                    ret.Add("该文件类型禁止上传");
                }
            }


            // Callers tell outcomes apart by content: a saved URL, the refusal text, or empty for
            // a file with no name.
            return ret;
        }
    }
}
