-- Stands in for the voipmonitor database of a Wire (VoIPmonitor) system: the tables that the
-- definition "WireData.definition" of systems.xml reads, with a few rows. Run it in the database
-- voipmonitor (mysql -h 127.0.0.1 -u sellano -psellano voipmonitor < voipmonitor.sql); it replaces
-- the tables and their rows.
DROP TABLE IF EXISTS sensors, cdr, register_state;

CREATE TABLE sensors (
  id_sensor INT PRIMARY KEY,
  name VARCHAR(64),
  host VARCHAR(64)
);

CREATE TABLE cdr (
  ID BIGINT PRIMARY KEY,
  calldate DATETIME NOT NULL,
  callend DATETIME,
  duration INT,
  caller VARCHAR(64),
  called VARCHAR(64),
  lastSIPresponseNum INT,
  id_sensor INT
);

CREATE TABLE register_state (
  ID INT PRIMARY KEY,
  created_at DATETIME NOT NULL,
  from_num VARCHAR(64),
  contact_ip VARCHAR(45),
  state INT,
  expires INT
);

INSERT INTO sensors VALUES (1, 'sensor-hq', '127.0.0.1');

INSERT INTO cdr VALUES
  (1, '2024-05-01 09:00:00', '2024-05-01 09:12:30', 750, '1001', '2001', 200, 1),
  (2, '2024-05-01 09:05:00', '2024-05-01 09:05:20', 20, '1002', '2002', 486, 1),
  (3, '2024-05-01 10:00:00', '2024-05-01 10:45:00', 2700, '1003', '2001', 200, 1);

INSERT INTO register_state VALUES
  (1, '2024-05-01 08:00:00', '1001', '10.1.0.11', 1, 3600),
  (2, '2024-05-01 08:01:00', '1002', '10.1.0.12', 1, 3600);
