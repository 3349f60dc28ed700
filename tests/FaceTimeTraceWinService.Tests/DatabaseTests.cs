/*
 * Runs ExecuteJob against a SQLite database and terminal files written in the format that the
 * SBXPCDLL1 class parses, then checks what ends up in TransPool and DeviceLog. Device rows go in
 * through raw SQL on a private connection, and results are read back through
 * FaceTimeTraceWinModel, so each test also exercises the EF mapping. Dates are built from a fixed
 * minute two hours back, so every record falls inside a window the job accepts.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using FaceTimeTraceWinService.Business;
using FaceTimeTraceWinService.Model;
using Quartz;
using Xunit;

namespace FaceTimeTraceWinService.Tests
{
    // Each test starts from a new database made from stubs/schema.sql and new terminal files;
    // the tests of this class run one at a time.
    public class DatabaseTests
    {
        private static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Static, so it is taken once when the class loads and every test in the run shares the
        /// same moment.
        /// </summary>
        private static readonly DateTime twoHoursAgo = DateTime.Now.AddHours(-2);
        /// <summary>
        /// Two hours back with seconds cut to zero. Records are placed at seconds within this
        /// minute, so the tests can check that a stored EventDate loses its seconds: a record at
        /// minute plus 10s is expected back as exactly minute.
        /// </summary>
        private static readonly DateTime minute = new DateTime(twoHoursAgo.Year, twoHoursAgo.Month, twoHoursAgo.Day, twoHoursAgo.Hour, twoHoursAgo.Minute, 0);

        private static readonly string dbFile = Path.Combine(baseDir, "FaceTimeTrace.db");
        private static readonly string terminalsDir = Path.Combine(baseDir, "terminals");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public DatabaseTests()
        {
            // Pooled connections can keep the database file open. Clearing the pools first lets
            // File.Delete remove it.
            SQLiteConnection.ClearAllPools();
            File.Delete(dbFile);
            if (Directory.Exists(terminalsDir))
                Directory.Delete(terminalsDir, true);
            Directory.CreateDirectory(terminalsDir);
            Sql(File.ReadAllText(Path.Combine(baseDir, "schema.sql")));
        }

        private static void Sql(string sql, params object[] values)
        {
            using (var connection = new SQLiteConnection("data source=" + dbFile))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CustomID is the port modulo 100 as text, so 5001 gives "1". The row is read back through
        /// EF to get its generated ID. Single would throw on a repeated port, so each test uses
        /// distinct ports.
        /// </summary>
        private static Device AddDevice(int port, string password, int deviceType = DeviceTypeEnum.Face)
        {
            Sql("INSERT INTO Device (Title, ConnectionType, IP, Port, CurrentIndex, DevicePassword, CustomID, DeviceType) VALUES (@p0, 1, '127.0.0.1', @p1, 0, @p2, @p3, @p4)",
                "Terminal " + port, port, password, (port % 100).ToString(), deviceType);
            using (var db = new FaceTimeTraceWinModel())
                return db.Devices.Single(d => d.Port == port);
        }

        /// <summary>
        /// A null password skips rewriting the file and appends records to the existing one, which
        /// is how a test adds records after a first read. A non-null password replaces the whole
        /// file.
        /// </summary>
        private static void WriteTerminal(int port, string password, params string[] records)
        {
            var file = Path.Combine(terminalsDir, "127.0.0.1_" + port + ".txt");
            if (password != null)
                File.WriteAllText(file, password + "\n");
            File.AppendAllLines(file, records);
        }

        /// <summary>
        /// Writes a line in the enrollNo,yyyy-MM-dd HH:mm:ss,vmode layout that the terminal parser
        /// expects.
        /// </summary>
        private static string Record(int enroll, DateTime time, int vmode)
        {
            return enroll + "," + time.ToString("yyyy-MM-dd HH:mm:ss") + "," + vmode;
        }

        /// <summary>
        /// Ordered by EmployeeNo, so the assertions can compare whole sequences.
        /// </summary>
        private static List<TransPool> TransPools()
        {
            using (var db = new FaceTimeTraceWinModel())
                return db.TransPools.OrderBy(t => t.EmployeeNo).ToList();
        }

        [Fact]
        public void ExecuteSavesTheRecordsOfReachableFaceTerminalsOnceAndANewerReadReplacesItsMinute()
        {
            var gate = AddDevice(5001, "1234");
            var office = AddDevice(5002, "4321");
            // Device type 2 is not Face, so port 5003 must be skipped even though its password
            // matches.
            AddDevice(5003, "1234", deviceType: 2);
            // The password 1111 differs from the 2222 in the terminal file, so connecting to 5004
            // fails and none of its records may appear.
            AddDevice(5004, "1111");
            // The vmode (4 << 8) | 3 carries event code 4 in the high byte and event type 3 in the
            // low byte. A bare 30 gives code 0 and type 30, which are the values asserted below.
            WriteTerminal(5001, "1234", Record(1001, minute.AddSeconds(10), 30), Record(1002, minute.AddMinutes(5), (4 << 8) | 3));
            WriteTerminal(5002, "4321", Record(2001, minute.AddMinutes(1), (1 << 8) | 30));
            WriteTerminal(5003, "1234", Record(3001, minute, 30));
            WriteTerminal(5004, "2222", Record(4001, minute, 30));
            IJob job = new ExecuteJob();

            job.Execute(null).Wait();

            var rows = TransPools();
            Assert.Equal(new decimal[] { 1001, 1002, 2001 }, rows.Select(t => t.EmployeeNo));
            Assert.Equal(new[] { minute, minute.AddMinutes(5), minute.AddMinutes(1) }, rows.Select(t => t.EventDate));
            Assert.Equal(new short[] { 0, 4, 1 }, rows.Select(t => t.EventCode));
            Assert.Equal(new short[] { 30, 3, 30 }, rows.Select(t => t.EventType));
            Assert.Equal(new[] { gate.ID, gate.ID, office.ID }, rows.Select(t => t.SourceID));
            // Only the two devices that were read get a DeviceLog row.
            using (var db = new FaceTimeTraceWinModel())
                Assert.Equal(new[] { gate.ID, office.ID }, db.DeviceLogs.OrderBy(l => l.DeviceId).Select(l => l.DeviceId));

            // Execute reads the whole log during a listed hour, which marks nothing read; the
            // new-records path reads what it has not read yet, then only what was added since.
            new ExecuteJob().GetTranspoolFromDevice(gate);
            // Reading the same records again must not add duplicate rows.
            Assert.Equal(3, TransPools().Count);

            // Adds a second record for 1001 in the same minute, with event code 1.
            WriteTerminal(5001, null, Record(1001, minute.AddSeconds(40), (1 << 8) | 30));
            new ExecuteJob().GetTranspoolFromDevice(gate);

            var replaced = TransPools().Where(t => t.EmployeeNo == 1001).ToList();
            // One row remains for 1001 in that minute, and it now carries the newer code.
            Assert.Single(replaced);
            Assert.Equal(1, replaced[0].EventCode);
            using (var db = new FaceTimeTraceWinModel())
                Assert.Equal(2, db.DeviceLogs.Count());
        }

        [Fact]
        public void TheWholeLogKeepsRecentRecordsAndAddsOnlyToEmptyMinutes()
        {
            var gate = AddDevice(5001, "1234");
            // Seeds employee 5003 with event code 9 in the same minute that the terminal reports
            // for that employee.
            Sql("INSERT INTO TransPool (SourceID, EmployeeNo, EventDate, EventCode, EventType, EventStamp, EventSource, IsDeleted, IsSMSSended) VALUES (@p0, 5003, @p1, 9, 30, @p1, 0, 0, 0)",
                gate.ID, minute);
            // The record from 49 hours back must be dropped. Employee 5002 fills an empty minute.
            // Employee 5003's record must leave the seeded row untouched.
            WriteTerminal(5001, "1234", Record(5001, DateTime.Now.AddHours(-49), 30), Record(5002, minute, 30), Record(5003, minute.AddSeconds(30), 30));

            new ExecuteJob().GetAllTranspoolFromDevice(gate);

            var rows = TransPools();
            Assert.Equal(new decimal[] { 5002, 5003 }, rows.Select(t => t.EmployeeNo));
            Assert.Equal(9, rows[1].EventCode);
        }

        [Fact]
        public void AFailedReadReleasesTheTerminalSoTheNextReadGetsItsRecords()
        {
            var gate = AddDevice(5001, "1234");
            // The bad line makes the whole file unreadable, so both reads below must save nothing.
            WriteTerminal(5001, "1234", Record(1001, minute, 30), "not a record");

            new ExecuteJob().GetTranspoolFromDevice(gate);
            new ExecuteJob().GetAllTranspoolFromDevice(gate);
            Assert.Empty(TransPools());

            // Rewrites the file without the bad line. A record arrives only if the failed reads
            // disconnected, because a terminal accepts one session at a time.
            WriteTerminal(5001, "1234", Record(1001, minute, 30));
            new ExecuteJob().GetTranspoolFromDevice(gate);

            Assert.Single(TransPools());
        }

        [Fact]
        public void AddDeviceLogForAMissingDeviceWritesNothing()
        {
            // No device has ID 99 in the fresh database.
            new ExecuteJob().AddDeviceLog(99);

            using (var db = new FaceTimeTraceWinModel())
                Assert.Empty(db.DeviceLogs);
        }
    }
}
