#!/usr/bin/env bash
# Builds everything and runs all the tests on Mono.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build AndroidNotification.sln
dotnet test tests --no-build
