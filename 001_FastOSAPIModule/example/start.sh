#!/usr/bin/env bash
# Serves the example site on http://127.0.0.1:8080 until stopped (Ctrl-C): builds, puts the module into
# wwwroot/bin, lays run/FastOSAPI from stubs/FastOSAPI with run/SystemDrive/Program Files/FastOSAPI/Path.dat
# pointing at it, then runs fastcgi-mono-server4 and nginx.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
run=$here/run
dotnet build "$root/FastOSAPI.slnx" -nologo -v q
mkdir -p "$here/demo/wwwroot/bin" "$run/SystemDrive/Program Files/FastOSAPI"
cp "$root"/001_FastOSAPIModule/src/*/bin/Debug/net48/FastOSAPI*.dll "$here/demo/wwwroot/bin/"
[ -d "$run/FastOSAPI" ] || cp -r "$root/stubs/FastOSAPI" "$run/FastOSAPI"
echo "$run/FastOSAPI" > "$run/SystemDrive/Program Files/FastOSAPI/Path.dat"
MONO_IOMAP=all SystemDrive="$run/SystemDrive" fastcgi-mono-server4 /applications=/:"$here/demo/wwwroot" /socket=tcp:127.0.0.1:9000 &
fcgi=$!
nginx -p "$here" -c nginx.conf &
ngx=$!
trap 'kill $fcgi $ngx' EXIT
trap exit INT TERM
echo "http://127.0.0.1:8080/ is served; traffic is metered into $run/FastOSAPI/data/cvhost_meter/demo/"
wait
