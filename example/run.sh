#!/bin/bash
# Builds, starts the song server on a free loopback port, and runs the game with http_proxy pointing
# at it; arguments go to the game (the save folder). The server stops when the game ends.
set -e
R="$(cd "$(dirname "$0")/.." && pwd)"
for p in example/Example.csproj stubs/SongServer/SongServer.csproj; do
	out=$(dotnet build "$R/$p" -nologo -v q 2>&1) || { echo "$out" >&2; exit 1; }
done
PORT=8085
while (echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null; do PORT=$((PORT + 1)); done
dotnet "$R/stubs/SongServer/bin/Debug/net10.0/SongServer.dll" $PORT >&2 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.1; done
http_proxy=http://127.0.0.1:$PORT dotnet "$R/example/bin/Debug/net10.0/Example.dll" "$@"
