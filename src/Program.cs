/*
 * Entry point: hands one Service1 instance to ServiceBase.Run, which blocks while the service
 * runs.
 */
using System.ServiceProcess;

namespace lorvitra
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
