-- Stands in for the portal2 database of a Vidyo portal (its CDR access): the table that the
-- definition "VidyoCdrData.definition" of systems.xml reads, with a few calls. Run it in the
-- database portal2 (mysql -h 127.0.0.1 -u sellano -psellano portal2 < portal2.sql); it replaces
-- the table and its rows. No VidyoReplay is installed, so the table "Recordings" that the
-- definition's assert "replay" queries does not exist.
DROP TABLE IF EXISTS ConferenceCall2, Recordings;

CREATE TABLE ConferenceCall2 (
  CallID INT PRIMARY KEY,
  UniqueCallID VARCHAR(64),
  ConferenceName VARCHAR(128),
  TenantName VARCHAR(128),
  ConferenceType CHAR(1),
  EndpointType CHAR(1),
  CallerID VARCHAR(128),
  CallerName VARCHAR(128),
  JoinTime DATETIME,
  LeaveTime DATETIME,
  CallState VARCHAR(20),
  Direction CHAR(1),
  RouterID VARCHAR(64)
);

INSERT INTO ConferenceCall2 VALUES
  (1, 'c-1001', 'Sales weekly', 'Default', 'C', 'D', 'alice', 'Alice', '2024-05-01 10:00:00', '2024-05-01 10:30:00', 'COMPLETED', 'I', 'router-1'),
  (2, 'c-1001', 'Sales weekly', 'Default', 'C', 'D', 'bob', 'Bob', '2024-05-01 10:02:00', '2024-05-01 10:31:00', 'COMPLETED', 'I', 'router-1'),
  (3, 'c-1002', 'Support', 'Default', 'C', 'R', 'room-2', 'Room 2', '2024-05-01 11:00:00', NULL, 'IN PROGRESS', 'O', 'router-1');
