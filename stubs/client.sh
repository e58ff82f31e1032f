#!/usr/bin/env bash
# Stands for the Windows client: the folder given (default: client/ in the checkout) is its drive
# C:, where the program's Windows paths are plain names. Lays the program folder and the shipped
# Settings.xml there where missing, then runs the built UOFF.exe there under Mono with the
# stand-ins of stubs/.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "${1:-$root/client}" && cd "${1:-$root/client}"
mkdir -p 'C:\paedML_UOFF\ProgramFiles'
settings='C:\paedML_UOFF\ProgramFiles\Settings.xml'
[ -e "$settings" ] || cp "$root/src/ProgramFiles/Settings.xml" "$settings"
export UOFF_LOCAL_ACCOUNTS=${UOFF_LOCAL_ACCOUNTS:-$PWD/LocalAccounts}
exec mono "$root/src/bin/Release/net48/UOFF.exe"
