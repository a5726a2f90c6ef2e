#!/usr/bin/env bash
# Starts the helper on Mono: iKeyHelper.exe [-autoRun | -restartServer].
# Builds what is needed, installs and starts the key stand-in when it is not installed, serves the
# update stand-in on 127.0.0.1:18231 while the helper runs, and puts the Windows shell stand-ins
# (stubs/bin) first on PATH.
set -e
top=$(cd "$(dirname "$0")" && pwd)
dotnet build "$top/iKeyHelper.slnx" -v q -nologo | grep -E "error|rror\(s\)" || true
export MONO_IOMAP=all PATH="$top/stubs/bin:$PATH"
mkdir -p "$HOME/Desktop"

"$top/stubs/KeyService/bin/Debug/net48/CnRenlera.Pub.WebSocketServer.exe" install

python3 -m http.server --bind 127.0.0.1 18231 --directory "$top/stubs/update" > /dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in 1 2 3 4 5 6 7 8 9 10; do
    (echo > /dev/tcp/127.0.0.1/18231) 2>/dev/null && break || sleep 0.5
done

cd "$top/norlatec.iKeyHelper/bin/Debug/net48"
if [ -n "$DISPLAY" ]; then
    mono iKeyHelper.exe "$@"
else
    xvfb-run -a -s "-screen 0 1280x800x24" mono iKeyHelper.exe "$@"
fi
