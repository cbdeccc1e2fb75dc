#!/usr/bin/env bash
# Builds, starts the AM App Store service stand-in on the sample environment unless a service
# already answers on port 8733, runs the program with the given arguments on the current display,
# then stops the service it started.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build AppStore.sln -nologo -v q
localPath="${AM_LOCAL_PATH:-$HOME/.am-appstore}"
servicePid=""
answers() { (exec 3<> /dev/tcp/127.0.0.1/8733) 2> /dev/null; }
if ! answers; then
    mono stubs/AppStoreService/bin/Debug/net48/AppStoreService.exe stubs/Environment "$localPath" ${AM_COLLECTION:+"$AM_COLLECTION"} &
    servicePid=$!
    trap 'kill "$servicePid" 2> /dev/null || true' EXIT
    for _ in $(seq 60); do answers && break; sleep 0.5; done
fi
mono src/bin/Debug/net48/AppStore.exe "$@"
