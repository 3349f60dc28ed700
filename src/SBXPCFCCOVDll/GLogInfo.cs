using System;

namespace SBXPCFCCOVDll
{
    /// <summary>
    /// One attendance record as the device library hands it out. The fields are passed as out
    /// parameters to GetGeneralLogData and GetAllGLogData.
    /// </summary>
    public class GLogInfo
    {
        public int tmno; // terminal machine number
        public int seno; // enroll number
        public int smno; // enroll machine number
        public int vmode; // attendance status in the high byte, verify mode in the low byte
        public int yr;
        public int mon;
        public int day;
        public int hr;
        public int min;
        public int sec;

        public int enroll { get { return seno; } }

        /// <summary>
        /// 0 duty on, 1 duty off, 2 overtime on, 3 overtime off, 4 go in, 5 go out.
        /// </summary>
        public int event_code { get { return (vmode >> 8) & 0xFF; } }

        /// <summary>
        /// 1 fingerprint, 2 password, 3 card, 30 face, ...
        /// </summary>
        public int event_type { get { return vmode & 0xFF; } }

        public DateTime logdatetime { get { return new DateTime(yr, mon, day, hr, min, sec); } }
    }
}
