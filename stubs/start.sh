#!/bin/bash
# Starts the tool on this machine, which has no board: it builds the tool, the board stand-in
# (stubs/Board) and the pty shim (stubs/ptyserial.c), links a socat pty pair with the tool's end at
# a free /dev/ttyUSB<n> (a name the Hw Linker list shows), runs the stand-in on the other end and
# T_Boot.exe with the shim preloaded, and stops socat and the stand-in when the window closes.
# Usage: bash stubs/start.sh [FLASH_SIZE]   (the stand-in's flash size in bytes; without it any size fits)
set -e
cd "$(dirname "$0")/.."
dotnet build src/T_Boot
dotnet build stubs/Board
gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
n=0
while [ -e /dev/ttyUSB$n ] || [ -L /dev/ttyUSB$n ]; do n=$((n + 1)); done
dir=$(mktemp -d)
socat pty,raw,echo=0,link=/dev/ttyUSB$n pty,raw,echo=0,link=$dir/board &
socat_pid=$!
trap 'kill $board_pid $socat_pid 2>/dev/null' EXIT
while [ ! -e /dev/ttyUSB$n ] || [ ! -e $dir/board ]; do sleep 0.1; done
export LD_PRELOAD=$PWD/stubs/ptyserial.so
mono stubs/Board/bin/Debug/net48/Board.exe $dir/board $dir/received.tfu $1 &
board_pid=$!
echo "Hw Linker port: /dev/ttyUSB$n; the stand-in writes what it receives to $dir/received.tfu"
mono src/T_Boot/bin/Debug/net48/T_Boot.exe
