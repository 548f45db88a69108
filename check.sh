#!/usr/bin/env bash
# Builds everything, loads a fresh database, starts the stand-in, runs the tests and stops the stand-in.
set -e
cd "$(dirname "$0")"
dotnet build -v q
bash stubs/start.sh
trap 'kill "$(cat apserver.pid)"' EXIT
dotnet test --no-build
