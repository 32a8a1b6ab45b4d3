#!/usr/bin/env bash
# Stand-in for the products that are installed under Program Files (x86) on Windows, which this
# machine lacks. Lays each named product into the current folder as the program reads it here:
# the folder "\CSTechnologies/NAME" and, inside "\CSTechnologies", a copy of the sample
# configuration.xml under the file name "NAME\data\configuration.xml".
# Usage: stubs/install.sh NAME...
set -euo pipefail
sample="$(dirname "$0")/configuration.xml"
for name in "$@"
do
    mkdir -p "\\CSTechnologies/$name"
    cp "$sample" "\\CSTechnologies/$name\\data\\configuration.xml"
done
