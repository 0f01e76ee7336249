#!/usr/bin/env bash
# Starts the game's server stand-in (stubs/GameServer) on 127.0.0.1, runs the example host with this script's
# standard input, then stops the server. Usage: bash example/run-with-server.sh < commands.txt
set -u
cd "$(dirname "$0")/.."
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >/dev/null || exit 1
dotnet build example/Example.csproj -v q -nologo >/dev/null || exit 1
log=$(mktemp)
(cd stubs/GameServer && exec dotnet bin/Debug/net10.0/GameServer.dll) >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null' EXIT
for i in $(seq 1 100); do
	grep -q "GameServer ready" "$log" && break
	sleep 0.1
done
dotnet example/bin/Debug/net10.0/PrileTia.Example.dll
