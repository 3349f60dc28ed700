/*
 * Polls every face-type device on a Quartz schedule and copies its attendance records into the
 * database. Execute loads the device list, then picks one of two paths for the run by the current
 * hour: in configured hours each device is read with the full-log calls and only recent records
 * are added, otherwise the general-log calls are used and matching stored rows are replaced. Both
 * paths connect, record a DeviceLog timestamp, disable the terminal, drain records, re-enable and
 * disconnect before converting and saving, so the device is released before any database work. A
 * failure on one device is logged and the next device is still polled.
 */
using FaceTimeTraceWinService.Model;
using Quartz;
using SBXPCFCCOVDll;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Configuration;
using NLog;

namespace FaceTimeTraceWinService.Business
{
    class ExecuteJob : IJob
    {
        public static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Quartz calls this explicit interface member; it runs the whole poll synchronously and
        /// returns an already completed task, so the execution only ends once every device has been
        /// handled.
        /// </summary>
        Task IJob.Execute(IJobExecutionContext context)
        {
            Execute(context);
            return Task.CompletedTask;
        }

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                var faceDevices = GetFaceDevices();
                // Comma-separated hours of the day that select the full-log path; a missing
                // setting means "3", so a run starting between 03:00 and 03:59 takes that path. A
                // non-numeric entry makes int.Parse throw, the outer catch logs it, and no device
                // is polled on that run.
                var hours = (System.Configuration.ConfigurationManager.AppSettings["HourTimeGetAllTranspool"] ?? "3")
                    .Split(',').Select(int.Parse).ToList();
                // Example: a setting of "3,15" and a run at 15:20 give Hour 15, which is in the
                // list, so the else branch runs; a run at 14:20 takes this branch instead.
                if (!hours.Contains(DateTime.Now.Hour))
                {
                    log.Info("----------------- Job is Executed at Time =" + DateTime.Now.ToString("s") + " ------------------");

                    log.Info("start of getting transpools of face devices");
                    foreach (var device in faceDevices)
                    {
                        GetTranspoolFromDevice(device);
                    }
                    log.Info("----------------- End of job Execution at Time =" + DateTime.Now.ToString("s") + " ------------------");
                }
                else
                {
                    log.Info("----------------- Get All TranspoolJob is Executed at Time =" + DateTime.Now.ToString("s") + " ------------------");

                    log.Info("start of getting All transpools of face devices");
                    foreach (var device in faceDevices)
                    {
                        GetAllTranspoolFromDevice(device);
                    }
                    log.Info("----------------- End of Get All Transpooljob Execution at Time =" + DateTime.Now.ToString("s") + " ------------------");
                }

            }
            catch (Exception ex)
            {
                // Failures in loading devices or parsing the setting end here and are only logged,
                // so the exception never reaches Quartz and the trigger keeps firing.
                log.Error("error on executing of job");
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns a materialised list of devices whose DeviceType is Face; ToList runs the query
        /// before the context is disposed. Any error is logged and rethrown to Execute, which then
        /// polls nothing.
        /// </summary>
        public List<Device> GetFaceDevices()
        {
            using (FaceTimeTraceWinModel db = new FaceTimeTraceWinModel())
            {
                try
                {
                    log.Info("get face devices");
                    return db.Devices.Where(item => item.DeviceType == DeviceTypeEnum.Face).ToList();
                }
                catch (Exception ex)
                {
                    log.Error("Error in GetFaceDevices method");
                    log.Error(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// insert log of device
        /// </summary>
        /// <param name="deviceId"></param>
        public void AddDeviceLog(int deviceId)
        {
            // Keeps one DeviceLog row per device holding the time of the latest successful
            // connection: inserted the first time, otherwise LastRequest is updated. Errors,
            // including SingleOrDefault throwing when a device has more than one row, are only
            // logged, so polling continues.
            using (FaceTimeTraceWinModel db = new FaceTimeTraceWinModel())
            {
                try
                {
                    // An unknown device id only logs and returns; nothing is written.
                    var device = db.Devices.AsNoTracking().SingleOrDefault(p => p.ID == deviceId);
                    if (device == null)
                    {
                        log.Error($"no device with id ={deviceId} is found.");
                        return;
                    }

                    var logDevice = new DeviceLog { DeviceId = device.ID, LastRequest = DateTime.Now };
                    var result = db.DeviceLogs.AsNoTracking().SingleOrDefault(item => item.DeviceId == logDevice.DeviceId);
                    if (result == null)
                    {
                        db.DeviceLogs.Add(logDevice);
                    }
                    else
                    {
                        result.LastRequest = DateTime.Now;
                        // The row was read without tracking, so it is attached and marked Modified
                        // explicitly; without this SaveChanges would not update it.
                        db.Entry(result).State = System.Data.Entity.EntityState.Modified;
                    }

                    db.SaveChanges();
                    log.Info($"log for device with id={deviceId} is added on time={DateTime.Now}");

                }
                catch (Exception ex)
                {
                    log.Error("Error in device log insertion method");
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// collecting of data from devices
        /// </summary>
        public void GetTranspoolFromDevice(Device device)
        {
            // Polls one device with the general-log calls. The order must stay connect, record the
            // DeviceLog, disable, read, re-enable, disconnect, then convert and save; each early
            // return after a successful connect calls Disconnect. Any exception, such as a
            // non-numeric CustomID or DevicePassword, is logged and swallowed so Execute moves on
            // to the next device.
            try
            {
                log.Info("******************************************");
                log.Info($"start connecting to device with ip={device.IP}");
                var deviceid = device.ID;
                int devIndex = int.Parse(device.CustomID); // با اینی که برای دیوایس استفاده میشه شماره ایندکس مشخص میشه
                string devIp = device.IP;
                // Port is nullable; Value throws when it is null, which the catch below logs as a
                // failure for this device.
                int devPort = device.Port.Value;
                int devPass = int.Parse(device.DevicePassword);

                if (SBXPCDLL1.ConnectTcpip(devIndex, devIp, devPort, devPass) == false)
                {
                    log.Error($"Can not connect to device with ip ={devIp}");
                    return;
                }

                log.Info($"try to add log of device with ip={devIp}");
                // The request time is recorded as soon as the connection succeeds, even if the
                // later read fails.
                AddDeviceLog(deviceid);

                bool retVal;
                int errorCode = 0;

                log.Info("start disabling of device, ip=" + devIp);
                // Zero disables the terminal while its log is read. It is re-enabled with 1 after
                // the buffer has been drained, or when the read fails.
                retVal = SBXPCDLL1.EnableDevice(devIndex, 0);
                if (retVal == false)
                {
                    SBXPCDLL1.GetLastError(devIndex, out errorCode);
                    log.Error("can not disable device with ip=" + devIp + ",Error=" + SBXPCFCCOVDll.Util.ErrorPrint(errorCode));
                    SBXPCDLL1.Disconnect(devIndex);
                    return;
                }

                log.Info("start Reading of not readed Transpools from device with ip=" + devIp);
                // Must succeed before GetGeneralLogData is called; on failure the device is
                // re-enabled and disconnected before returning, so it is not left disabled.
                retVal = SBXPCDLL1.ReadGeneralLogData(devIndex, 1);
                if (retVal == false)
                {
                    SBXPCFCCOVDll.SBXPCDLL1.GetLastError(devIndex, out errorCode);
                    log.Error("Error in reading of not readed transpools from device with ip=" + devIp + ",Error=" + SBXPCFCCOVDll.Util.ErrorPrint(errorCode));
                    SBXPCFCCOVDll.SBXPCDLL1.EnableDevice(devIndex, 1);
                    SBXPCFCCOVDll.SBXPCDLL1.Disconnect(devIndex);
                    return;
                }

                BindingList<GLogInfo> glogsinfo = new BindingList<GLogInfo>();
                if (retVal)
                {
                    // Records are fetched one at a time until GetGeneralLogData returns false,
                    // which ends the loop whether the log is exhausted or a read fails; whatever
                    // was collected so far is still saved.
                    while (true)
                    {
                        GLogInfo glog = new GLogInfo();

                        retVal = SBXPCFCCOVDll.SBXPCDLL1.GetGeneralLogData(devIndex, out glog.tmno, out glog.seno, out glog.smno, out glog.vmode, out glog.yr, out glog.mon, out glog.day, out glog.hr, out glog.min, out glog.sec);
                        if (retVal == false)
                        {
                            break;
                        }

                        glogsinfo.Add(glog);
                    }
                }

                log.Info($"try to enable from device with ip={devIp}");
                // Re-enabling and disconnecting happen before any database work, so a slow or
                // failing save does not keep the terminal disabled.
                SBXPCFCCOVDll.SBXPCDLL1.EnableDevice(devIndex, 1);
                log.Info($"device is enabled successfully with ip ={devIp}");

                log.Info($"try to disconnect from device with ip={devIp}");
                SBXPCFCCOVDll.SBXPCDLL1.Disconnect(devIndex);
                log.Info($"disconnecting from device with ip={devIp} is done successfully");



                log.Info($"start of converting transpools to suitable format for saving in bank. device ip ={devIp}");

                var transpools = new List<TransPool>();
                // With no records the conversion is skipped and SaveTranspools gets an empty list,
                // which opens a context and saves nothing.
                if (glogsinfo.Count > 0)
                {
                    transpools = GetTranspoolEvents(glogsinfo, deviceid);
                }

                log.Info($"end of transpool convertion. transpool list count ={transpools.Count}, device ip ={devIp}");

                log.Info($"start of saving transpools in bank, device ip ={devIp}");
                SaveTranspools(transpools);
                log.Info($"end of saving transpools in bank, device ip ={devIp}");
            }
            catch (Exception ex)
            {
                log.Error($"Error is happened on getting transpool of device with ip={device.IP}");
                log.Error(ex);
            }
        }

        /// <summary>
        /// convert information of device to TransPool format
        /// </summary>
        /// <param name="glogs"></param>
        /// <returns></returns>
        private List<TransPool> GetTranspoolEvents(BindingList<GLogInfo> glogs, int deviceId)
        {
            // Builds one TransPool per record, tagged with the device ID as SourceID and the
            // current time as EventStamp. An invalid date part makes the DateTime constructor
            // throw; the error is logged and rethrown, so none of this device's records are saved
            // on that run.
            try
            {
                var result = new List<TransPool>();

                foreach (var glog in glogs)
                {
                    TransPool item = new TransPool();
                    item.SourceID = deviceId;
                    item.EmployeeNo = glog.enroll;
                    // Seconds are dropped, so an event at 08:15:42 is stored as 08:15:00, matching
                    // the one-minute window used when saving.
                    item.EventDate = new DateTime(glog.yr, glog.mon, glog.day, glog.hr, glog.min, 0);
                    item.EventCode = (short)glog.event_code;
                    item.EventType = (short)glog.event_type;
                    item.EventSource = 0;
                    item.EventStamp = DateTime.Now;
                    result.Add(item);
                }
                return result;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error in GetTranspoolEvents", null);
                log.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// save transpools into database
        /// </summary>
        /// <param name="transpools"></param>
        private void SaveTranspools(List<TransPool> transpools)
        {
            // Replaces rather than skips: for each new record every stored row with the same
            // EmployeeNo in the same minute is deleted, then all new records are inserted. The
            // match ignores SourceID, so a row from another device in that minute is replaced too.
            // Records in the batch are not compared with each other, so two for one employee and
            // minute are both inserted.
            using (FaceTimeTraceWinModel db = new FaceTimeTraceWinModel())
            {
                try
                {
                    List<TransPool> deleteList = new List<TransPool>();
                    foreach (var transItem in transpools)
                    {
                        // Example: EventDate 08:15:00 gives the window [08:15:00, 08:16:00);
                        // conversion already zeroed the seconds, so this subtraction changes
                        // nothing here. One database query runs per record.
                        var startRange = transItem.EventDate.AddSeconds(-transItem.EventDate.Second);
                        var endRange = startRange.AddMinutes(1);
                        var duplicates = db.TransPools.Where(item => item.EmployeeNo == transItem.EmployeeNo && item.EventDate >= startRange && item.EventDate < endRange).ToList();
                        deleteList.AddRange(duplicates);
                    }
                    log.Info("number of duplicate transpool for removing from bank is" + deleteList.Count);
                    // Deletes and inserts commit together in the single SaveChanges; on error
                    // nothing is written and the exception is logged and rethrown to the device
                    // method.
                    db.TransPools.RemoveRange(deleteList);
                    db.TransPools.AddRange(transpools);
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    log.Error("Error in saving transpools");
                    log.Error(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Read when the job object is created; when the setting is absent the placeholder fails
        /// int.TryParse in GetAllTranspoolEvents and 48 hours is used.
        /// </summary>
        private string rangehour = System.Configuration.ConfigurationManager.AppSettings["HourRangeTimeGetAllTranspool"] ?? "Not Found";

        /// <summary>
        /// collecting of data from devices
        /// </summary>
        public void GetAllTranspoolFromDevice(Device device)
        {
            // Same connect, DeviceLog, disable, read, re-enable, disconnect order and failure
            // handling as GetTranspoolFromDevice, but it reads with ReadAllGLogData and
            // GetAllGLogData, keeps only recent records and saves with SaveAllTranspools, which
            // never deletes stored rows.
            try
            {

                log.Info("******************************************");
                log.Info($"New Service : start connecting to device with ip={device.IP}");
                var deviceid = device.ID;
                int devIndex = int.Parse(device.CustomID); // با اینی که برای دیوایس استفاده میشه شماره ایندکس مشخص میشه
                string devIp = device.IP;
                int devPort = device.Port.Value;
                int devPass = int.Parse(device.DevicePassword);

                if (SBXPCDLL1.ConnectTcpip(devIndex, devIp, devPort, devPass) == false)
                {
                    log.Error($"Can not connect to device with ip ={devIp}");
                    return;
                }

                log.Info($"try to add log of device with ip={devIp}");
                AddDeviceLog(deviceid);

                bool retVal;
                int errorCode = 0;

                log.Info("start disabling of device, ip=" + devIp);
                retVal = SBXPCDLL1.EnableDevice(devIndex, 0);
                if (retVal == false)
                {
                    SBXPCDLL1.GetLastError(devIndex, out errorCode);
                    log.Error("can not disable device with ip=" + devIp + ",Error=" + SBXPCFCCOVDll.Util.ErrorPrint(errorCode));
                    SBXPCDLL1.Disconnect(devIndex);
                    return;
                }


                log.Info("start Reading of not readed Transpools from device with ip=" + devIp);
                retVal = SBXPCDLL1.ReadAllGLogData(devIndex);
                if (retVal == false)
                {
                    SBXPCFCCOVDll.SBXPCDLL1.GetLastError(devIndex, out errorCode);
                    log.Error("Error in reading of not readed transpools from device with ip=" + devIp + ",Error=" + SBXPCFCCOVDll.Util.ErrorPrint(errorCode));
                    SBXPCFCCOVDll.SBXPCDLL1.EnableDevice(devIndex, 1);
                    SBXPCFCCOVDll.SBXPCDLL1.Disconnect(devIndex);
                    return;
                }

                List<GLogInfo> glogsinfo = new List<GLogInfo>();
                if (retVal)
                {
                    // Same ending as the general-log loop: the first false return stops collection
                    // and the records gathered so far are kept.
                    while (true)
                    {
                        GLogInfo glog = new GLogInfo();

                        retVal = SBXPCFCCOVDll.SBXPCDLL1.GetAllGLogData(devIndex, out glog.tmno, out glog.seno, out glog.smno, out glog.vmode, out glog.yr, out glog.mon, out glog.day, out glog.hr, out glog.min, out glog.sec);
                        if (retVal == false)
                        {
                            break;
                        }

                        glogsinfo.Add(glog);
                    }
                }

                log.Info($"try to enable from device with ip={devIp}");
                SBXPCFCCOVDll.SBXPCDLL1.EnableDevice(devIndex, 1);
                log.Info($"device is enabled successfully with ip ={devIp}");

                log.Info($"try to disconnect from device with ip={devIp}");
                SBXPCFCCOVDll.SBXPCDLL1.Disconnect(devIndex);
                log.Info($"disconnecting from device with ip={devIp} is done successfully");

                log.Info($"start of converting transpools to suitable format for saving in bank. device ip ={devIp}");
                var transpools = new List<TransPool>();
                if (glogsinfo.Count > 0)
                {
                    transpools = GetAllTranspoolEvents(glogsinfo, deviceid);
                }

                log.Info($"end of transpool convertion. transpool list count ={transpools.Count}, device ip ={devIp}");

                log.Info($"start of saving transpools in bank, device ip ={devIp}");
                SaveAllTranspools(transpools);
                log.Info($"end of saving transpools in bank, device ip ={devIp}");
            }
            catch (Exception ex)
            {
                log.Error($"Error is happened on getting transpool of device with ip={device.IP}");
                log.Error(ex);
            }
        }


        private List<TransPool> GetAllTranspoolEvents(List<GLogInfo> glogs, int deviceId)
        {
            // Keeps only records whose logdatetime is later than now minus the configured hours,
            // then converts them the same way as GetTranspoolEvents.
            try
            {
                var result = new List<TransPool>();
                int rangeHourint;
                // A missing or non-numeric HourRangeTimeGetAllTranspool falls back to 48 hours.
                if (!int.TryParse(rangehour, out rangeHourint))
                {
                    rangeHourint = 48;
                }

                // Example: a range of 48 and a run at 10:00 on the 12th give a cutoff of 10:00 on
                // the 10th; a record at exactly that time is excluded because the comparison is
                // strict.
                DateTime searchDateTime = DateTime.Now.AddHours(-rangeHourint);

                foreach (var glog in glogs.Where(g => g.logdatetime > searchDateTime).ToList())
                {
                    TransPool item = new TransPool();
                    item.SourceID = deviceId;
                    item.EmployeeNo = glog.enroll;
                    item.EventDate = new DateTime(glog.yr, glog.mon, glog.day, glog.hr, glog.min, 0);
                    item.EventCode = (short)glog.event_code;
                    item.EventType = (short)glog.event_type;
                    item.EventSource = 0;
                    item.EventStamp = DateTime.Now;
                    result.Add(item);
                }
                return result;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error in GetTranspoolEvents", null);
                log.Error(ex);
                throw ex;
            }
        }

        private void SaveAllTranspools(List<TransPool> transpools)
        {
            // Skips rather than replaces: a record is inserted only when no stored row with the
            // same EmployeeNo exists in its minute, so stored rows win. Rows found are only
            // counted for the log message; nothing is removed. The query reads the database while
            // new records stay in memory until SaveChanges, so two batch records for one employee
            // and minute are both inserted.
            using (FaceTimeTraceWinModel db = new FaceTimeTraceWinModel())
            {
                try
                {
                    List<TransPool> deleteList = new List<TransPool>();
                    foreach (var transItem in transpools)
                    {
                        var startRange = transItem.EventDate.AddSeconds(-transItem.EventDate.Second);
                        var endRange = startRange.AddMinutes(1);
                        var duplicates = db.TransPools.Where(item => item.EmployeeNo == transItem.EmployeeNo && item.EventDate >= startRange && item.EventDate < endRange).ToList();
                        deleteList.AddRange(duplicates);
                        // A record already saved by an earlier run in the same minute finds itself
                        // here and is not inserted again.
                        if (!duplicates.Any())
                        {
                            db.TransPools.Add(transItem);
                        }
                    }
                    log.Info("number of duplicate transpool for removing from bank is" + deleteList.Count);
                    // All inserts commit in one SaveChanges; on error none are written and the
                    // exception is logged and rethrown.
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    log.Error("Error in saving transpools");
                    log.Error(ex);
                    throw ex;
                }
            }
        }

    }
}
