#!/usr/bin/env bash
# Builds the library and its tests, then runs them under Mono and Xvfb (a 1920x1080 screen), with
# HOME (Mono's HKCU) and MONO_REGISTRY_PATH (HKLM) in a fresh folder that is removed afterwards,
# and LANG=en_US.UTF-8 so the UI languages are "", "EN" and "EN-US".
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/AddonInfo.Tests/AddonInfo.Tests.csproj" -nologo -v q
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mkdir -p "$work/home" "$work/registry"
HOME="$work/home" MONO_REGISTRY_PATH="$work/registry" LANG=en_US.UTF-8 DOTNET_CLI_HOME="$HOME" DOTNET_NOLOGO=1 \
    xvfb-run -a -s "-screen 0 1920x1080x24" \
    dotnet test "$here/AddonInfo.Tests/AddonInfo.Tests.csproj" --no-build -nologo "$@"
