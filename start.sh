#!/usr/bin/env bash
# Builds the back end and serves it on http://127.0.0.1:8080/: the SQL Server stand-in on
# 127.0.0.1:1433 with src/schooldb.sql and the data scripts given as arguments, then
# fastcgi-mono-server4 on 127.0.0.1:9000 serving src/, then nginx. Stopping it stops all three.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/API.csproj"
dotnet build "$root/stubs/SqlServer"
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$root/src/schooldb.sql" "$@" &
until (: < /dev/tcp/127.0.0.1/1433) 2>/dev/null; do
    kill -0 $! || exit 1
    sleep 0.5
done
fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9000 &
nginx -p "$run" -e stderr -c "$root/nginx.conf" &
wait
