#!/usr/bin/env bash
# Starts CyreNia under Mono with the stand-ins it needs: builds it (with the kernel32 stand-in)
# when it is not built yet, and starts stubs/standin_server.py on 127.0.0.1:8471 (update server
# and Insight Services) unless it is already up or CYRENIA_STANDIN=off.
top=$(cd "$(dirname "$0")" && pwd)
exe="$top/src/bin/Debug/net48/CyreNia.exe"
[ -f "$exe" ] || dotnet build "$top/src" >&2 || exit 1
up() { (exec 3<>/dev/tcp/127.0.0.1/8471) 2>/dev/null; }
if [ "${CYRENIA_STANDIN:-on}" != off ] && ! up; then
  nohup python3 "$top/stubs/standin_server.py" >/dev/null 2>&1 &
  for _ in $(seq 50); do up && break; sleep 0.1; done
fi
exec mono "$exe" "$@"
