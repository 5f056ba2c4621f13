#!/usr/bin/env bash
# Starts the app as the phone would, against the replacement news server: builds, starts stubs/NewsServer on a
# free loopback port, runs stubs/PhoneHost with http_proxy pointing at it (arguments such as --fresh are passed
# on; commands are read from stdin), and stops the server when the host ends.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
for project in PhoneHost NewsServer; do
  out=$(dotnet build "$top/stubs/$project/$project.csproj" -v q -nologo) || { echo "$out" >&2; exit 1; }
done
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
dotnet "$top/stubs/NewsServer/bin/Debug/net10.0/NewsServer.dll" "$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
http_proxy="http://127.0.0.1:$port" dotnet "$top/stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll" "$@"
