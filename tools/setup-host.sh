#!/usr/bin/env bash
# Installs the Wine host that stands in for Windows, plus the tools that build test payloads.
# Safe to run twice. See shared/HOST.md for why each step is here.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive WINEDEBUG=-all

if [ "$(dpkg --print-architecture)" = arm64 ]; then
  # amd64 Wine through qemu: arm64 Wine cannot start a .NET program
  [ -e /proc/sys/fs/binfmt_misc/register ] || mount -t binfmt_misc binfmt_misc /proc/sys/fs/binfmt_misc
  apt-get update
  apt-get install -y --no-install-recommends qemu-user-static binfmt-support
  update-binfmts --enable qemu-x86_64 || true
  dpkg --add-architecture amd64
  apt-get update
  apt-get install -y --no-install-recommends wine64:amd64 wine
else
  apt-get update
  apt-get install -y --no-install-recommends wine wine64
fi
apt-get install -y --no-install-recommends wixl gcab python3-gi gir1.2-libmsi-1.0

wineboot -i
# Every 64-bit Windows has this key; Launcher's [ARP] conditions read it
wine reg add 'HKLM\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall' /f
wineserver -w
