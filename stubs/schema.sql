-- The tables of src/Model in SQLite, for the SQL Server stand-in. SQL Server's datetime2 is
-- declared as datetime here; ID INTEGER PRIMARY KEY makes SQLite number the rows.
CREATE TABLE Device (
    ID INTEGER PRIMARY KEY,
    Title nvarchar(64) NOT NULL,
    ConnectionType bit NOT NULL,
    IP varchar(15) NULL,
    Port int NULL,
    SerialPort int NULL,
    BaudRate int NULL,
    CurrentIndex int NOT NULL,
    DevGroup_ID int NULL,
    DevicePassword nvarchar(20) NULL,
    CustomID nvarchar(50) NULL,
    DeviceType int NOT NULL
);

CREATE TABLE DeviceLog (
    Device_ID int NOT NULL PRIMARY KEY REFERENCES Device (ID),
    Last_Request datetime NOT NULL
);

CREATE TABLE TransPool (
    ID INTEGER PRIMARY KEY,
    SourceID int NOT NULL,
    EmployeeNo decimal(18, 0) NOT NULL,
    EventDate datetime NOT NULL,
    EventCode smallint NOT NULL,
    EventType smallint NOT NULL,
    EventStamp datetime NOT NULL,
    UserID int NULL,
    NewEventDate datetime NULL,
    NewEventCode smallint NULL,
    NewEventType smallint NULL,
    NewEventStamp datetime NULL,
    EventSource smallint NOT NULL,
    IsDeleted bit NOT NULL,
    IsConfirm bit NULL,
    IsSMSSended int NOT NULL
);
