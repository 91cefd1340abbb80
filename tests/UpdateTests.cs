/*
 * Runs Update.exe under Mono in a fresh GUID-named temporary folder. The constructor lays out a
 * package holding Update.exe and a fastosapi folder of new files, copies an installation from the
 * repository, and writes Path.dat under a fake SystemDrive naming that installation. Run starts
 * Update.exe with SystemDrive set to that fake folder and stdin closed, and returns all its
 * standard output. The tests check the messages in that output and whether the installed files
 * were replaced. Dispose deletes the whole temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FastOSAPI.Tests
{
    // Runs Update.exe as its users do, on a package and an installation laid in a temporary folder.
    public class UpdateTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        private readonly string package;
        private readonly string install;

        public UpdateTests()
        {
            package = Path.Combine(dir, "package");
            install = Path.Combine(dir, "FastOSAPI");
            Directory.CreateDirectory(Path.Combine(package, "fastosapi", "WebSite"));
            System.IO.File.WriteAllText(Path.Combine(package, "fastosapi", "FastOSAPI.txt"), "new");
            System.IO.File.WriteAllText(Path.Combine(package, "fastosapi", "WebSite", "index.html"), "new site");
            // Update.exe must already be built in Debug for net48, or the copy throws.
            System.IO.File.Copy(Path.Combine(Site.Root, "002_Update/src/bin/Debug/net48/Update.exe"), Path.Combine(package, "Update.exe"));
            // cp -r copies the whole folder; waiting for it ensures the installation exists before
            // the next line writes into it.
            Process.Start("cp", "-r \"" + Path.Combine(Site.Root, "stubs/FastOSAPI") + "\" \"" + install + "\"").WaitForExit();
            // The installed file reads "old" and the package's reads "new", so the tests can tell
            // whether the update copied it.
            System.IO.File.WriteAllText(Path.Combine(install, "FastOSAPI.txt"), "old");
            Directory.CreateDirectory(Path.Combine(dir, "SystemDrive", "Program Files", "FastOSAPI"));
            PointAt(install);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UpdatesTheInstallationAndRestartsIt()
        {
            var service = Path.Combine(dir, "fastosapiservice");
            // A copy of sleep named fastosapiservice, kept running for 60 s, is a live process
            // under that name.
            System.IO.File.Copy("/bin/sleep", service);
            var running = Process.Start(service, "60");

            var output = Run();

            // Update.exe must end that process within 5 s; the output is shown if it does not.
            Assert.True(running.WaitForExit(5000), output);
            Assert.Contains("ReInstall.bat (stand-in) ran", output);
            Assert.Contains("服务启动完成", output);
            Assert.Contains("完成本次更新", output);
            Assert.Equal("new", System.IO.File.ReadAllText(Path.Combine(install, "FastOSAPI.txt")));
            Assert.Equal("new site", System.IO.File.ReadAllText(Path.Combine(install, "WebSite", "index.html")));
        }

        [Fact]
        public void StopsWithoutCopyingWhenAFolderIsMissing()
        {
            var missing = Path.Combine(dir, "missing");
            // Path.dat now names a folder that does not exist.
            PointAt(missing);
            Assert.Contains("FastOSAPI安装目录" + missing + "不存在", Run());
            // The missing folder must not be created by the run.
            Assert.False(Directory.Exists(missing));

            PointAt(install);
            // With the update folder gone, the run must stop and leave the installed file as it
            // was.
            Directory.Delete(Path.Combine(package, "fastosapi"), true);
            Assert.Contains("找不到FastOSAPI更新目录", Run());
            Assert.Equal("old", System.IO.File.ReadAllText(Path.Combine(install, "FastOSAPI.txt")));
        }

        [Fact]
        public void StopsWhenASubfolderCannotBeCopied()
        {
            // A plain file named WebSite sits where the update has a folder, so copying that
            // subfolder fails.
            System.IO.File.WriteAllText(Path.Combine(install, "WebSite"), "a file where the update has a folder");

            var output = Run();

            Assert.Contains("文件更新失败", output);
            // After the failure the run must go no further.
            Assert.DoesNotContain("ReInstall.bat", output);
            Assert.DoesNotContain("完成本次更新", output);
        }

        private void PointAt(string folder)
        {
            System.IO.File.WriteAllText(Path.Combine(dir, "SystemDrive", "Program Files", "FastOSAPI", "Path.dat"), folder + "\r\n");
        }

        private string Run()
        {
            // The package folder is the working directory, so Update.exe finds its files relative
            // to it.
            var start = new ProcessStartInfo("mono", "Update.exe")
            {
                WorkingDirectory = package,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Makes Mono match paths case-insensitively and accept backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["SystemDrive"] = Path.Combine(dir, "SystemDrive");
            using (var update = Process.Start(start))
            {
                // Closing stdin makes any wait for a key press end at once instead of hanging the
                // test.
                update.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
                // child.
                var output = update.StandardOutput.ReadToEnd();
                update.WaitForExit();
                return output;
            }
        }
    }
}
