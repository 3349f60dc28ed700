/*
 * Runs as a Windows service. On start it calls two routines of the SBXPCDLL1 class, starts the
 * default Quartz scheduler and hooks an app-domain handler that logs unhandled exceptions. It then
 * passes the scheduler to Business.Job.Create on a separate thread. The scheduler field is the
 * shared state: OnStart sets it before that thread begins, and OnStop shuts it down. OnStart,
 * ServiceMain and OnStop each wrap their work so that failures are logged through the static NLog
 * logger instead of being thrown to the service host.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using NLog;
using Quartz;
using Quartz.Impl;
using Quartz.Xml;

namespace FaceTimeTraceWinService
{

    public partial class MainService : ServiceBase
    {
        /// <summary>
        /// Static, so every instance and the exception handler write to one logger named after this
        /// class.
        /// </summary>
        public static NLog.Logger log = LogManager.GetCurrentClassLogger();
        protected Thread m_thread;
        public IScheduler scheduler;

        public MainService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {

                SBXPCFCCOVDll.SBXPCDLL1.DotNET();
                SBXPCFCCOVDll.SBXPCDLL1._DisableTranseiveCallback();
                log.Info("Start FaceTimeTraceWinService ...");
                // ایجاد کوارتز و راه اندازی
                log.Info("Start Quartz Service");
                // Result blocks OnStart until the scheduler is built; if building fails, the
                // exception goes to the catch below and no worker thread is started.
                scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
                // Started before any jobs are created, so jobs scheduled later in ServiceMain can
                // fire as soon as their triggers allow.
                scheduler.Start();
                log.Info("Quartz Service is started successfully");

                // The handler covers the whole app domain, so it also logs exceptions that escape
                // the worker thread. It does not stop the process from ending.
                AppDomain.CurrentDomain.UnhandledException += currentDomain_UnhandledException;
                log.Info("add currentDomain_UnhandledException");

                // start a thread to do the main service work
                // Job creation runs on its own thread so OnStart returns without waiting for it.
                m_thread = new Thread(ServiceMain);
                m_thread.Start();
                base.OnStart(args);
            }
            catch (Exception ex)
            {
                log.Error("error in OnStart method");
                log.Error(ex);
            }
        }

        protected void ServiceMain()
        {
            log.Info("ServiceMain is Started ... ");
            try
            {
                // The scheduler is non-null here because this thread starts only after OnStart has
                // assigned it.
                Business.Job.Create(scheduler);
            }
            catch (Exception ex)
            {
                log.Error("error in ServiceMain method");
                log.Error(ex);
            }
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                log.Info("logging Error in currentDomain_UnhandledException");

                // If the thrown object is not an Exception, this cast throws and the catch below
                // logs that failure instead.
                Exception ex = (Exception)e.ExceptionObject;
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                log.Error(ex);

            }
            catch (Exception ex)
            {
                log.Info("error exception in currentDomain_UnhandledException");
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                log.Error(ex);
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Wait blocks OnStop until Quartz has shut down; Shutdown() with no argument does
                // not wait for running jobs to finish.
                scheduler.Shutdown().Wait();
                log.Info("... FaceTimeTraceWinService is Stopped");
            }
            catch (Exception ex)
            {
                log.Error("error in OnStop method");
                log.Error(ex);
            }
        }
    }
}
