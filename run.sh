#!/usr/bin/env bash
# Builds what changed, then runs all tests (./run.sh test) or starts one program
# (./run.sh iWeather or ./run.sh Settings) from bin/, the folder that holds both.
set -eu
cd "$(dirname "$0")"

# The programs reach the weather feed stand-in as their proxy, on this machine; a program that the
# other one starts inherits the setting.
FEED_PORT=${FEED_PORT:-8351}
export http_proxy=http://127.0.0.1:$FEED_PORT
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
    dotnet build iWeather.slnx
    start_feed
    trap 'kill $feed 2>/dev/null' EXIT
    cd tests/bin
    xvfb-run -a mono xunit.console.exe Tests.dll -noshadow -parallel none ;;
  iWeather|Settings)
    dotnet build -v q -nologo iWeather.slnx
    start_feed
    cd bin
    exec mono "$1.exe" ;;
  *)
    echo "usage: ./run.sh test | iWeather | Settings" >&2
    exit 2 ;;
esac
