#!/bin/bash
# Starts the TV guide server stand-in in the background, then TVControl under mono;
# without a DISPLAY, inside Xvfb with a device-sized screen (SCREEN=480x640 for the larger one) and a window manager.
cd "$(dirname "$0")"
dotnet build TVControl.csproj -nologo -v q || exit 1
python3 stubs/server/tvserver.py &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
if [ -z "$DISPLAY" ]; then
  xvfb-run -a -s "-screen 0 ${SCREEN:-240x320}x24" sh -c 'matchbox-window-manager -use_titlebar no & mono bin/TVControl.exe'
else
  mono bin/TVControl.exe
fi
