-- The CMS database avm600system: the tables and columns that the parts' queries use, and the sample rows a start
-- needs. This MariaDB script is the source of truth; make_db3.py builds avm600system.db3 (SQLite) from it at every
-- build of DataAccessLibrary, so both stay in step.
-- To extend: add a DROP/CREATE pair (and rows) below. Keep to what both engines read: INTEGER PRIMARY KEY
-- AUTO_INCREMENT for generated ids (make_db3.py drops AUTO_INCREMENT, leaving SQLite's rowid alias), no table options,
-- no backslashes in strings. Tables whose queries use rowid declare it, as MySQL has no implicit rowid.

-- Users (user_controller_id is the user id the programs take) and their live layout, window and OSD settings; their
-- level, their playback and backup rights, and the name and password that confirm another user's backup (043); the
-- user groups of the front end's user tab (user_group_id 0: in no group).
DROP TABLE IF EXISTS privilege_user_group;
CREATE TABLE privilege_user_group (
  user_group_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  user_group_name VARCHAR(64) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS privilege_controller_user;
CREATE TABLE privilege_controller_user (
  user_controller_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  layoutchannels INT NOT NULL DEFAULT 4,
  layout_pos VARCHAR(64) NOT NULL DEFAULT '',
  user_name VARCHAR(64) NOT NULL DEFAULT '',
  user_password VARCHAR(64) NOT NULL DEFAULT '',
  user_level INT NOT NULL DEFAULT 1,
  playback TINYINT NOT NULL DEFAULT 1,
  backup TINYINT NOT NULL DEFAULT 1,
  user_group_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS display_config;
CREATE TABLE display_config (
  user_id INT PRIMARY KEY,
  osd_colors VARCHAR(32) NOT NULL DEFAULT 'FFFFFF,A0A0A0,000000',
  osd_info VARCHAR(16) NOT NULL DEFAULT '1,1,1',
  ptz_osd_colors VARCHAR(32) NOT NULL DEFAULT 'FFFFFF,0000FF,0000FF',
  ptz_osd_info VARCHAR(16) NOT NULL DEFAULT '1,1,1'
);
DROP TABLE IF EXISTS privilege_user_device_permission;
CREATE TABLE privilege_user_device_permission (
  UserId INT NOT NULL,
  deviceId INT NOT NULL,
  live TINYINT NOT NULL DEFAULT 1,
  playback TINYINT NOT NULL DEFAULT 1,
  backup TINYINT NOT NULL DEFAULT 1,
  record TINYINT NOT NULL DEFAULT 1,
  PRIMARY KEY (UserId, deviceId)
);
-- A user's stored live layouts (layout_id = layoutchannels) and device groups: comma lists of device ids; a group
-- also has a name, a type (0 video, 1 audio) and the live layout it opens with.
DROP TABLE IF EXISTS device_live;
CREATE TABLE device_live (
  layout_id INT NOT NULL,
  user_id INT NOT NULL,
  device_ids TEXT,
  PRIMARY KEY (layout_id, user_id)
);
DROP TABLE IF EXISTS device_group;
CREATE TABLE device_group (
  group_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  mapping_group_id INT NOT NULL DEFAULT 0,
  group_name VARCHAR(64) NOT NULL DEFAULT '',
  group_type TINYINT NOT NULL DEFAULT 0,
  layout INT NOT NULL DEFAULT 4,
  device_ids TEXT
);

-- Devices: one privilege_device row per camera or channel, its type in privilege_device_group, its stream source in
-- avmediaserver (DeviceId = device_id; SourceCh '/ch0' is a DVR or NVR as a whole).
DROP TABLE IF EXISTS privilege_device_group;
CREATE TABLE privilege_device_group (
  device_group_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  device_group_name VARCHAR(64) NOT NULL DEFAULT '',
  device_group_info VARCHAR(64) NOT NULL DEFAULT '',
  is_NVR TINYINT NOT NULL DEFAULT 0,
  is_DVR TINYINT NOT NULL DEFAULT 0,
  is_CameraStorage TINYINT NOT NULL DEFAULT 0,
  is_PTZ TINYINT NOT NULL DEFAULT 0,
  is_joystick TINYINT NOT NULL DEFAULT 0,
  is_Melvarel TINYINT NOT NULL DEFAULT 0,
  is_Zoom TINYINT NOT NULL DEFAULT 0,
  best_quality VARCHAR(16) NOT NULL DEFAULT '',
  ocx_format VARCHAR(16) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS privilege_device;
CREATE TABLE privilege_device (
  device_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  device_name VARCHAR(64) NOT NULL DEFAULT '',
  device_info VARCHAR(64) NOT NULL DEFAULT '',
  device_group_id INT NOT NULL DEFAULT 0,
  device_company_id INT NOT NULL DEFAULT 0,
  device_args VARCHAR(255) NOT NULL DEFAULT '',
  device_path VARCHAR(255) NOT NULL DEFAULT '0',
  device_status TINYINT NOT NULL DEFAULT 1,
  device_channels INT NOT NULL DEFAULT 1,
  dvrch_group_id INT NOT NULL DEFAULT 0,
  is_multicast TINYINT NOT NULL DEFAULT 0,
  is_allinone TINYINT NOT NULL DEFAULT 0,
  is_osdmenu TINYINT NOT NULL DEFAULT 0,
  status VARCHAR(32) NOT NULL DEFAULT '',
  cms_id INT NOT NULL DEFAULT 0,
  cms_device_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS privilege_device_additional;
CREATE TABLE privilege_device_additional (
  device_id INT PRIMARY KEY,
  live_framerate INT NOT NULL DEFAULT 1,
  device_mac VARCHAR(32) NOT NULL DEFAULT '',
  recording_id INT NOT NULL DEFAULT 1,
  schedule_id INT NOT NULL DEFAULT 1,
  record_format VARCHAR(16) NOT NULL DEFAULT '',
  live_format VARCHAR(16) NOT NULL DEFAULT '',
  high_fr INT NOT NULL DEFAULT 0,
  middle_fr INT NOT NULL DEFAULT 0,
  remote_fr INT NOT NULL DEFAULT 0,
  high_maxbr INT NOT NULL DEFAULT 0,
  middle_maxbr INT NOT NULL DEFAULT 0,
  remote_maxbr INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS avmediaserver;
CREATE TABLE avmediaserver (
  DeviceId INT PRIMARY KEY,
  SourceIp VARCHAR(64) NOT NULL DEFAULT '',
  SourcePort INT NOT NULL DEFAULT 80,
  SourceCh VARCHAR(16) NOT NULL DEFAULT '/ch1',
  SourceUserId VARCHAR(64) NOT NULL DEFAULT '',
  SourceUserPw VARCHAR(64) NOT NULL DEFAULT '',
  SourceMRL VARCHAR(64) NOT NULL DEFAULT '',
  StreamingIp VARCHAR(64) NOT NULL DEFAULT '',
  StreamingPort INT NOT NULL DEFAULT 0,
  UnicastPort INT NOT NULL DEFAULT 0,
  StreamingState VARCHAR(16) NOT NULL DEFAULT '',
  StreamingURL VARCHAR(255),
  ScaledSourceCh VARCHAR(16) NOT NULL DEFAULT '',
  ScaledStreamingState VARCHAR(16) NOT NULL DEFAULT '',
  TriggerInfoCh VARCHAR(16) NOT NULL DEFAULT '',
  mapping_ch_id INT NOT NULL DEFAULT 0,
  back_id INT NOT NULL DEFAULT 0,
  multicastIp_pc VARCHAR(64) NOT NULL DEFAULT '',
  multicastPort_pc INT NOT NULL DEFAULT 0,
  FlagEnabled TINYINT NOT NULL DEFAULT 1
);
-- Devices reached directly (PTZ cameras and DVR/NVR channels on their own ports).
DROP TABLE IF EXISTS privilege_device_camera_direct;
CREATE TABLE privilege_device_camera_direct (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  DeviceId INT NOT NULL,
  SourceIp VARCHAR(64) NOT NULL DEFAULT '',
  SourcePort INT NOT NULL DEFAULT 80,
  SourceUserId VARCHAR(64) NOT NULL DEFAULT '',
  SourceUserPw VARCHAR(64) NOT NULL DEFAULT '',
  device_group_id INT NOT NULL DEFAULT 0,
  device_name VARCHAR(64) NOT NULL DEFAULT ''
);
-- Media-server proxies of a device and their streams (Resolution_level 0 record, 1 pc, 2 mobile).
DROP TABLE IF EXISTS proxy_server;
CREATE TABLE proxy_server (
  `Key` INTEGER PRIMARY KEY AUTO_INCREMENT,
  DeviceID INT NOT NULL,
  Proxy_IP VARCHAR(64) NOT NULL DEFAULT '',
  Proxy_Port INT NOT NULL DEFAULT 0,
  DeviceCache VARCHAR(255) NOT NULL DEFAULT '',
  AdapterStartMode VARCHAR(16) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS proxy_stream;
CREATE TABLE proxy_stream (
  ServerKey INT NOT NULL,
  DeviceID INT NOT NULL,
  Resolution_level INT NOT NULL DEFAULT 0,
  UDPBufferSize_Source VARCHAR(16) NOT NULL DEFAULT '',
  OverType_Source VARCHAR(16) NOT NULL DEFAULT '',
  Suffix_Source VARCHAR(255) NOT NULL DEFAULT '',
  Proxy_AuthType VARCHAR(16) NOT NULL DEFAULT '',
  Proxy_Account VARCHAR(64) NOT NULL DEFAULT '',
  Proxy_Password VARCHAR(64) NOT NULL DEFAULT '',
  Proxy_Suffix VARCHAR(255) NOT NULL DEFAULT '',
  IsSnapshotRaw VARCHAR(16) NOT NULL DEFAULT ''
);

-- Fail-over (FOS, 031): the NVRs this server backs up (each mirrored as devices with cms_id = its rowid, in the
-- slot backup_index), the recording server (record_remote) and its FOS and EagleEyes push settings and record folder (under which
-- it keeps its RecordDB folder; '' beside it), the cameras and streams taken over;
-- a recorder's own CGI port and channels (cn_setting, cn_push_status: read from the NVR's database), and the proxies
-- of CMS recorders' devices (cms_recorder, cms_device).
DROP TABLE IF EXISTS fos_source;
CREATE TABLE fos_source (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  Name VARCHAR(64) NOT NULL DEFAULT '',
  Source_DB_Address VARCHAR(64) NOT NULL DEFAULT '',
  Source_DB_Port INT NOT NULL DEFAULT 3306,
  Source_cgi_Port INT NOT NULL DEFAULT 80,
  SaveDir VARCHAR(255) NOT NULL DEFAULT '',
  is_start_fos TINYINT NOT NULL DEFAULT 0,
  backup_index INT NOT NULL DEFAULT -1,
  Fos_RAW TEXT
);
DROP TABLE IF EXISTS fos_device_mapping;
CREATE TABLE fos_device_mapping (
  fos_source_id INT NOT NULL,
  fos_device_id INT NOT NULL
);
DROP TABLE IF EXISTS record_info_fos;
CREATE TABLE record_info_fos (
  device_id INT NOT NULL,
  stream_id INT NOT NULL DEFAULT 0,
  scaled_stream_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS record_stream_fos;
CREATE TABLE record_stream_fos (
  stream_id INT NOT NULL
);
DROP TABLE IF EXISTS record_remote;
CREATE TABLE record_remote (
  ip VARCHAR(64) NOT NULL DEFAULT '127.0.0.1',
  port INT NOT NULL DEFAULT 33333,
  is_remote TINYINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS record_function;
CREATE TABLE record_function (
  max_fos INT NOT NULL DEFAULT 0,
  fos_dir VARCHAR(255) NOT NULL DEFAULT '',
  enable_fos TINYINT NOT NULL DEFAULT 0,
  edge_record TINYINT NOT NULL DEFAULT 0,
  cms_nvr TINYINT NOT NULL DEFAULT 0,
  cms_nvr_port INT NOT NULL DEFAULT 0,
  enable_mr TINYINT NOT NULL DEFAULT 0,
  mr_port INT NOT NULL DEFAULT 0,
  mr_username VARCHAR(64) NOT NULL DEFAULT '',
  mr_password VARCHAR(64) NOT NULL DEFAULT '',
  eagleeyes_mac VARCHAR(32) NOT NULL DEFAULT '',
  record_folder VARCHAR(255) NOT NULL DEFAULT '',
  eagleeyes_push TINYINT NOT NULL DEFAULT 1
);
-- The failover server that backs this recording server up (040; set through the recorder's FOS commands).
DROP TABLE IF EXISTS fos_target;
CREATE TABLE fos_target (
  ip VARCHAR(64) NOT NULL,
  port INT NOT NULL DEFAULT 0,
  source_id INT NOT NULL DEFAULT 0,
  name VARCHAR(64) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS cn_setting;
CREATE TABLE cn_setting (
  cgi_port INT NOT NULL DEFAULT 80
);
DROP TABLE IF EXISTS cn_push_status;
CREATE TABLE cn_push_status (
  ch_id INT PRIMARY KEY,
  device_id INT NOT NULL DEFAULT -1
);
DROP TABLE IF EXISTS cms_recorder;
CREATE TABLE cms_recorder (
  id INTEGER PRIMARY KEY AUTO_INCREMENT,
  ip VARCHAR(64) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS cms_device;
CREATE TABLE cms_device (
  device_id INT PRIMARY KEY,
  proxy_ip VARCHAR(64) NOT NULL DEFAULT '',
  proxy_port INT NOT NULL DEFAULT 0,
  rtsp_high VARCHAR(255) NOT NULL DEFAULT '',
  rtsp_normal VARCHAR(255) NOT NULL DEFAULT ''
);

-- NVR outputs: play_path is a comma list of channel counts per area, taken from nvr_camera_mapping in rowid order.
DROP TABLE IF EXISTS nvr_setting;
CREATE TABLE nvr_setting (
  nvr_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  nvr_name VARCHAR(255) NOT NULL DEFAULT '',
  user_id INT,
  flag INT NOT NULL DEFAULT 1,
  play_path VARCHAR(255) NOT NULL DEFAULT '',
  play_args VARCHAR(255) NOT NULL DEFAULT '',
  nvr_info VARCHAR(255),
  block_duration INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS nvr_camera_mapping;
CREATE TABLE nvr_camera_mapping (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  nvr_id INT NOT NULL,
  device_id INT NOT NULL
);

-- Sites: building > floor > area, and the devices of an area.
DROP TABLE IF EXISTS privilege_building;
CREATE TABLE privilege_building (
  building_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  building_name VARCHAR(64) NOT NULL DEFAULT '',
  building_info VARCHAR(255) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS privilege_floor;
CREATE TABLE privilege_floor (
  floor_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  floor_name VARCHAR(64) NOT NULL DEFAULT '',
  building_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS privilege_area;
CREATE TABLE privilege_area (
  area_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  area_name VARCHAR(64) NOT NULL DEFAULT '',
  floor_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS privilege_device_area_mapping;
CREATE TABLE privilege_device_area_mapping (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  area_id INT NOT NULL,
  device_id INT NOT NULL
);

-- Events: the log, the trigger types with their icons, I/O to preset mapping, recording schedules per weekday.
DROP TABLE IF EXISTS av_status_log;
CREATE TABLE av_status_log (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  log_id INT NOT NULL DEFAULT 0,
  event_type_id INT NOT NULL DEFAULT 0,
  area_id INT NOT NULL DEFAULT 0,
  device_id INT NOT NULL DEFAULT 0,
  device_name VARCHAR(64) NOT NULL DEFAULT '',
  user_name VARCHAR(64) NOT NULL DEFAULT '',
  media_path VARCHAR(255) NOT NULL DEFAULT '',
  memo TEXT NOT NULL DEFAULT '',
  status_time DATETIME,
  db_time DATETIME
);
DROP TABLE IF EXISTS trigger_type;
CREATE TABLE trigger_type (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  trigger_name VARCHAR(64) NOT NULL DEFAULT '',
  trigger_content MEDIUMBLOB
);
DROP TABLE IF EXISTS iomapping;
CREATE TABLE iomapping (
  source_device_id INT NOT NULL,
  preset_id INT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS av_recording_schedule;
CREATE TABLE av_recording_schedule (
  schedule_id INTEGER PRIMARY KEY AUTO_INCREMENT,
  sun VARCHAR(255) NOT NULL DEFAULT '',
  mon VARCHAR(255) NOT NULL DEFAULT '',
  tue VARCHAR(255) NOT NULL DEFAULT '',
  wed VARCHAR(255) NOT NULL DEFAULT '',
  thu VARCHAR(255) NOT NULL DEFAULT '',
  fri VARCHAR(255) NOT NULL DEFAULT '',
  sat VARCHAR(255) NOT NULL DEFAULT ''
);

-- One-row settings: the system, the current selection shared between the programs, the snapshot and backup folders.
DROP TABLE IF EXISTS system_config;
CREATE TABLE system_config (
  use_ms_stream TINYINT NOT NULL DEFAULT 0,
  soft_decoding TINYINT NOT NULL DEFAULT 0,
  max_multipalyback_count INT NOT NULL DEFAULT 4,
  maxDevicesInRecord INT NOT NULL DEFAULT 24
);
DROP TABLE IF EXISTS selections;
CREATE TABLE selections (
  deviceid INT NOT NULL DEFAULT 0,
  groupid INT NOT NULL DEFAULT 0,
  ptz TINYINT NOT NULL DEFAULT 0,
  mousehover INT NOT NULL DEFAULT 0,
  eventid INT NOT NULL DEFAULT 0,
  eventlimit INT NOT NULL DEFAULT 10,
  level INT NOT NULL DEFAULT 1,
  EmapLiveStatus TINYINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS remote_setting;
CREATE TABLE remote_setting (
  snap_path VARCHAR(255) NOT NULL DEFAULT '',
  backup_path VARCHAR(255) NOT NULL DEFAULT ''
);
-- The playback timeline's bookmarks (043): a user's marks at times of a device's recording.
DROP TABLE IF EXISTS bookmark;
CREATE TABLE bookmark (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  user_id INT NOT NULL,
  device_id INT NOT NULL,
  mark_time DATETIME NOT NULL
);

-- The drives whose oldest recordings the recording server may overwrite (041 sets them, 040 reads them).
DROP TABLE IF EXISTS record_overwrite;
CREATE TABLE record_overwrite (
  drive VARCHAR(64) PRIMARY KEY
);

-- The video wall: what each screen shows (one of: a sequence or predefined NVR output, a group, one device, the event
-- monitor, the e-map), and which machine (its processor id) holds a device's PTZ.
DROP TABLE IF EXISTS matrix_config;
CREATE TABLE matrix_config (
  screen_id INT PRIMARY KEY,
  sequence_id INT NOT NULL DEFAULT 0,
  predefined_id INT NOT NULL DEFAULT 0,
  group_id INT NOT NULL DEFAULT 0,
  group_sequence INT NOT NULL DEFAULT 0,
  advanced_live INT NOT NULL DEFAULT 0,
  event_monitor TINYINT NOT NULL DEFAULT 0,
  emap TINYINT NOT NULL DEFAULT 0
);
DROP TABLE IF EXISTS ptz_occupied;
CREATE TABLE ptz_occupied (
  device_id INT NOT NULL,
  processor_id VARCHAR(64) NOT NULL DEFAULT ''
);

-- ALPR (licence-plate) servers that report to the CMS, by address: their port and folders, and the cameras they read
-- (alpr_ch: the camera's number on that server; device_id: the CMS device of that camera; rtsp: its address).
DROP TABLE IF EXISTS alpr_config;
CREATE TABLE alpr_config (
  alpr_ip VARCHAR(64) PRIMARY KEY,
  alpr_port INT NOT NULL DEFAULT 80,
  snapshot_folder VARCHAR(255) NOT NULL DEFAULT '',
  video_folder VARCHAR(255) NOT NULL DEFAULT '',
  member_folder VARCHAR(255) NOT NULL DEFAULT '',
  business_folder VARCHAR(255) NOT NULL DEFAULT '',
  booked_folder VARCHAR(255) NOT NULL DEFAULT ''
);
DROP TABLE IF EXISTS alpr_camera;
CREATE TABLE alpr_camera (
  rowid INTEGER PRIMARY KEY AUTO_INCREMENT,
  alpr_ip VARCHAR(64) NOT NULL,
  alpr_ch INT NOT NULL,
  device_id INT NOT NULL,
  description VARCHAR(255) NOT NULL DEFAULT '',
  site VARCHAR(255) NOT NULL DEFAULT '',
  rtsp VARCHAR(255) NOT NULL DEFAULT '',
  full_rtsp VARCHAR(255) NOT NULL DEFAULT ''
);

-- Sample rows: user 1 (who logs in to the CMS as admin, password admin) with a 4-channel layout of two cameras on the
-- camera stand-in at 127.0.0.1:8081, NVR output 1 and area 1 holding both.
INSERT INTO system_config (use_ms_stream) VALUES (0);
INSERT INTO selections (deviceid) VALUES (0);
INSERT INTO remote_setting (snap_path, backup_path) VALUES ('snapshot', 'backup');
INSERT INTO record_remote (ip) VALUES ('127.0.0.1');
-- The licence-plate events' trigger type (its icon a blank placeholder), and that of the IVS events whose memo holds
-- the points of the detected object ("Point:x,y x,y ..." on 704x480), which the playback timeline (043) draws.
INSERT INTO trigger_type (trigger_name, trigger_content) VALUES ('LPR', X'89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000B49444154789C6360000200000500017A5EAB3F0000000049454E44AE426082');
INSERT INTO trigger_type (trigger_name) VALUES ('IVS');
INSERT INTO privilege_controller_user (user_controller_id, layoutchannels, user_name, user_password) VALUES (1, 4, 'admin', 'admin');
INSERT INTO display_config (user_id) VALUES (1);
INSERT INTO privilege_device_group (device_group_id, device_group_name, device_group_info, best_quality, ocx_format)
  VALUES (1, 'IP Camera', 'IP Camera', 'HD1080P', 'H264');
INSERT INTO privilege_device (device_id, device_name, device_info, device_group_id) VALUES
  (1, 'Camera 1', 'IP Camera', 1),
  (2, 'Camera 2', 'IP Camera', 1);
INSERT INTO privilege_device_additional (device_id) VALUES (1), (2);
INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, StreamingState,
    ScaledStreamingState, TriggerInfoCh, mapping_ch_id) VALUES
  (1, '127.0.0.1', 8081, '/ch1', 'admin', 'admin', 'TCP', 'D1', '/ch1', 1),
  (2, '127.0.0.1', 8081, '/ch2', 'admin', 'admin', 'TCP', 'D1', '/ch2', 2);
INSERT INTO privilege_user_device_permission (UserId, deviceId) VALUES (1, 1), (1, 2);
INSERT INTO device_live (layout_id, user_id, device_ids) VALUES (4, 1, '1,2');
INSERT INTO device_group (group_id, mapping_group_id, group_name, device_ids) VALUES (1, 1, 'Group 1', '1,2');
INSERT INTO nvr_setting (nvr_id, nvr_name, user_id, play_path, play_args) VALUES (1, 'Custom Live Layout', 1, '2', '0');
INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (1, 1), (1, 2);
INSERT INTO privilege_building (building_id, building_name) VALUES (1, 'Building 1');
INSERT INTO privilege_floor (floor_id, floor_name, building_id) VALUES (1, 'Floor 1', 1);
INSERT INTO privilege_area (area_id, area_name, floor_id) VALUES (1, 'Area 1', 1);
INSERT INTO privilege_device_area_mapping (area_id, device_id) VALUES (1, 1), (1, 2);
-- FOS: up to 4 NVRs backed up, recording into FOS_Record; as an NVR, this database's CGI port is the camera
-- stand-in's and its channels 1 and 2 are cameras 1 and 2.
INSERT INTO privilege_device_group (device_group_id, device_group_name, device_group_info) VALUES
  (10, 'CMS (PC Base NVR)', 'CMS (PC Base NVR)');
INSERT INTO record_function (max_fos, fos_dir) VALUES (4, 'FOS_Record');
INSERT INTO cn_setting (cgi_port) VALUES (8081);
INSERT INTO cn_push_status (ch_id, device_id) VALUES (1, 1), (2, 2);
-- NVR output 2 (QuaviDor): block 0 is camera 11 alone, block 1 the 2x2 grid of cameras 11 to 14; camera 13 has failed
-- over to its backup, camera 15 (back_id), and camera 14 is on port 8082, where no camera answers.
INSERT INTO privilege_device (device_id, device_name, device_info, device_group_id) VALUES
  (11, 'Camera 11', 'IP Camera', 1), (12, 'Camera 12', 'IP Camera', 1), (13, 'Camera 13', 'IP Camera', 1),
  (14, 'Camera 14', 'IP Camera', 1), (15, 'Camera 15', 'IP Camera', 1);
INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceCh, SourceUserId, SourceUserPw, StreamingState,
    ScaledStreamingState, mapping_ch_id, back_id) VALUES
  (11, '127.0.0.1', 8081, '/ch11', 'admin', 'admin', 'TCP', 'D1', 1, 0),
  (12, '127.0.0.1', 8081, '/ch12', 'admin', 'admin', 'TCP', 'D1', 2, 0),
  (13, '127.0.0.1', 8081, '/ch13', 'admin', 'admin', 'TCP', 'D1', 3, 15),
  (14, '127.0.0.1', 8082, '/ch14', 'admin', 'admin', 'TCP', 'D1', 4, 0),
  (15, '127.0.0.1', 8081, '/ch15', 'admin', 'admin', 'TCP', 'D1', -1, 0);
INSERT INTO nvr_setting (nvr_id, play_path, play_args) VALUES (2, '1,4', '0');
INSERT INTO nvr_camera_mapping (nvr_id, device_id) VALUES (2, 11), (2, 11), (2, 12), (2, 13), (2, 14);
