#!/bin/sh
# The service installer's helper (AppUi.ServiceInstaller): run as administrator, it runs the command it is given
# (launchctl and its arguments); its exit code is the command's.
exec "$@"
