#!/usr/bin/env bash
# README command 2: starts wsMeldavel with its stand-ins on 127.0.0.1 and leaves it answering:
# slapd (Active Directory, port 3890), CAWebAPI (CA back end, port 8091) and IISHost (XCEP and
# WSTEP, port 8090). `./start.sh stop` stops them by the process ids kept in .run/.
set -euo pipefail
cd "$(dirname "$0")"
RUN=.run
mkdir -p "$RUN"

stop() {
    for name in iishost cawebapi slapd; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

wait_port() {
    for _ in $(seq 1 90); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 1
    done
    echo "nothing answers on 127.0.0.1:$1" >&2
    return 1
}

if [ "${1:-}" = stop ]; then
    stop
    exit 0
fi
stop
[ "${NO_BUILD:-}" = 1 ] || dotnet build Security.slnx -nologo -v q

SLAPD=$(command -v slapd || echo /usr/sbin/slapd)
rm -rf "$RUN/ldap" "$RUN/agents"
mkdir -p "$RUN/ldap/data" "$RUN/eventlog"
"$(dirname "$SLAPD")/slapadd" -f stubs/ActiveDirectory/slapd.conf -l stubs/ActiveDirectory/directory.ldif -q
"$SLAPD" -d 0 -f stubs/ActiveDirectory/slapd.conf -h ldap://127.0.0.1:3890/ >"$RUN/slapd.log" 2>&1 &
echo $! >"$RUN/slapd.pid"

mono stubs/CAWebAPI/bin/Debug/net48/CAWebAPI.exe stubs/CAWebAPI/data >"$RUN/cawebapi.log" 2>&1 &
echo $! >"$RUN/cawebapi.pid"
wait_port 3890
wait_port 8091

MONO_EVENTLOG_TYPE="local:$PWD/$RUN/eventlog" mono stubs/IISHost/bin/Debug/net48/IISHost.exe >"$RUN/iishost.log" 2>&1 &
echo $! >"$RUN/iishost.pid"
wait_port 8090
echo "wsMeldavel answers on http://127.0.0.1:8090/XCEP and http://127.0.0.1:8090/WSTEP; its log is in $RUN/eventlog/wsMeldavel"
