#!/usr/bin/env python3
"""Makes avm600system.db3 from the MariaDB script avm600system.sql, encrypted with the password that
SQLite_DataAccess opens it with (DBPASSWORD), through SQLite3 Multiple Ciphers' native library.
Usage: make_db3.py LIBSQLITE3MC SQL_FILE DB3_FILE"""
import ctypes, os, re, sys

DBPASSWORD = b"<db-password>"

lib_path, sql_path, db_path = sys.argv[1:4]
# The only MariaDB words SQLite does not take: AUTO_INCREMENT (INTEGER PRIMARY KEY is SQLite's own rowid alias).
sql = re.sub(r"\s+AUTO_INCREMENT\b", "", open(sql_path, encoding="utf-8").read())

lib = ctypes.CDLL(lib_path)
db = ctypes.c_void_p()
tmp_path = db_path + ".tmp"
if os.path.exists(tmp_path):
    os.remove(tmp_path)
err = ctypes.c_char_p()
if (lib.sqlite3_open(tmp_path.encode(), ctypes.byref(db)) != 0
        or lib.sqlite3_key(db, DBPASSWORD, len(DBPASSWORD)) != 0
        or lib.sqlite3_exec(db, sql.encode("utf-8"), None, None, ctypes.byref(err)) != 0):
    sys.exit("make_db3: %s" % (err.value or b"cannot open or key the database").decode())
lib.sqlite3_close(db)
os.replace(tmp_path, db_path)
