#!/usr/bin/env bash
# Starts the stand-in server (back end and game server on 127.0.0.1) and the host together;
# the host plays the web page with the lines it reads on standard input.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Server/Server.csproj -nologo -v q >&2
dotnet build host/Host.csproj -nologo -v q >&2
dotnet stubs/Server/bin/Debug/net10.0/StandInServer.dll 18080 17777 >&2 &
trap 'kill $!' EXIT
sleep 1
GAME_API_URL=http://127.0.0.1:18080 dotnet host/bin/Debug/net10.0/Host.dll
