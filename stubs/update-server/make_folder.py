#!/usr/bin/env python3
"""Stand-in for the update server's content: writes EncryptUSB_VersionInfo.xml and the installation
zip into a folder, from the stand-in drive app (stubs/DriveApp). In the zip, payload/ is what the
installer copies to the drive's .ElsaTor folder, and EncryptUSB.exe goes to the drive root.

    python3 make_folder.py --app DriveApp.exe --out FOLDER [--version 7.1.6.0]
"""
import argparse
import os
import zipfile

ZIP_NAME = "EncryptUSB_Installation.zip"
ENTRIES = [
    "EncryptUSB.exe",
    "payload/USB-to-Cloud.exe",
    "payload/EncryptUSB/Windows/app/bin/EncryptUSB.exe",
]
VERSION_INFO = """<?xml version="1.0" encoding="utf-8"?>
<EncryptUSB_VersionInfo>
  <CurrentVersion>{version}</CurrentVersion>
  <InstallationFileName>{zip}</InstallationFileName>
  <InstallationDotNetInstallExcludedFileName>{zip}</InstallationDotNetInstallExcludedFileName>
  <FullInstallationFileName>{zip}</FullInstallationFileName>
</EncryptUSB_VersionInfo>
"""


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--app", required=True, help="the stand-in drive app's .exe")
    parser.add_argument("--out", required=True, help="the folder to fill")
    parser.add_argument("--version", default="7.1.6.0", help="the version the server offers")
    args = parser.parse_args()
    os.makedirs(args.out, exist_ok=True)
    with zipfile.ZipFile(os.path.join(args.out, ZIP_NAME), "w", zipfile.ZIP_DEFLATED) as archive:
        for entry in ENTRIES:
            archive.write(args.app, entry)
    with open(os.path.join(args.out, "EncryptUSB_VersionInfo.xml"), "w", encoding="utf-8") as info:
        info.write(VERSION_INFO.format(version=args.version, zip=ZIP_NAME))


if __name__ == "__main__":
    main()
