// 替身（stand-in）：代替 Windows 的服务控制管理器（SCM）启动、停止服务 AlraVan（Fendanor.WindowsService.exe）。
// Mono 的 mono-service 把 ApplicationBase 设成没有结尾 "/" 的当前目录，程序以 ApplicationBase + "config.xml" 读设置便找不到。
// 这里像 SCM 起服务进程那样，为服务建一个应用程序域：ApplicationBase 是服务可执行文件所在目录（以 "/" 结尾），配置文件是它的
// .exe.config；在其中创建服务类（ServiceBase 的子类）的实例，调用 OnStart(args)；收到 SIGTERM 或 Ctrl+C（SIGINT）时调用 OnStop()。
// 用法：mono <服务的目录>/ServiceControlManager.exe Fendanor.WindowsService.exe [启动参数…]（服务的可执行文件相对于本程序所在目录）
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Mono.Unix;
using Mono.Unix.Native;

namespace ServiceControlManager
{
    /// <summary>
    /// 服务控制管理器（替身）：在服务的应用程序域里创建服务并启动、停止它
    /// </summary>
    public class Program : MarshalByRefObject
    {
        #region 字段
        /// <summary>
        /// 服务
        /// </summary>
        private ServiceBase service;
        #endregion

        #region 入口
        static void Main(string[] args)
        {
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[0]));
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(exe) + "/";
            setup.ConfigurationFile = exe + ".config";
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(exe), null, setup);
            Program host = (Program)domain.CreateInstanceFromAndUnwrap(typeof(Program).Assembly.Location, typeof(Program).FullName);
            host.Start(exe, args.Skip(1).ToArray());
            UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
            host.Call("OnStop");
        }
        #endregion

        #region 启动停止
        /// <summary>
        /// 载入服务的可执行文件，创建服务并调用 OnStart
        /// </summary>
        public void Start(string exe, string[] args)
        {
            // Unlike the Windows SCM, which runs the service executable's own Main, this stub
            // never calls Main: it creates the first ServiceBase subclass that GetTypes lists,
            // using its parameterless constructor.
            Type type = Assembly.LoadFrom(exe).GetTypes().First(t => t.IsSubclassOf(typeof(ServiceBase)));
            service = (ServiceBase)Activator.CreateInstance(type);
            Call("OnStart", new object[] { args });
        }

        /// <summary>
        /// 调用服务受保护的方法
        /// </summary>
        public void Call(string name, params object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
        #endregion
    }
}
