using System.ServiceProcess;

namespace FaceTimeTraceWinService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs MainService under the Service Control Manager; the call blocks until the
            // service stops.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                /* تنظیمات اولیه سرویس  */
                new MainService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
