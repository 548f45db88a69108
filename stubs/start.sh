#!/usr/bin/env bash
# Starts MariaDB when it is not running, loads a fresh database from db/schema.sql and starts the
# application server stand-in (stubs/ApServer) in the background; its process id goes to apserver.pid.
set -e
cd "$(dirname "$0")/.."
if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql < db/schema.sql
[ -f stubs/ApServer/bin/Debug/net48/ApServer.exe ] || dotnet build stubs/ApServer -v q
if [ -f apserver.pid ] && kill -0 "$(cat apserver.pid)" 2>/dev/null; then
    kill "$(cat apserver.pid)"
    sleep 1
fi
nohup mono stubs/ApServer/bin/Debug/net48/ApServer.exe > apserver.log 2>&1 &
echo $! > apserver.pid
for i in $(seq 30); do grep -q listening apserver.log && break; sleep 1; done
cat apserver.log
grep -q listening apserver.log
