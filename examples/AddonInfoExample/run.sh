#!/usr/bin/env bash
# Builds the example and starts it on the sample data:
#   bash examples/AddonInfoExample/run.sh [add <program path or http(s) URL>]
# ProgramFiles points at the sample program folder; APPDATA, ProgramData, HOME (Mono's HKCU) and
# MONO_REGISTRY_PATH (HKLM, a copy of the sample's, which holds the installed version) at a fresh
# folder that is removed afterwards.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/AddonInfoExample.csproj" -nologo -v q >&2
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
cp -r "$here/sample/registry" "$work/registry"
mkdir -p "$work/home" "$work/appdata" "$work/programdata"
HOME="$work/home" MONO_REGISTRY_PATH="$work/registry" ProgramFiles="$here/sample/ProgramFiles" \
    APPDATA="$work/appdata" ProgramData="$work/programdata" \
    xvfb-run -a -s "-screen 0 1920x1080x24" mono "$here/bin/Debug/net48/AddonInfoExample.exe" "$@"
