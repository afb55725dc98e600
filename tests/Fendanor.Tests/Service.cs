/*
 * Hosts the AlraVan service inside the test process: it picks a free loopback port for the e-menu,
 * stores it in the eMenuPort setting, calls the service's non-public OnStart through reflection
 * and waits for that port to accept connections, and Dispose calls OnStop. Tests wrap it in using
 * so that OnStop runs at the end of each test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Fendanor.Data;
using Fendanor.WindowsService;

namespace Fendanor.Tests
{
    /// <summary>
    /// 在测试进程里像服务控制管理器那样启动、停止 AlraVan 服务（电子菜单在一个空闲端口上）
    /// </summary>
    public sealed class Service : IDisposable
    {
        private readonly AlraVan service = new AlraVan();

        /// <summary>
        /// 电子菜单端口
        /// </summary>
        public readonly int Port = FreePort();

        public Service()
        {
            // Port is a field initializer, so it is already chosen when the constructor body
            // stores it as a setting.
            ConfigService.SetValue("eMenuPort", Port.ToString());
            // OnStart takes the string[] of start arguments, so the empty array is wrapped as the
            // single reflection argument.
            Call("OnStart", new object[] { new string[0] });
            // 电子菜单在自己的线程里打开
            for (int i = 0; i < 100 && !Listening(Port); i++)
            {
                // Waits at most 100 × 100 ms = 10 s; if the port never opens, the constructor
                // still returns without an error.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 电子菜单的地址
        /// </summary>
        public string Url(string path)
        {
            return "http://localhost:" + Port + "/" + path;
        }

        public void Dispose()
        {
            Call("OnStop");
        }

        /// <summary>
        /// 本机的一个空闲端口
        /// </summary>
        public static int FreePort()
        {
            // Binding port 0 lets the OS choose a free port; the listener is stopped at once so
            // the service can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// 本机的端口上是否有程序在监听
        /// </summary>
        public static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // A successful connect means something is listening; a refused connection
                    // raises SocketException.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private void Call(string name, params object[] args)
        {
            // OnStart and OnStop are non-public instance methods, hence these binding flags.
            typeof(AlraVan).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
    }
}
