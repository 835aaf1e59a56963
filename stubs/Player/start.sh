#!/usr/bin/env bash
# Stand-in for the Unity player: builds it, packs the app package, serves stubs/cdn on 127.0.0.1, runs it.
# Usage: bash stubs/Player/start.sh [DATA_DIR] [--offline]   (default data folder: run/data)
set -euo pipefail
data=run/data
opts=()
for a in "$@"; do
    case $a in
        --offline) opts+=(--offline) ;;
        *) data=$(realpath -m "$a") ;;
    esac
done
cd "$(dirname "$0")/../.."
dotnet build stubs/Player/Player.csproj -nologo -v q
app=run/app/StreamingAssets
rm -rf "$app"
mkdir -p "$app" "$data"
bsdtar --format 7zip -cf "$app/res1.data" -C stubs/package/res files.txt lua
cp src/StreamingAssets/Language.txt stubs/package/VersionCode.txt stubs/package/res/files.txt "$app/"
# the copy branch's Lua bundle (a zip of lua/) and its empty manifest, under the md5 names it asks for
md5() { printf %s "$1" | md5sum | cut -d' ' -f1; }
bsdtar --format zip -cf "$app/$(md5 lua/lua.unity3d)" -C stubs/package/res/lua $(ls stubs/package/res/lua)
: > "$app/$(md5 lua/lua.unity3d.manifest)"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server --bind 127.0.0.1 "$port" --directory stubs/cdn &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for i in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done
dotnet stubs/Player/bin/Debug/net10.0/Player.dll --data "$data" --streaming "$app" --server "http://127.0.0.1:$port/" "${opts[@]}"
