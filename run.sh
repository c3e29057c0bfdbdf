#!/usr/bin/env bash
# Installs what this machine lacks (Mono, WinForms, Xvfb), builds, then runs the tests
# (./run.sh test) or starts the program (./run.sh start), under Xvfb where there is no display.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    sudo=""
    [ "$(id -u)" = 0 ] || sudo=sudo
    $sudo apt-get update -q
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q $missing
fi

display() {
    if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a "$@"; fi
}

case "${1:-test}" in
    test)
        dotnet build tests/Geo3D.Tests -nologo -v q
        runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
        display mono "$runner" tests/Geo3D.Tests/bin/Debug/net48/Geo3D.Tests.dll -noappdomain -parallel none
        ;;
    start)
        dotnet build src -nologo -v q
        display mono src/bin/Debug/net48/Geo3D.exe
        ;;
esac
