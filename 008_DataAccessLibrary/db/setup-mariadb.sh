#!/usr/bin/env bash
# Makes this machine's MariaDB serve the CMS database as MainControlPanel.exe.config names it: registers Debian's
# MariaDB ODBC driver under the name the code asks for, starts MariaDB, creates the database avm600system and its user
# cms/cms600, and (re)loads avm600system.sql. Run as root, after installing mariadb-server unixodbc odbc-mariadb.
# MySql.Data 6.9 fails on the NULL collation ids of MariaDB 10.10+: old_mode NO_NULL_COLLATION_IDS hides them.
set -euo pipefail
cd "$(dirname "$0")"
odbcinst -q -d -n "MySQL ODBC 5.1 Driver" >/dev/null 2>&1 || printf '[MySQL ODBC 5.1 Driver]\nDriver=libmaodbc.so\n' \
  | odbcinst -i -d -r >/dev/null
printf '[mariadbd]\nold_mode=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS\n' > /etc/mysql/mariadb.conf.d/90-cms.cnf
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
mysql -e "SET GLOBAL old_mode = 'UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS';
  CREATE DATABASE IF NOT EXISTS avm600system;
  CREATE USER IF NOT EXISTS 'cms'@'localhost' IDENTIFIED BY 'cms600';
  CREATE USER IF NOT EXISTS 'cms'@'127.0.0.1' IDENTIFIED BY 'cms600';
  GRANT ALL ON avm600system.* TO 'cms'@'localhost';
  GRANT ALL ON avm600system.* TO 'cms'@'127.0.0.1';"
mysql avm600system < avm600system.sql
