/*
 * Starts at most one Xvfb per test process when DISPLAY is unset and exports its display number
 * through DISPLAY. It kills the server when the domain unloads or the process exits.
 */
using System;
using System.Diagnostics;

namespace Fendanor.Tests
{
    /// <summary>
    /// 测试用的 X 服务器：Mono 的 WinForms 在一个进程里只连一个显示，所以没有 DISPLAY 时整个测试进程共用一个 Xvfb，进程结束时关闭
    /// </summary>
    public static class Xvfb
    {
        private static Process process;

        public static void Ensure()
        {
            // Serialises concurrent test classes so only one server is started.
            lock (typeof(Xvfb))
            {
                if (process != null || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    return;
                }
                // Xvfb 自己挑一个空闲的显示号，就绪后写到标准输出
                process = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                // Draining stderr asynchronously keeps a full pipe buffer from stalling Xvfb.
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                // ReadLine blocks until Xvfb reports its number; e.g. "99" becomes ":99".
                Environment.SetEnvironmentVariable("DISPLAY", ":" + process.StandardOutput.ReadLine());
                EventHandler stop = (s, e) =>
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                };
                AppDomain.CurrentDomain.DomainUnload += stop;
                AppDomain.CurrentDomain.ProcessExit += stop;
            }
        }
    }
}
