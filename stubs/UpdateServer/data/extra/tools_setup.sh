#!/bin/sh
echo "Installing the tools"
exit 0
