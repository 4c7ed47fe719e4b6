#!/usr/bin/env bash
# Builds the installer, the stand-ins and the tests, and runs the tests under Mono and Xvfb.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/tests/EncryptUSBInstaller.Tests/EncryptUSBInstaller.Tests.csproj" -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# The installer's temp folders and logs go to a folder of this run's.
export TMPDIR=$(mktemp -d)
trap 'rm -rf "$TMPDIR"' EXIT
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono --debug "$runner" \
  "$root/tests/EncryptUSBInstaller.Tests/bin/Debug/EncryptUSBInstaller.Tests.dll" -noshadow
