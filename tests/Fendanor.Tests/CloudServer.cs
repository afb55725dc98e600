/*
 * Runs the Python cloud script as a child process on a free local port and points the apiHost,
 * mobileHost and memberSyncServer settings at it. The script writes what it receives into a
 * per-instance temp JSON file, which Data reads back. Dispose kills the process and deletes that
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Fendanor.Data;
using Newtonsoft.Json.Linq;

namespace Fendanor.Tests
{
    /// <summary>
    /// 云端服务器的替身 stubs/cloud/cloud.py：在空闲端口启动，apiHost、mobileHost、memberSyncServer 指向它
    /// </summary>
    public class CloudServer : IDisposable
    {
        #region 字段
        /// <summary>
        /// 地址，如 http://127.0.0.1:端口/
        /// </summary>
        public readonly string Url;

        /// <summary>
        /// 替身写入收到数据的文件
        /// </summary>
        private readonly string dataFile = Path.Combine(Path.GetTempPath(), "fendanor-cloud-" + Guid.NewGuid().ToString("N") + ".json");

        private readonly Process process;
        #endregion

        #region 构造函数
        /// <summary>
        /// 启动替身（args 为更新服务器的选项，如 --version 2.0），并让三个服务器设置指向它
        /// </summary>
        public CloudServer(string args = "")
        {
            int port = Service.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            string script = Path.Combine(Db.Root, "stubs", "cloud", "cloud.py");
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + script + "\" " + port + " --data \"" + dataFile + "\" " + args) { UseShellExecute = false, RedirectStandardError = true };
            // Mono 不论 LANG 都以 UTF-8 传参数，Python 却按 LANG（zh_CN.GBK）解码：让它按 UTF-8 读
            psi.EnvironmentVariables["PYTHONUTF8"] = "1";
            process = Process.Start(psi);
            // Standard error is redirected and drained by an empty handler, so the child never
            // blocks on a full pipe.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Waits at most 100 × 50 ms, about 5 seconds, for the port to accept connections.
            for (int i = 0; i < 100 && !Service.Listening(port); i++)
            {
                Thread.Sleep(50);
            }
            PointSettingsAt(Url);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 替身收到的数据（houses、bills、members、consumes、recharges）
        /// </summary>
        public JObject Data
        {
            // Data is read anew on every access. Until the script writes, it is an empty object,
            // so lookups give null rather than throwing.
            get { return File.Exists(dataFile) ? JObject.Parse(File.ReadAllText(dataFile)) : new JObject(); }
        }

        /// <summary>
        /// 让 apiHost、mobileHost、memberSyncServer 指向 url，并重新读取设置
        /// </summary>
        public static void PointSettingsAt(string url)
        {
            ConfigService.SetValue("apiHost", url);
            ConfigService.SetValue("mobileHost", url);
            ConfigService.SetValue("memberSyncServer", url);
            // Init rereads the settings; the new hosts take effect only after it.
            ConfigService.Init();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(dataFile);
        }
        #endregion
    }
}
