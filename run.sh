#!/usr/bin/env bash
# Builds what changed, then runs all tests (./run.sh test) or starts one program
# (./run.sh iWeather or ./run.sh Settings) from bin/, the folder that holds both.
set -eu
cd "$(dirname "$0")"
case "${1:-}" in
  test)
    dotnet build iWeather.slnx
    cd tests/bin
    xvfb-run -a mono xunit.console.exe Tests.dll -noshadow -parallel none ;;
  iWeather|Settings)
    dotnet build -v q -nologo iWeather.slnx
    cd bin
    exec mono "$1.exe" ;;
  *)
    echo "usage: ./run.sh test | iWeather | Settings" >&2
    exit 2 ;;
esac
