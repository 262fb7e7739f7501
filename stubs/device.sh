#!/bin/bash
# The start: lays out the device's folders, puts the program stand-in where a program is missing, builds
# the launcher when it is not built yet, then runs it under Mono with the arguments given.
stubs="$(cd "$(dirname "$0")" && pwd)"
exe="$stubs/../src/bin/Debug/net48/BootLauncher.exe"
mkdir -p "/Storage Card" "/hard disk" /Intel/TM/Configs
for app in tm1 sd watchdog; do
	[ -e /Intel/TM/$app.exe ] || cp "$stubs/app.exe" /Intel/TM/$app.exe
done
[ -e "$exe" ] || dotnet build "$stubs/../src" -nologo -v q >&2 || exit 1
PATH="$stubs:$PATH" MONO_IOMAP=all exec mono "$exe" "$@"
