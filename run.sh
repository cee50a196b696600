#!/usr/bin/env bash
# Starts NorlaTia: the web service stand-in in the background on 127.0.0.1 (port NORLATIA_PORT,
# 5080 by default), then the device with the app, pointed at it. Type the device's commands
# (README); the service stops when the device quits. Arguments go to the device (its data folder).
set -euo pipefail
cd "$(dirname "$0")"
PORT="${NORLATIA_PORT:-5080}"

dotnet build stubs/NorlaTiaServer -nologo -v q >/dev/null
dotnet build stubs/Device -nologo -v q >/dev/null

dotnet stubs/NorlaTiaServer/bin/Debug/net10.0/NorlaTiaServer.dll --urls "http://127.0.0.1:$PORT" >"${TMPDIR:-/tmp}/norlatia-server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for _ in $(seq 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
    sleep 0.1
done

export NORLATIA_BASE_URL="http://127.0.0.1:$PORT/api/v1/"
export NORLATIA_IMAGES_URL="http://127.0.0.1:$PORT/data-importer/filemanager/repository/"
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
