#!/usr/bin/env bash
# Stand-in for the USB dongle on a serial port: links a pty at /dev/ttyUSB0 (root) with socat, dongle.py answering
# the tool's probe on its other side, builds and preloads ioctl_shim.c so that Mono can open the pty as a serial
# port, and starts the tool with the peers file given as the first argument (default: stubs/peers.txt).
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
exe=$root/src/bin/Debug/net48/CT868BLEManagementTool.exe
[ -f "$exe" ] || dotnet build "$root/CT868BLEManagementTool.sln" -nologo -v q || exit 1
export MONO_IOMAP=all
export DONGLE_PEERS_FILE=$(realpath "${1:-$here/peers.txt}")
mkdir -p "$here/bin"
gcc -shared -fPIC -o "$here/bin/ioctl_shim.so" "$here/ioctl_shim.c" -ldl || exit 1
socat PTY,link=/dev/ttyUSB0,raw,echo=0 EXEC:"python3 $here/dongle.py" &
socat_pid=$!
for i in $(seq 50); do [ -e /dev/ttyUSB0 ] && break; sleep 0.1; done
# Held open so that the pty stays when the tool closes the port (Reconnect dongle opens it again).
exec 3<>/dev/ttyUSB0
LD_PRELOAD=$here/bin/ioctl_shim.so mono "$exe"
rc=$?
exec 3>&-
kill $socat_pid 2>/dev/null
exit $rc
