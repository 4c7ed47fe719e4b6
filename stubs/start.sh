#!/usr/bin/env bash
# Starts the installer under Xvfb with the stand-ins from stubs/: the update server on 127.0.0.1,
# the Windows API library (mapped by the Linux build's .config) and the browser launcher
# (stubs/bin/xdg-open). Arguments go to the installer, e.g. --drive E /AppUpdate.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../src/EncryptUSBInstaller.csproj" -nologo -v q
bash "$here/update-server/serve.sh" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
export PATH="$here/bin:$PATH" MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1024x768x24" mono "$here/../src/bin/Debug/EncryptUSBInstaller.exe" "$@"
