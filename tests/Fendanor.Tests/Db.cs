/*
 * Shared test support for every fixture. It finds the repository root by walking up from the test
 * output directory, and its static constructor patches the AppDomain base path and PATH once.
 * Reset rebuilds the database through a shell script and then reloads settings, while Exec and
 * Scalar run raw SQL through MySqlHelper. Parallel runs are disabled for the assembly because all
 * test classes share one database and the static ConfigService.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Fendanor.Data;
using Fendanor.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fendanor.Tests
{
    /// <summary>
    /// 测试用数据库：由 db/start.sh 启动 MariaDB 并重建 queyou，再由程序自己的 ConfigService.Init 读取 config.xml 与设置
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// 仓库根目录
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        static Db()
        {
            // xunit 在 Mono 下建立的 AppDomain 的 ApplicationBase 没有结尾的 "/"（Windows 上有），程序以 ApplicationBase + "config.xml" 读取设置
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AppDomain.CurrentDomain, null);
            // TrimEnd followed by the append leaves exactly one trailing '/', whether or not the
            // base already ended with one.
            setup.ApplicationBase = setup.ApplicationBase.TrimEnd('/') + "/";
            // 备份与更新程序经 AppUtility.StartCmd 调用的 cmd.exe 是替身 stubs/cmd，如 README 中服务与更新程序的命令那样放进 PATH
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "cmd") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// 重建数据库并初始化设置
        /// </summary>
        public static void Reset()
        {
            // The reset must succeed before Init runs; if it fails, Run throws with the script's
            // output.
            Run("bash", Path.Combine(Root, "db", "start.sh") + " reset");
            string port = Environment.GetEnvironmentVariable("FENDANOR_DB_PORT");
            // When FENDANOR_DB_PORT is set, Port=3308 in the stored connection string is rewritten
            // and saved before Init reads it. If the string does not contain Port=3308, Replace
            // changes nothing.
            if (!string.IsNullOrEmpty(port))
            {
                AppUtility.WriteAppConfig("connectionString", AppUtility.ReadAppConfig("connectionString").Replace("Port=3308", "Port=" + port));
            }
            ConfigService.Init();
        }

        /// <summary>
        /// 执行 SQL
        /// </summary>
        public static int Exec(string sql)
        {
            return MySqlHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 查询单个值
        /// </summary>
        public static string Scalar(string sql)
        {
            object o = MySqlHelper.ExecuteScalar(sql);
            // A null result maps to null; a DBNull would instead become an empty string through
            // ToString.
            return o == null ? null : o.ToString();
        }

        /// <summary>
        /// 运行命令，失败时抛出异常
        /// </summary>
        public static string Run(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                // Ghostscript 等以 UTF-8 输出，不随 LANG（zh_CN.GBK）
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            using (Process p = Process.Start(psi))
            {
                // Stdout is read to the end before stderr, so output holds the two streams one
                // after the other in that order.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception(file + " " + args + " failed: " + output);
                }
                return output;
            }
        }

        private static string FindRoot(string dir)
        {
            // Climbs one directory per pass until Fendanor.sln is found. TrimEnd('/') makes
            // GetDirectoryName step to the parent instead of only dropping a trailing slash.
            while (!File.Exists(Path.Combine(dir, "Fendanor.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }
}
