#!/usr/bin/env bash
# Installs what is missing, builds and serves the example site on 127.0.0.1:8080 while the tests run under Mono,
# then prints "N passed, N failed" from xunit's summary.
set -u
cd "$(dirname "$0")"
missing=$(for p in mono-complete mono-fastcgi-server4 nginx-light; do dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then apt-get update && apt-get install -y $missing || exit 1; fi
bash 001_FastOSAPIModule/example/start.sh &
site=$!
trap 'kill $site 2>/dev/null' EXIT
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/index.html && break; kill -0 $site || exit 1; sleep 1; done
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
MONO_IOMAP=all mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/FastOSAPI.Tests.dll -noshadow | tee test.log
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' test.log | tail -1 | tr -dc '0-9,')
IFS=, read -r total errors failed skipped <<<"$summary"
failed=$((${errors:-0} + ${failed:-0}))
echo "$((${total:-0} - failed - ${skipped:-0})) passed, $failed failed"
[ "${total:-0}" -gt 0 ] && [ "$failed" -eq 0 ]
