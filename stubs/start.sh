#!/usr/bin/env bash
# Starts the program against the hopper stand-in (hopper.py) on a port name, /dev/ttyUSB0 unless one
# is given; arguments after the port go to the stand-in, such as --stock 10. The stand-in stops when
# the program closes. The program keeps its last port in the repository's folder.
set -e
cd "$(dirname "$0")/.."
make -s -C stubs
dotnet build src -nologo -v q -clp:ErrorsOnly
port=${1:-/dev/ttyUSB0}
python3 stubs/hopper.py "$port" "${@:2}" &
hopper=$!
trap 'kill $hopper' EXIT
until [ -L "$port" ]; do kill -0 $hopper; sleep 0.1; done
LD_PRELOAD=$PWD/stubs/modemlines.so mono src/bin/Debug/net48/cctalk_Config.exe
