#!/usr/bin/env bash
# README command 1: builds everything and runs all tests. Starts what the tests need on
# 127.0.0.1 (Azurite for Azure Storage, and wsMeldavel with its stand-ins through start.sh) and
# stops them after, by process id.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
mkdir -p "$RUN"
PIDS=()
cleanup() {
    for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done
    for p in "${PIDS[@]}"; do wait "$p" 2>/dev/null || true; done
    ./start.sh stop
}
trap cleanup EXIT

wait_port() {
    for _ in $(seq 1 60); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 1
    done
    echo "nothing answers on 127.0.0.1:$1" >&2
    return 1
}

if [ ! -x .azurite/node_modules/.bin/azurite ]; then
    npm install --prefix .azurite --no-audit --no-fund azurite@3.35.0 >"$RUN/npm.log" 2>&1
fi

dotnet build Security.slnx -nologo -v q

.azurite/node_modules/.bin/azurite --inMemoryPersistence --loose --skipApiVersionCheck --disableTelemetry \
    --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 >"$RUN/azurite.log" 2>&1 &
PIDS+=($!)
wait_port 10000; wait_port 10001; wait_port 10002

NO_BUILD=1 ./start.sh

set +e
# The tests run on one CPU: on several, Mono's HTTP client now and then reports a request that
# reached Azurite as failed, and the storage client's resend of a delete or conditional write fails.
taskset -c 0 dotnet test tests/Security.Tests.csproj --no-build -nologo "$@" | tee "$RUN/test.log"
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "^(Passed|Failed)!" "$RUN/test.log" | tail -1)
if [ -n "$summary" ]; then
    echo "$(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$summary") passed, $(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$summary") failed"
fi
exit "$rc"
