/*
 * Covers the service shell. A subclass reaches the protected start and stop of MainService to
 * inspect the Quartz schedule it sets up. ProjectInstaller is taken through install, commit and
 * uninstall to check the service registration.
 */
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using FaceTimeTraceWinService.Business;
using Quartz;
using Xunit;

namespace FaceTimeTraceWinService.Tests
{
    public class ServiceTests
    {
        private class StartedService : MainService
        {
            public void Start()
            {
                OnStart(new string[0]);
                // Joining m_thread makes the scheduling finish before the assertions read the
                // scheduler.
                m_thread.Join();
            }

            public void StopService()
            {
                OnStop();
            }
        }

        [Fact]
        public void StartSchedulesExecuteJobAtTheConfiguredIntervalAndStopShutsTheSchedulerDown()
        {
            var service = new StartedService();
            service.Start();

            var trigger = (ISimpleTrigger)service.scheduler.GetTrigger(new TriggerKey("TriggerIdentity_1_Face")).Result;
            Assert.Equal(System.TimeSpan.FromHours(2), trigger.RepeatInterval);
            // In Quartz, -1 means the trigger repeats without end.
            Assert.Equal(-1, trigger.RepeatCount);
            // The first run should fall about a minute from now. The 50 to 61 second range leaves
            // room for the time spent starting.
            Assert.InRange(trigger.StartTimeUtc - System.DateTimeOffset.UtcNow, System.TimeSpan.FromSeconds(50), System.TimeSpan.FromSeconds(61));
            Assert.Equal(typeof(ExecuteJob), service.scheduler.GetJobDetail(trigger.JobKey).Result.JobType);
            Assert.True(service.scheduler.IsStarted);

            service.StopService();
            Assert.True(service.scheduler.IsShutdown);
        }

        [Fact]
        public void InstallerInstallsTheServiceUnderTheNameItRunsAs()
        {
            var project = new ProjectInstaller { Context = new InstallContext() };
            var state = new Hashtable();
            project.Install(state);
            project.Commit(state);

            var serviceInstaller = project.Installers.OfType<ServiceInstaller>().Single();
            // A fresh MainService supplies the name the service runs under, which the installer
            // must use.
            Assert.Equal(new MainService().ServiceName, serviceInstaller.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
            Assert.True(serviceInstaller.DelayedAutoStart);
            Assert.Equal(ServiceAccount.LocalSystem, project.Installers.OfType<ServiceProcessInstaller>().Single().Account);

            // Uninstalls with the same saved state that Install filled.
            project.Uninstall(state);
        }
    }
}
