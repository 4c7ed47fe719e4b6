#!/usr/bin/env bash
# Stand-in for the update server: builds the stand-in drive app, fills stubs/update-server/www with
# the version info and installation zip (make_folder.py), and serves that folder on 127.0.0.1.
# PORT (8765, as the Linux build's .config names it) and VERSION (7.1.6.0) may be set.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../DriveApp/DriveApp.csproj" -nologo -v q -o "$here/../DriveApp/bin/out" >/dev/null
python3 "$here/make_folder.py" --app "$here/../DriveApp/bin/out/DriveApp.exe" --out "$here/www" --version "${VERSION:-7.1.6.0}"
exec python3 -m http.server "${PORT:-8765}" --bind 127.0.0.1 --directory "$here/www"
