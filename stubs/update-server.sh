#!/bin/bash
# Stand-in for the PlugInJC update server: serves api/version and the plugin's zip on 127.0.0.1:8765.
set -e
VERSION=${VERSION:-1.0}
work=${TMPDIR:-/tmp}/jcloader-update-server
rm -rf "$work" && mkdir -p "$work/api"
dotnet build "$(dirname "$0")/PlugInJC" -o "$work/build"
cd "$work"
(cd build && python3 -m zipfile -c "../PlugInJC-$VERSION.zip" PlugInJC.dll)
echo "{\"version\": \"$VERSION\", \"url\": \"http://127.0.0.1:8765/PlugInJC-$VERSION.zip\"}" > api/version
exec python3 -m http.server 8765 --bind 127.0.0.1
