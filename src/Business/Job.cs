/*
 * Registers one repeating Quartz job that polls the face devices: the interval is read from
 * configuration, then an ExecuteJob detail and a simple trigger are built, first firing one minute
 * after this call and then repeating forever at that interval. Errors are logged and rethrown to
 * the caller.
 */
using System;
using FaceTimeTraceWinService.Model;
using NLog;
using Quartz;

namespace FaceTimeTraceWinService.Business
{
    public class Job
    {
        public static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static void Create(IScheduler scheduler)
        {
            try
            {
                // SchedulerTime is parsed as a TimeSpan, so "01:30:00" gives 90 minutes; a missing
                // setting becomes a placeholder that fails parsing, as does any malformed value,
                // and both fall back to two hours.
                string _time = System.Configuration.ConfigurationManager.AppSettings["SchedulerTime"];
                if (_time == null)
                {
                    _time = "Not Found";
                }



                log.Info("start creating Job of Scheduler");

                TimeSpan interval = TimeSpan.Zero;
                if (!TimeSpan.TryParse(_time, out interval))
                {
                    interval = new TimeSpan(2, 0, 0);// the default interval is 2 hours

                }

                var attID = "Job_1";
                var attTriggerID = "TriggerIdentity_1";


                // First run is one minute after scheduling; the log line below computes this time
                // again, so it can differ slightly.
                DateTimeOffset sTime = new DateTimeOffset(DateTime.Now.AddMinutes(1));

                IJobDetail ExecuteFace =
                    JobBuilder.Create<ExecuteJob>()
                   .WithIdentity(attID + "_Face")
                        .Build();

                // ForJob must name the same identity as the job detail, "Job_1_Face"; the interval
                // is converted to whole seconds, so two hours gives 7200.
                ITrigger trigger =
                TriggerBuilder.Create()
                    .WithIdentity(attTriggerID + "_Face")
                    .StartAt(sTime)
                    .WithSimpleSchedule(x => x.WithIntervalInSeconds((int)interval.TotalSeconds).RepeatForever())
                        .ForJob(attID + "_Face")
                    .Build();

                scheduler.ScheduleJob(ExecuteFace, trigger);

                log.Info("New Job is created Successfully");
                log.Info("First Time of Job Executing =" + DateTime.Now.AddMinutes(1).ToString("s"));
                log.Info("after first Execution, the job will be execute on every period of time =" + interval.ToString(@"hh\:mm\:ss"));
            }
            catch (Exception e)
            {
                log.Error("error in Job.Create Method");
                log.Error(e);
                throw e;
            }
        }

    }
}
