#!/bin/sh
# Stand-in for the installation's HTTP module installer, run by Update.exe after the copy.
echo "ReInstall.bat (stand-in) ran in $(pwd)"
