using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fendanor.Data;
using Fendanor.Utility;
using TalvaTro;
using Xunit;

namespace Fendanor.Tests
{
    /// <summary>
    /// 更新程序 TalvaTro 与 ConfigService.CheckUpdate，对着更新服务器的替身
    /// </summary>
    public class UpdaterTests
    {
        public UpdaterTests()
        {
            Xvfb.Ensure();
            Db.Reset();
        }

        /// <summary>
        /// 在本进程中打开更新窗体，处理消息直到窗体关闭、done 成立或超时
        /// </summary>
        private static UpdateForm RunUpdater(Func<UpdateForm, bool> done)
        {
            UpdateForm form = new UpdateForm();
            form.Show();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!form.IsDisposed && !done(form) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return form;
        }

        /// <summary>
        /// 窗体上的提示
        /// </summary>
        private static string Label(UpdateForm form)
        {
            return form.Controls.Find("labUpdateFile", true)[0].Text;
        }

        /// <summary>
        /// 更新程序停下、显示退出面板（或关闭）为止
        /// </summary>
        private static UpdateForm RunUntilStopped()
        {
            return RunUpdater(f => f.Controls.Find("paneButton", true)[0].Visible);
        }

        /// <summary>
        /// 更新程序停在一条提示上、显示退出面板时的提示
        /// </summary>
        private static string StoppedMessage()
        {
            using (UpdateForm form = RunUntilStopped())
            {
                Assert.True(form.Controls.Find("paneButton", true)[0].Visible);
                return Label(form);
            }
        }

        /// <summary>
        /// 另起一个主程序（替身 stubs/Fendanor），等它在 Fendanor.log 记下第 n 次启动
        /// </summary>
        private static void StartMainProgram(string work, int n)
        {
            // 由 sh 另起：Mono 对自己启动的子进程报出另一种进程名
            Db.Run("sh", "-c \"cd '" + work + "' && ./Fendanor.exe >/dev/null 2>&1 &\"");
            for (int i = 0; i < 100 && Starts(work).Length < n; i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// 主程序替身的历次启动
        /// </summary>
        private static string[] Starts(string work)
        {
            string log = Path.Combine(work, "Fendanor.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void UpdaterSaysNoUpdateWhenTheFileListIsEmpty()
        {
            using (new CloudServer("--version 1.0.0"))
            {
                Assert.Equal("现在的版本已是最新版本，无需更新！", StoppedMessage());
            }
        }

        [Fact]
        public void UpdaterFailsToInitialiseWhenTheServerCannotBeReached()
        {
            CloudServer.PointSettingsAt("http://127.0.0.1:" + Service.FreePort() + "/");
            Assert.Equal("初始化主程序信息失败！", StoppedMessage());
        }

        [Fact]
        public void UpdaterReplacesTheFilesAndRestartsTheMainProgram()
        {
            string app = AppDomain.CurrentDomain.BaseDirectory;
            string backup = app + "backup_" + DateTime.Now.ToString("yyyy-MM-dd");
            string work = Path.Combine(Path.GetTempPath(), "fendanor-updater-" + Guid.NewGuid().ToString("N"));
            string files = Path.Combine(work, "files");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(files, "readme.txt"), "new readme");
            File.WriteAllText(Path.Combine(files, "history.txt"), "1.0.1");
            File.WriteAllText(app + "readme.txt", "old readme");
            File.Copy(Path.Combine(Db.Root, "stubs", "Fendanor", "Fendanor.exe"), Path.Combine(work, "Fendanor.exe"));
            string cwd = Environment.CurrentDirectory;
            string version = AppUtility.ReadAppConfig("softVersion");
            Environment.CurrentDirectory = work;
            // 服务 AlraVan 在运行（服务控制管理器的替身看进程的命令行）：更新程序经 cmd.exe 先停后启它
            Process service = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" Fendanor.WindowsService.exe") { UseShellExecute = false, RedirectStandardInput = true });
            try
            {
                int tries = 0;
                using (new CloudServer("--version 1.0.1 --files \"" + files + "\""))
                {
                    UpdateForm form;
                    while (true)
                    {
                        StartMainProgram(work, ++tries);
                        form = RunUntilStopped();
                        // 机器忙时，Mono 逐个读进程名之际恰有别的进程退出，CloseMainApp 便报"关闭主程序失败！"：再试
                        if (form.IsDisposed || tries == 3 || Label(form) != "关闭主程序失败！")
                        {
                            break;
                        }
                        form.Dispose();
                    }
                    Assert.True(form.IsDisposed, form.IsDisposed ? "" : Label(form));
                }
                Assert.Equal("new readme", File.ReadAllText(app + "readme.txt"));
                Assert.Equal("1.0.1", File.ReadAllText(app + "history.txt"));
                Assert.Equal("old readme", File.ReadAllText(Path.Combine(backup, "readme.txt")));
                Assert.False(Directory.Exists(app + "tempFile"));
                Assert.Equal("1.0.1", AppUtility.ReadAppConfig("softVersion"));
                Assert.Equal(tries + 1, Starts(work).Length);
            }
            finally
            {
                service.Kill();
                foreach (string line in Starts(work))
                {
                    Db.Run("sh", "-c \"kill " + line.Split(' ')[3] + " 2>/dev/null; true\"");
                }
                Environment.CurrentDirectory = cwd;
                AppUtility.WriteAppConfig("softVersion", version);
                File.Delete(app + "readme.txt");
                File.Delete(app + "history.txt");
                if (Directory.Exists(backup))
                {
                    Directory.Delete(backup, true);
                }
                Directory.Delete(work, true);
            }
        }

        [Fact]
        public void CheckUpdateOffersAnotherVersionOnly()
        {
            string newVersion, content;
            using (new CloudServer("--version 2.0 --content 修正了结账"))
            {
                Assert.True(ConfigService.CheckUpdate(out newVersion, out content));
                Assert.Equal("2.0", newVersion);
                Assert.Equal("修正了结账", content);
            }
            using (new CloudServer("--version 1.0.0"))
            {
                Assert.False(ConfigService.CheckUpdate(out newVersion, out content));
            }
        }

        [Fact]
        public void CheckUpdateOffersAnUpdateOnlyToItsTargetVersion()
        {
            string newVersion, content;
            using (new CloudServer("--version 2.0 --target 0.9"))
            {
                Assert.False(ConfigService.CheckUpdate(out newVersion, out content));
            }
            using (new CloudServer("--version 2.0 --target 1.0.0"))
            {
                Assert.True(ConfigService.CheckUpdate(out newVersion, out content));
            }
        }
    }
}
