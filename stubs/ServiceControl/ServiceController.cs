// 替身（stand-in）：代替 Windows 的服务控制管理器（只在非 Windows 上编入 TalvaTro，见 TalvaTro.csproj）。
// Mono 的 System.ServiceProcess.ServiceController.Status 抛出 NotImplementedException；UpdateForm 在命名空间 TalvaTro 中
// 写的 ServiceController 先取到这个类，UpdateForm 不用改。服务 AlraVan 即 Fendanor.WindowsService.exe：
// 有进程的命令行带着它（mono-service 或服务宿主所起）时，服务就是在运行。
using System;
using System.IO;
using System.ServiceProcess;

namespace TalvaTro
{
    /// <summary>
    /// 服务控制（替身）：查询服务是否在运行
    /// </summary>
    public class ServiceController
    {
        #region 字段
        /// <summary>
        /// 服务的可执行文件名
        /// </summary>
        private string exeName;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">服务名</param>
        public ServiceController(string name)
        {
            exeName = name.ToLower() == "alravan" ? "Fendanor.WindowsService.exe" : name + ".exe";
        }
        #endregion

        #region 属性
        /// <summary>
        /// 服务状态：有进程以服务的可执行文件运行时为 Running，否则为 Stopped
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                foreach (string dir in Directory.GetDirectories("/proc"))
                {
                    try
                    {
                        foreach (string arg in File.ReadAllText(dir + "/cmdline").Split('\0'))
                        {
                            if (Path.GetFileName(arg) == exeName)
                            {
                                return ServiceControllerStatus.Running;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //进程已结束或不是进程目录
                    }
                }
                return ServiceControllerStatus.Stopped;
            }
        }
        #endregion
    }
}
