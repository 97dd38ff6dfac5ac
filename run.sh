#!/usr/bin/env bash
# Builds what changed, then runs all tests (./run.sh test) or starts one program
# (./run.sh iWeather or ./run.sh Settings) from bin/, the folder that holds both.
# ./run.sh phone <operator> <signal 0-100> <on power 1|0> <charge, 5308416 full> sets the phone's
# status values again while a program is open.
set -eu
cd "$(dirname "$0")"

# The programs reach the weather feed stand-in as their proxy, on this machine; a program that the
# other one starts inherits the setting. The builds go without it, so that NuGet is reached directly.
FEED_PORT=${FEED_PORT:-8351}
export http_proxy=http://127.0.0.1:$FEED_PORT
# The phone's status values are kept in Mono's registry files, LocalMachine's in bin/registry.
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$PWD/bin/registry}

start_feed() {
  # A second feed on the same port exits at once and the running one serves.
  mono bin/WeatherFeed.exe "$FEED_PORT" >/dev/null 2>&1 &
  feed=$!
  for i in $(seq 50); do
    (: </dev/tcp/127.0.0.1/"$FEED_PORT") 2>/dev/null && return
    sleep 0.1
  done
}

case "${1:-}" in
  test)
    http_proxy= dotnet build iWeather.slnx
    start_feed
    trap 'kill $feed 2>/dev/null || true' EXIT
    cd tests/bin
    export MONO_REGISTRY_PATH=$PWD/registry
    xvfb-run -a mono xunit.console.exe Tests.dll -noshadow -parallel none ;;
  iWeather|Settings)
    http_proxy= dotnet build -v q -nologo iWeather.slnx
    start_feed
    mono bin/PhoneState.exe Mobilnet 50 0 2654208
    cd bin
    exec mono "$1.exe" ;;
  phone)
    shift
    exec mono bin/PhoneState.exe "$@" ;;
  *)
    echo "usage: ./run.sh test | iWeather | Settings | phone <operator> <signal> <on power> <charge>" >&2
    exit 2 ;;
esac
