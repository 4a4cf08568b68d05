#!/usr/bin/env bash
# Installs MariaDB from Debian's packages where it is missing, starts it on this machine, creates the
# user that the tests and the example connect as, and loads the localization schema.
# CARBON_SQL_PORT, CARBON_SQL_USER and CARBON_SQL_PASSWORD override the defaults, as in the tests.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${CARBON_SQL_PORT:-3306}
user=${CARBON_SQL_USER:-carbon}
password=${CARBON_SQL_PASSWORD:-carbon}

if ! command -v mariadbd >/dev/null; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
	mkdir -p /run/mysqld
	chown mysql:mysql /run/mysqld
	(mariadbd-safe --port="$port" >/dev/null 2>&1 &)
	for _ in $(seq 60); do
		mariadb-admin ping --silent >/dev/null 2>&1 && break
		sleep 1
	done
fi

mariadb -uroot <<SQL
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
GRANT ALL PRIVILEGES ON localization.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
mariadb -uroot < "$here/localization.sql"
echo "MariaDB is up on port $port; user $user; schema loaded."
