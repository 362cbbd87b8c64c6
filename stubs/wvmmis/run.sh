#!/usr/bin/env bash
# Runs the agent as a user would, against the portal stand-in on localhost:8480, in the folder ./run:
#   bash stubs/wvmmis/run.sh [TRANSMIT_MODE (4: remittances; default 1: claims and reports)] [expired]
# then prints the activity file. The .ccs files sit there under their Windows names, as the agent reads them.
set -e
here=$(cd "$(dirname "$0")" && pwd)
agent="$here/../../src/medicaid_wv_java"
dotnet build -nologo -v q "$agent/MedicaidWv.csproj" && dotnet build -nologo -v q "$here/WvmmisPortal.csproj"
mkdir -p run/upload && cd run
rm -rf portal download && cp -r "$here/data" portal && cp "$here/claim837.x12" upload/
sed "s|<TransmitMode>1<|<TransmitMode>${1:-1}<|" "$here/WebEcsStartup.ccs" > 'c:\norrimex\ecs\WebEcsStartup.ccs'
cp "$here/MedicaidWvScript.ccs" 'c:\norrimex\ecs\MedicaidWv\MedicaidWvScript.ccs'
mono "$here/bin/Debug/net48/WvmmisPortal.exe" 8480 tp000123 'Secret#1' portal $2 & portal=$!
sleep 2
xvfb-run -a mono "$agent/bin/Debug/net48/MedicaidWv.exe" || true
kill $portal
cat 'c:\norrimex\ecs\WebEcsActivity.txt'
