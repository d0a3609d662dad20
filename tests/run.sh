#!/usr/bin/env bash
# Builds everything, starts the server stand-in on a free port, runs all the tests on Mono
# against it, and stops it.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build AndroidNotification.sln

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
setsid stubs/Server/start.sh "$port" > stubs/Server/bin/server.log 2>&1 &
server=$!
trap 'kill -- -$server' EXIT

for _ in $(seq 120); do
    curl -sf --cacert stubs/Server/bin/cert.pem "https://localhost:$port/wp/wp-content/plugins/get-last-message-id.php" > /dev/null && break
    sleep 0.5
done

SERVER_ADDRESS="localhost:$port" dotnet test tests --no-build
