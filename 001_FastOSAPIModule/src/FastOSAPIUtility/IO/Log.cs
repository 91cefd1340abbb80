/*
 * Appends a timestamped line to a per-day text file in the app's log folder.
 */
using System;
using System.IO;

namespace FastOSAPIUtility.IO
{
    public class Log
    {
        public static bool WriteTxtLog(string LogInfo)
        {

            return File.WriteWebFile("\\log", DateTime.Now.ToString("yyyyMMdd") + ".txt", LogInfo,WriteType.拼接);
        
        }
    
    
    }
}
