#!/bin/bash
# Lays out the stand-ins for a host machine (see README) in the scratch folder $1, made afresh:
# registry/ (for MONO_REGISTRY_PATH), home/ (for HOME), bin/FTSupportTool, Middleware/ and ERRORLOG;
# and the host's logs in /usr/share/Zalmelin (CommonApplicationData under Mono).
# Needs the build (dotnet build) first: it takes bin/FTSupportTool from it.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
rm -rf "$1" && mkdir -p "$1/bin"
dir=$(cd "$1" && pwd)
cp -r "$stubs/registry" "$stubs/home" "$stubs/Middleware" "$stubs/ERRORLOG" "$dir/"
sed -i "s|@SCRATCH@|$dir|" "$dir/registry/LocalMachine/software/wow6432node/zalmelin/middleware framework/values.xml"
cp "$stubs/SqlServerStub/bin/Debug/net48/FTSupportTool" "$dir/bin/"
rm -rf /usr/share/Zalmelin && mkdir -p /usr/share/Zalmelin
cp -r "$stubs/ProgramData/Command Centre" /usr/share/Zalmelin/
