CREATE TABLE ComepUser (
	id INTEGER PRIMARY KEY,
	initial INTEGER DEFAULT 1,
	save_time INTEGER DEFAULT 0,
	save_hisCnt INTEGER DEFAULT 0,
	save_hisNo TEXT DEFAULT '',
	save_selectNow INTEGER DEFAULT 0,
	save_selectBtnMode INTEGER DEFAULT 0,
	save_selectMode INTEGER DEFAULT 0,
	save_selectAns INTEGER DEFAULT 0,
	save_selectAnsEnd INTEGER DEFAULT 0,
	save_playendf INTEGER DEFAULT 0,
	save_date TEXT DEFAULT '',
	save_listId INTEGER DEFAULT 0,
	save_acbFileName TEXT DEFAULT '',
	save_title TEXT DEFAULT '',
	save_blockStart INTEGER DEFAULT 0,
	save_type INTEGER DEFAULT 0,
	save_silentMode INTEGER DEFAULT 0
);
INSERT INTO ComepUser (id) VALUES (1), (2), (3), (4), (5), (6), (7), (8), (9), (10);
