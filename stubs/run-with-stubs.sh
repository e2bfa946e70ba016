#!/bin/bash
# Runs a command (give it absolute paths) in the scratch folder $1 as on a host machine: lays out
# the stand-ins there with layout.sh, sets MONO_IOMAP=all, MONO_REGISTRY_PATH and HOME to the
# scratch registry and user folder, starts the SQL Server stand-in on 127.0.0.1:1433 with
# NTLM_USER_FILE for its Integrated Security sign-in, and stops the stand-in when the command ends.
stubs=$(cd "$(dirname "$0")" && pwd)
bash "$stubs/layout.sh" "$1" || exit 1
cd "$1"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/registry" HOME="$PWD/home" NTLM_USER_FILE="$stubs/ntlm_user"
mono "$stubs/SqlServerStub/bin/Debug/net48/SqlServerStub.exe" "$PWD/ERRORLOG" &
sql=$!
trap 'kill $sql' EXIT
for i in $(seq 50); do
    (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break
    sleep 0.2
done
shift
"$@"
