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
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; a display must
        /// exist before any form is created.
        /// </summary>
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
            // The 60-second deadline stops a hung updater from blocking the run; on timeout the
            // form comes back still open, showing whatever it reached.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!form.IsDisposed && !done(form) && DateTime.Now < end)
            {
                // DoEvents lets the form's handlers run on this thread between checks of done; the
                // 10 ms sleep keeps the loop from spinning.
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
            // Find searches child controls recursively, and indexing [0] throws if no control has
            // that name.
            return form.Controls.Find("labUpdateFile", true)[0].Text;
        }

        /// <summary>
        /// 更新程序停下、显示退出面板（或关闭）为止
        /// </summary>
        private static UpdateForm RunUntilStopped()
        {
            // The && in RunUpdater tests IsDisposed first, so this predicate is never evaluated on
            // a closed form.
            return RunUpdater(f => f.Controls.Find("paneButton", true)[0].Visible);
        }

        /// <summary>
        /// 更新程序停在一条提示上、显示退出面板时的提示
        /// </summary>
        private static string StoppedMessage()
        {
            using (UpdateForm form = RunUntilStopped())
            {
                // Fails the test when the loop ended by timeout or by closing rather than by
                // stopping on the exit panel.
                Assert.True(form.Controls.Find("paneButton", true)[0].Visible);
                return Label(form);
            }
        }

        /// <summary>
        /// 更新程序停下或关闭为止；机器忙时，Mono 逐个读进程名之际恰有别的进程退出，CloseMainApp 便报"关闭主程序失败！"：再试，至多 3 次
        /// </summary>
        private static UpdateForm RunPastCloseMainApp()
        {
            UpdateForm form = RunUntilStopped();
            // tries starts at 1, so there are at most 3 runs in all; it retries only on that exact
            // message and only while the form is open.
            for (int tries = 1; tries < 3 && !form.IsDisposed && Label(form) == "关闭主程序失败！"; tries++)
            {
                // The stopped form is disposed before a new one starts, so only one updater window
                // is live.
                form.Dispose();
                form = RunUntilStopped();
            }
            return form;
        }

        /// <summary>
        /// 更新程序停下时的提示
        /// </summary>
        private static string UpdaterStoppedAt()
        {
            using (UpdateForm form = RunPastCloseMainApp())
            {
                // For these callers a closed form means the update completed, which counts as
                // failure here.
                Assert.False(form.IsDisposed, "更新程序已更新完毕并关闭");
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
            // Polls up to 100 × 50 ms, about 5 seconds, until the log has n lines; e.g. n = 2
            // waits for a second start. On timeout it returns silently and leaves detection to
            // later assertions.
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
            // The stub writes one line per start; a missing log counts as zero starts.
            string log = Path.Combine(work, "Fendanor.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void UpdaterSaysNoUpdateWhenTheFileListIsEmpty()
        {
            // The server offers the current version and no file list, so the updater stops on its
            // "already latest" message.
            using (new CloudServer("--version 1.0.0"))
            {
                Assert.Equal("现在的版本已是最新版本，无需更新！", StoppedMessage());
            }
        }

        [Fact]
        public void UpdaterFailsToInitialiseWhenTheServerCannotBeReached()
        {
            // Nothing listens on a free port, so the updater's initial request fails.
            CloudServer.PointSettingsAt("http://127.0.0.1:" + Service.FreePort() + "/");
            Assert.Equal("初始化主程序信息失败！", StoppedMessage());
        }

        [Fact]
        public void UpdaterReplacesTheFilesAndRestartsTheMainProgram()
        {
            string app = AppDomain.CurrentDomain.BaseDirectory;
            // The backup directory is named after today's date, matching the path asserted below.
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
            // Work becomes the current directory, where the main-program stub lives.
            Environment.CurrentDirectory = work;
            // 服务 AlraVan 在运行（服务控制管理器的替身看进程的命令行）：更新程序经 cmd.exe 先停后启它
            Process service = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" Fendanor.WindowsService.exe") { UseShellExecute = false, RedirectStandardInput = true });
            // The sh process above takes Fendanor.WindowsService.exe as $0, so that name appears
            // in its command line; read x blocks on the redirected stdin, keeping it alive until
            // Kill in finally.
            try
            {
                // Counts stub starts made by the test; one is added per attempt.
                int tries = 0;
                using (new CloudServer("--version 1.0.1 --files \"" + files + "\""))
                {
                    UpdateForm form;
                    while (true)
                    {
                        // Every attempt starts one more stub and waits for its log line before the
                        // updater runs.
                        StartMainProgram(work, ++tries);
                        form = RunUntilStopped();
                        // 机器忙时，Mono 逐个读进程名之际恰有别的进程退出，CloseMainApp 便报"关闭主程序失败！"：再试
                        if (form.IsDisposed || tries == 3 || Label(form) != "关闭主程序失败！")
                        {
                            // Stops retrying on success (form closed), after the third attempt, or
                            // on any other message.
                            break;
                        }
                        form.Dispose();
                    }
                    // When the form stayed open, the assertion text is the label, which shows
                    // where the updater stopped.
                    Assert.True(form.IsDisposed, form.IsDisposed ? "" : Label(form));
                }
                Assert.Equal("new readme", File.ReadAllText(app + "readme.txt"));
                Assert.Equal("1.0.1", File.ReadAllText(app + "history.txt"));
                // The replaced file's previous content must survive in the dated backup.
                Assert.Equal("old readme", File.ReadAllText(Path.Combine(backup, "readme.txt")));
                Assert.False(Directory.Exists(app + "tempFile"));
                Assert.Equal("1.0.1", AppUtility.ReadAppConfig("softVersion"));
                // E.g. one attempt means one start by the test plus one restart by the updater, so
                // 2 log lines.
                Assert.Equal(tries + 1, Starts(work).Length);
            }
            finally
            {
                service.Kill();
                foreach (string line in Starts(work))
                {
                    // The fourth space-separated field of each log line is passed to kill; errors
                    // are discarded and true keeps the exit status zero for stubs already gone.
                    Db.Run("sh", "-c \"kill " + line.Split(' ')[3] + " 2>/dev/null; true\"");
                }
                Environment.CurrentDirectory = cwd;
                // Restores the version so later tests, which expect 1.0.0, are unaffected.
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

        /// <summary>
        /// 一次更新的环境：临时目录 Work 作当前目录，内有主程序替身 Fendanor.exe（未运行）；服务 AlraVan 在运行，
        /// PATH 前加上 Work/bin，其中 net 的替身把参数记入 Work/net.log，mysqldump 的替身什么也不做；
        /// 更新服务器提供 names 这些文件（readme.txt 为 "new readme"，程序目录下原为 "old readme"）
        /// </summary>
        private sealed class Update : IDisposable
        {
            public readonly string App = AppDomain.CurrentDomain.BaseDirectory;
            public readonly string Work = Path.Combine(Path.GetTempPath(), "fendanor-updater-" + Guid.NewGuid().ToString("N"));
            private readonly string[] names;
            /// <summary>
            /// Field initializers run before the constructor body, so cwd, path and version capture
            /// the values from before Work, PATH and the update change them; Dispose restores them.
            /// </summary>
            private readonly string cwd = Environment.CurrentDirectory;
            private readonly string path = Environment.GetEnvironmentVariable("PATH");
            private readonly string version = AppUtility.ReadAppConfig("softVersion");
            private readonly Process service;
            private readonly CloudServer cloud;

            public Update(params string[] names)
            {
                this.names = names;
                string files = Path.Combine(Work, "files");
                string bin = Path.Combine(Work, "bin");
                Directory.CreateDirectory(files);
                Directory.CreateDirectory(bin);
                foreach (string name in names)
                {
                    // readme.txt gets the new text; every other name becomes a shell script that
                    // exits 0.
                    File.WriteAllText(Path.Combine(files, name), name == "readme.txt" ? "new readme" : "#!/bin/sh\nexit 0\n");
                }
                File.WriteAllText(App + "readme.txt", "old readme");
                File.Copy(Path.Combine(Db.Root, "stubs", "Fendanor", "Fendanor.exe"), Path.Combine(Work, "Fendanor.exe"));
                Script("net", "echo \"$*\" >> '" + Path.Combine(Work, "net.log") + "'");
                Script("mysqldump", "true");
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                Environment.CurrentDirectory = Work;
                service = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" Fendanor.WindowsService.exe") { UseShellExecute = false, RedirectStandardInput = true });
                cloud = new CloudServer("--version 1.0.1 --files \"" + files + "\"");
            }

            /// <summary>
            /// 可执行的脚本：*.exe 放在 Work（当前目录），其余放在 Work/bin
            /// </summary>
            public void Script(string name, string line)
            {
                // A "" middle segment leaves the path unchanged: "DataBaseUpdate.exe" goes to
                // Work/DataBaseUpdate.exe, and "net" goes to Work/bin/net.
                string file = Path.Combine(Work, name.EndsWith(".exe") ? "" : "bin", name);
                File.WriteAllText(file, "#!/bin/sh\n" + line + "\n");
                // The scripts need the execute bit to run as commands.
                Db.Run("chmod", "+x \"" + file + "\"");
            }

            /// <summary>
            /// net 收到的命令，每行一条
            /// </summary>
            public string NetCommands
            {
                // An empty string when net never ran.
                get { return File.Exists(Path.Combine(Work, "net.log")) ? File.ReadAllText(Path.Combine(Work, "net.log")) : ""; }
            }

            public void Dispose()
            {
                // The server stops first, then the service and stub processes, then environment
                // and files are restored.
                cloud.Dispose();
                service.Kill();
                foreach (string line in Starts(Work))
                {
                    Db.Run("sh", "-c \"kill " + line.Split(' ')[3] + " 2>/dev/null; true\"");
                }
                Environment.CurrentDirectory = cwd;
                Environment.SetEnvironmentVariable("PATH", path);
                AppUtility.WriteAppConfig("softVersion", version);
                File.Delete(App + "readme.txt");
                foreach (string name in names)
                {
                    // Removes every served file the updater may have copied; deleting a missing
                    // file does not throw.
                    File.Delete(App + name);
                }
                // The same date-based name as the updater's backup, recomputed here.
                string backup = App + "backup_" + DateTime.Now.ToString("yyyy-MM-dd");
                if (Directory.Exists(backup))
                {
                    Directory.Delete(backup, true);
                }
                Directory.Delete(Work, true);
            }
        }

        [Fact]
        public void UpdaterUpdatesAlsoWhenTheMainProgramIsNotRunning()
        {
            // No stub is started, so the main program is not running when the updater begins.
            using (Update update = new Update("readme.txt"))
            {
                using (UpdateForm form = RunPastCloseMainApp())
                {
                    Assert.True(form.IsDisposed, form.IsDisposed ? "" : Label(form));
                }
                Assert.Equal("new readme", File.ReadAllText(update.App + "readme.txt"));
                Assert.Equal("1.0.1", AppUtility.ReadAppConfig("softVersion"));
                // The only start logged is the updater's restart after updating.
                Assert.Single(Starts(update.Work));
            }
        }

        [Fact]
        public void FailedDatabaseUpdateKeepsTheOldFilesAndRestartsTheService()
        {
            using (Update update = new Update("readme.txt", "DataBaseUpdate.exe"))
            {
                // 当前目录下没有 DataBaseUpdate.exe：启动它时抛出异常
                Assert.Equal("更新程序时发生未知错误！", UpdaterStoppedAt());
                // After the failure the app's file is unchanged, and the service was stopped and
                // then started again.
                Assert.Equal("old readme", File.ReadAllText(update.App + "readme.txt"));
                Assert.Equal("stop alravan\nstart alravan\n", update.NetCommands);

                // 当前目录下的 DataBaseUpdate.exe 返回 0（成功为 1）
                File.Delete(update.App + "DataBaseUpdate.exe");
                // Script puts a .exe in Work, the current directory.
                update.Script("DataBaseUpdate.exe", "exit 0");
                Assert.Equal("更新数据库时发生未知错误！", UpdaterStoppedAt());
                Assert.Equal("old readme", File.ReadAllText(update.App + "readme.txt"));
                // net.log accumulates, so the second run adds a second stop/start pair.
                Assert.Equal("stop alravan\nstart alravan\nstop alravan\nstart alravan\n", update.NetCommands);
                // A failed database update leaves the recorded version as it was.
                Assert.Equal("1.0.0", AppUtility.ReadAppConfig("softVersion"));
            }
        }

        [Fact]
        public void CheckUpdateOffersAnotherVersionOnly()
        {
            string newVersion, content;
            using (new CloudServer("--version 2.0 --content 修正了结账"))
            {
                // A server version differing from the current 1.0.0 is offered, with the server's
                // version and content passed out.
                Assert.True(ConfigService.CheckUpdate(out newVersion, out content));
                Assert.Equal("2.0", newVersion);
                Assert.Equal("修正了结账", content);
            }
            using (new CloudServer("--version 1.0.0"))
            {
                // The server's version equals the current one, so there is no offer.
                Assert.False(ConfigService.CheckUpdate(out newVersion, out content));
            }
        }

        [Fact]
        public void CheckUpdateOffersAnUpdateOnlyToItsTargetVersion()
        {
            string newVersion, content;
            using (new CloudServer("--version 2.0 --target 0.9"))
            {
                // Target 0.9 differs from the current 1.0.0, so nothing is offered even though 2.0
                // is newer.
                Assert.False(ConfigService.CheckUpdate(out newVersion, out content));
            }
            using (new CloudServer("--version 2.0 --target 1.0.0"))
            {
                Assert.True(ConfigService.CheckUpdate(out newVersion, out content));
            }
        }
    }
}
