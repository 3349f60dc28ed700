// Stand-in for the SBXPC terminal SDK (a Windows-only DLL) and the face terminals it talks to.
// A terminal is the text file terminals/<ip>_<port>.txt beside the exe: its first line is the
// terminal's password, then one record a line, "enrollNo,yyyy-MM-dd HH:mm:ss,vmode". The count
// of records already read is kept in terminals/<ip>_<port>.read. A line that is no record makes
// the terminal's reads fail, and a terminal takes one session at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SBXPCFCCOVDll
{
    public static class SBXPCDLL1
    {
        private const int ErrorReadData = 3;
        private const int ErrorNoMoreData = 6;

        private class Terminal
        {
            public string Path;
            public Record[] Records = new Record[0];
            public int Next;
            public int LastError;
        }

        private class Record
        {
            public int EnrollNo;
            public int VMode;
            public DateTime Time;
        }

        private static readonly Dictionary<int, Terminal> connected = new Dictionary<int, Terminal>();

        public static void DotNET()
        {
        }

        public static void _DisableTranseiveCallback()
        {
        }

        public static bool ConnectTcpip(int machineNo, string ip, int port, int password)
        {
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "terminals", ip + "_" + port);
            if (!File.Exists(path + ".txt") || File.ReadLines(path + ".txt").FirstOrDefault()?.Trim() != password.ToString())
                return false;
            lock (connected)
            {
                if (connected.Values.Any(terminal => terminal.Path == path))
                    return false;
                connected[machineNo] = new Terminal { Path = path };
            }
            return true;
        }

        public static void Disconnect(int machineNo)
        {
            lock (connected)
                connected.Remove(machineNo);
        }

        public static bool EnableDevice(int machineNo, byte flag)
        {
            return Find(machineNo) != null;
        }

        public static bool GetLastError(int machineNo, out int code)
        {
            var terminal = Find(machineNo);
            code = terminal == null ? 0 : terminal.LastError;
            return terminal != null;
        }

        public static bool ReadGeneralLogData(int machineNo, byte readMark)
        {
            var terminal = Load(machineNo);
            if (terminal == null)
                return false;
            var readFile = terminal.Path + ".read";
            var read = File.Exists(readFile) ? int.Parse(File.ReadAllText(readFile).Trim()) : 0;
            var total = terminal.Records.Length;
            terminal.Records = terminal.Records.Skip(read).ToArray();
            if (readMark == 1)
                File.WriteAllText(readFile, total.ToString());
            return true;
        }

        public static bool ReadAllGLogData(int machineNo)
        {
            return Load(machineNo) != null;
        }

        public static bool GetGeneralLogData(int machineNo, out int tmno, out int seno, out int smno, out int vmode, out int yr, out int mon, out int day, out int hr, out int min, out int sec)
        {
            return Next(machineNo, out tmno, out seno, out smno, out vmode, out yr, out mon, out day, out hr, out min, out sec);
        }

        public static bool GetAllGLogData(int machineNo, out int tmno, out int seno, out int smno, out int vmode, out int yr, out int mon, out int day, out int hr, out int min, out int sec)
        {
            return Next(machineNo, out tmno, out seno, out smno, out vmode, out yr, out mon, out day, out hr, out min, out sec);
        }

        private static Terminal Find(int machineNo)
        {
            Terminal terminal;
            lock (connected)
                return connected.TryGetValue(machineNo, out terminal) ? terminal : null;
        }

        // Loads every record of the terminal's file into the buffer that Next hands out.
        private static Terminal Load(int machineNo)
        {
            var terminal = Find(machineNo);
            if (terminal == null)
                return null;
            var records = File.ReadLines(terminal.Path + ".txt").Skip(1).Where(line => line.Trim().Length > 0).Select(Parse).ToArray();
            if (records.Contains(null))
            {
                terminal.LastError = ErrorReadData;
                return null;
            }
            terminal.Records = records;
            terminal.Next = 0;
            return terminal;
        }

        private static bool Next(int machineNo, out int tmno, out int seno, out int smno, out int vmode, out int yr, out int mon, out int day, out int hr, out int min, out int sec)
        {
            tmno = seno = smno = vmode = yr = mon = day = hr = min = sec = 0;
            var terminal = Find(machineNo);
            if (terminal == null)
                return false;
            if (terminal.Next >= terminal.Records.Length)
            {
                terminal.LastError = ErrorNoMoreData;
                return false;
            }
            var record = terminal.Records[terminal.Next++];
            seno = record.EnrollNo;
            vmode = record.VMode;
            tmno = smno = machineNo;
            yr = record.Time.Year; mon = record.Time.Month; day = record.Time.Day;
            hr = record.Time.Hour; min = record.Time.Minute; sec = record.Time.Second;
            return true;
        }

        // A record line, or null for a line that is no record.
        private static Record Parse(string line)
        {
            var parts = line.Split(',');
            int enrollNo, vmode;
            DateTime time;
            if (parts.Length != 3 || !int.TryParse(parts[0].Trim(), out enrollNo) || !int.TryParse(parts[2].Trim(), out vmode)
                || !DateTime.TryParseExact(parts[1].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return null;
            return new Record { EnrollNo = enrollNo, VMode = vmode, Time = time };
        }
    }
}
