#!/usr/bin/env bash
# Builds the site, then serves it with mod-mono-server4 behind Apache (mod_mono) until stopped.
# Settings: KUPLOAD_LISTEN, the address:port Apache listens on (default 127.0.0.1:8089);
# KUPLOAD_MONO_PORT, the loopback port of the mono server (default 9089).
set -euo pipefail
cd "$(dirname "$0")"
LISTEN=${KUPLOAD_LISTEN:-127.0.0.1:8089}
MONO_PORT=${KUPLOAD_MONO_PORT:-9089}
SITE=$PWD/KUploadPlusDemo/src
RUN=$(mktemp -d)

dotnet build -nologo -v q KUploadPlusDemo/KUploadPlusDemo.csproj
mkdir -p "$SITE/temp" "$SITE/KUploadPlusDemo/test"
chmod 755 "$RUN"

trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$RUN"' EXIT
trap 'exit 0' INT TERM
MONO_IOMAP=all mod-mono-server4 --nonstop --address 127.0.0.1 --port "$MONO_PORT" --applications "/:$SITE" &
sed -e "s|@RUN@|$RUN|g" -e "s|@LISTEN@|$LISTEN|g" -e "s|@MONO_PORT@|$MONO_PORT|g" apache.conf > "$RUN/apache.conf"
# Apache kills its whole process group when it stops: setsid gives it a group of its own.
setsid apache2 -f "$RUN/apache.conf" -D FOREGROUND &
echo "serving http://$LISTEN/"
wait
