/*
 * Updates an installed FastOSAPI from a "fastosapi" folder placed next to this executable. Main
 * finds the install directory from a Path.dat file or, failing that, the registry, and stops
 * before changing anything if it cannot. It then kills the running FastOSAPI processes, copies the
 * update tree over the install with Copy, and runs the HttpModule reinstall script elevated. Last,
 * it starts the FastOSAPIService Windows service. Each failure is reported on the console and
 * waits for a key before exiting.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace Update
{
    class Program
    {
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Stays empty until Main fills it; an empty value is treated as "install path not found".
        /// </summary>
        private static string FastOSAPISetupPath = "";
        /// <summary>
        /// 复制文件或文件夹
        /// </summary>
        /// <param name="sourceFolder">源文件目录</param>
        /// <param name="destFolder">目的目录</param>
        public static int Copy(string sourceFolder, string destFolder)
        {
            // Returns 1 on success and -1 on any exception, so callers compare against 1. Files
            // copied before a failure stay in place, and nothing is rolled back.
            try
            {
                //如果目标路径不存在,则创建目标路径
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }
                //得到原文件根目录下的所有文件
                string[] files = Directory.GetFiles(sourceFolder);
                // Files are overwritten because the third argument is true; files in the
                // destination that are absent from the source are left alone.
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    File.Copy(file, dest, true);//复制文件
                }
                //得到原文件根目录下的所有文件夹
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    // The first failing subfolder stops the whole copy, so later sibling folders
                    // are not copied.
                    if (Copy(folder, dest) != 1)//构建目标路径,递归复制文件
                    {
                        return -1;
                    }
                }
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("更新文件出现错误；" + ex.Message);
                return -1;
            }

        }

        static void Main(string[] args)
        {
            Console.WriteLine("正在验证环境...");
            if (!Directory.Exists(AppPath + "\\fastosapi"))
            {
                Console.WriteLine("找不到FastOSAPI更新目录：" + AppPath + "\\fastosapi，终止更新，按任意键退出...");
                Console.ReadKey(true);
                return;
            }
            #region 获取安装路径
            string SYSTEMDRIVE = Environment.GetEnvironmentVariable("SystemDrive");
            string PathFilePath = SYSTEMDRIVE + "\\Program Files\\FastOSAPI\\Path.dat";
            // Path.dat takes precedence over the registry; Trim removes any trailing newline in
            // the file.
            if (File.Exists(PathFilePath))
            {
                FastOSAPISetupPath = File.ReadAllText(PathFilePath).Trim();
            }
            else
            {
                RegistryKey rkLocalMachine = Registry.LocalMachine;
                // If the key or value is missing, the exception is swallowed and the path stays
                // empty, which the check below reports.
                try
                {
                    RegistryKey rkPath = rkLocalMachine.OpenSubKey(@"SOFTWARE\FastOSAPI");
                    FastOSAPISetupPath = rkPath.GetValue("Path").ToString();
                }
                catch { }
            }
            #endregion

            if (string.IsNullOrEmpty(FastOSAPISetupPath))
            {
                Console.WriteLine("获取FastOSAPI安装目录失败，终止更新，按任意键退出...");
                Console.ReadKey(true);
                return;
            }
            if (!Directory.Exists(FastOSAPISetupPath))
            {
                Console.WriteLine("FastOSAPI安装目录" + FastOSAPISetupPath + "不存在，终止更新，按任意键退出...");
                Console.ReadKey(true);
                return;
            }
            Console.WriteLine("环境验证通过...");
            Console.WriteLine("正在停止服务...");
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                // The substring test is a cheap prefilter; only the three exact lower-cased names
                // below are killed.
                if(process.ProcessName.ToLower().IndexOf("fastosapi") > -1)
                {
                    if(process.ProcessName.ToLower() == "fastosapirmservice" || process.ProcessName.ToLower() == "fastosapiservice" || process.ProcessName.ToLower() == "fastosapi")
                    {
                        Console.WriteLine("正在停止" + process.ProcessName);
                        //进程关闭
                        process.Kill();
                        // Kill returns before the process has exited, so these pauses give
                        // processes time to end before their files are overwritten.
                        Thread.Sleep(1000);
                    }
                }
            }
            Console.WriteLine("服务停止完成...");
            Thread.Sleep(1000);

            Console.WriteLine("正在更新文件...");
            Thread.Sleep(1000);

            if (Copy(AppPath + "\\fastosapi", FastOSAPISetupPath) != 1)
            {
                Console.WriteLine("文件更新失败，终止更新，按任意键退出...");
                Console.ReadKey(true);
                return;
            }
            Console.WriteLine("文件更新完成...");

            Console.WriteLine("正在更新FastOSAPIHttpModule...");
            Process process2 = new Process();
            process2.StartInfo.FileName = FastOSAPISetupPath + "\\WebSiteTools\\HttpModule\\ReInstall.bat";
            process2.StartInfo.WorkingDirectory = FastOSAPISetupPath + "\\WebSiteTools\\HttpModule";
            process2.StartInfo.UseShellExecute = true;  //是否使用操作系统shell启动
            process2.StartInfo.CreateNoWindow = false; //显示dos窗口 
            // With UseShellExecute set to true, the "runas" verb asks Windows for elevation, which
            // may show a consent prompt.
            process2.StartInfo.Verb = "runas";
            process2.Start();
            // Blocks until the batch file finishes, so the service is started only after the
            // module is reinstalled.
            process2.WaitForExit();
            Console.WriteLine("FastOSAPIHttpModule更新完成...");

            Console.WriteLine("正在启动服务...");
            ServiceController sc = new ServiceController("FastOSAPIService");
            sc.Refresh();
            sc.Start();
            // Throws a timeout exception if the service is not running within 10 seconds; nothing
            // here catches it.
            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
            Console.WriteLine("服务启动完成...");

            Console.WriteLine("完成本次更新，感谢您的使用，按任意键退出...");
            Console.ReadKey(true);

        }
    }
}
