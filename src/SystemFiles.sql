CREATE TABLE settings (item TEXT, value TEXT);
CREATE TABLE drives (id INTEGER PRIMARY KEY AUTOINCREMENT, serial_number TEXT, name TEXT, letter TEXT, size INTEGER, file_system TEXT);
CREATE TABLE folders (path TEXT, sub_folder TEXT, drive_id INTEGER, date DATETIME DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE files (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, extension TEXT, path TEXT, size INTEGER, drive_id INTEGER, indexed INTEGER DEFAULT 0, date DATETIME DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE tags (id INTEGER PRIMARY KEY AUTOINCREMENT, word TEXT, date DATETIME DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE f_has_t (file_id INTEGER, tag_id INTEGER);

INSERT INTO settings (item, value) VALUES ('extn', 'doc pdf odt mp3 jpg png txt');
INSERT INTO settings (item, value) VALUES ('minimize', 'true');
INSERT INTO settings (item, value) VALUES ('notify_type', '1');
INSERT INTO settings (item, value) VALUES ('start_mini', '0');
