/*
 * Entry point that hands a single AlraVan instance to the service control manager.
 */
using System.ServiceProcess;

namespace Fendanor.WindowsService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new AlraVan() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
