/*
 * Keeps a process-wide byte total and, every five seconds on a timer, adds it into a per-site
 * monthly text file. That file sits under the folder named in Path.dat on the system drive.
 * Request code adds bytes to Flow, and the timer handler takes and zeroes Flow in one atomic step
 * before writing the new month total. Load must run before anything is saved; because of its null
 * check, later calls leave the existing timer as is.
 */
using System;
using System.Text;
using System.Timers;
using System.IO;

namespace FastOSAPIModule.Base
{
    public class FlowCounter
    {
        private static readonly object TextLock = new object();
        private static string AppPath = "";
        private static string SiteName = "";
        private static  string FastOSAPIPath = "";

        /// <summary>
        /// Bytes not yet saved. Each early return in the timer handler leaves this value intact, so
        /// the amount carries over to a later tick.
        /// </summary>
        public static  long Flow = 0;
        private static Timer FlowTimer = null;

        public static void Load()
        {
            if (FlowTimer==null)
            {
                FlowTimer = new Timer();
                FlowTimer.Interval = 5000;
                FlowTimer.Elapsed += WatchFlow_Elapsed;
                FlowTimer.AutoReset = true;
                FlowTimer.Enabled = true;
                FlowTimer.Start();
            }
        }
        
        private static void WatchFlow_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Flow==0)
            {
                return;
            }

            if (string.IsNullOrEmpty(AppPath))
            {
                AppPath = AppDomain.CurrentDomain.BaseDirectory;
                // SiteName is empty unless the app base folder is named wwwroot; then it is the
                // folder above, e.g. D:\sites\demo\wwwroot\ gives demo. Because AppPath is set
                // only once, an empty SiteName means nothing is ever saved.
                SiteName = PathHelper.GetParentPathName(AppPath);
            }

            if (string.IsNullOrEmpty(SiteName))
            {
                return;
            }

            if (string.IsNullOrEmpty(FastOSAPIPath))
            {
                var systemdrive=System.Environment.GetEnvironmentVariable("SystemDrive"); //环境变量
                
                var txtpath=systemdrive+ "\\Program Files\\FastOSAPI\\Path.dat";
                if (!System.IO.File.Exists(txtpath))
                {
                    return;
                }
                FastOSAPIPath = System.IO.File.ReadAllText(txtpath).Trim();
                if (string.IsNullOrEmpty(FastOSAPIPath))
                {
                    return;
                }
            }

            var savepath = FastOSAPIPath + "\\data\\cvhost_meter";
            savepath = PathHelper.FormatFolderPath(savepath);
            if (!Directory.Exists(savepath))
            {
                return;
            }            

            // System.Timers callbacks can overlap, and the lock keeps two of them from reading and
            // rewriting the month file together.
            lock (TextLock)
            {
                string sitefolder = PathHelper.FormatFolderPath(savepath + "\\" + SiteName);
                if (!Directory.Exists(sitefolder))
                {
                    Directory.CreateDirectory(sitefolder);
                }

                //本月流量记录
                string savefile = sitefolder + "\\" + DateTime.Now.ToString("yyyyMM") + ".txt";
                savefile = savefile.Replace("\\\\", "\\");
                //进入保存流程

                //检测文件是否存在，不存在就创建空文件
                if (!File.Exists(savefile))
                {
                    var f1 = new FileStream(savefile, FileMode.CreateNew);
                    f1.Close();
                
                }


                string szInfo = File.ReadAllText(savefile);
                // Empty or non-numeric file content counts as 0.
                Int64 monthFlow = ToObj.GetInt64(szInfo);

                // Exchange reads and zeroes Flow in one step, so bytes Main adds afterwards wait
                // for the next tick. E.g. file text 1500 and Flow 300 write 1800.
                monthFlow += System.Threading.Interlocked.Exchange(ref Flow, 0);

                byte[] byData = System.Text.Encoding.Default.GetBytes(monthFlow.ToString());
                FileStream myf = new FileStream(savefile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                myf.SetLength(0);
                myf.Write(byData, 0, byData.Length);
                myf.Close();
                myf.Dispose();
            }
            
        }
    }
}
