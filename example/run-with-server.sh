#!/usr/bin/env bash
# Starts the game's server stand-in (stubs/GameServer) on 127.0.0.1, runs the example host with this script's
# standard input, then stops the server. Usage: bash example/run-with-server.sh < commands.txt
# The client's CDN host names (ConfigManager) are mapped to the server's web port through PRILETIA_HOSTS, as a
# device's hosts file would map them.
set -u
cd "$(dirname "$0")/.."
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo >/dev/null || exit 1
dotnet build example/Example.csproj -v q -nologo >/dev/null || exit 1
settings=stubs/GameServer/server.settings.json
host=$(grep -o '"Host": *"[^"]*"' $settings | sed 's/.*"\([^"]*\)"$/\1/')
web=$(grep -o '"Web": *[0-9]*' $settings | grep -o '[0-9]*$')
export PRILETIA_HOSTS="${PRILETIA_HOSTS:-cdn.game-content.example=$host:$web,assets-storage.example=$host:$web}"
log=$(mktemp)
(cd stubs/GameServer && exec dotnet bin/Debug/net10.0/GameServer.dll) >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null; rm -f "$log"' EXIT
for i in $(seq 1 100); do
	grep -q "GameServer ready on" "$log" && break
	ps -o stat= -p $server | grep -q "^[^Z]" || { cat "$log" >&2; exit 1; }
	sleep 0.1
done
dotnet example/bin/Debug/net10.0/PrileTia.Example.dll
