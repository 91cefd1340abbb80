/*
 * Turns Windows folder paths into one form and takes a site name from a folder path ending in
 * wwwroot.
 */
using System;

namespace FastOSAPIModule.Base
{
    public class PathHelper
    {

        public static string FormatFolderPath(string _input)
        {
            return _input.Replace("/", "\\").Replace("\\\\", "\\").TrimEnd(new char[] { '\\' });
        }

        public static  string  GetParentPathName(string Path)
        {
            Path = FormatFolderPath(Path);

            var words = Path.Split(new char[] { '\\' });

            if (words.Length<=2)
            {
                return "";
            }

            // E.g. C:/web/demo/wwwroot/ becomes C:\web\demo\wwwroot, splits into four parts and
            // returns demo. The test on the last part ignores case.
            if (words[words.Length-1].ToLower()!="wwwroot")
            {
                return "";
            }

            return words[words.Length-2];
        }
    
    }
}
