#!/usr/bin/env bash
# Starts the server stand-in on https://localhost:PORT (8443 unless given). Its certificate for
# localhost is made on first use, kept in bin/ and trusted by Mono. Each certificate's subject is
# its own, as Mono's store keeps one certificate per subject and cert-sync would drop a new one
# whose subject an earlier one had.
set -euo pipefail
cd "$(dirname "$0")"
port=${1:-8443}

mkdir -p bin
if [ ! -f bin/cert.pem ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost/OU=$(date +%s%N)" \
        -addext subjectAltName=DNS:localhost -keyout bin/key.pem -out bin/cert.pem 2>/dev/null
fi
cert-sync --user bin/cert.pem >/dev/null

exec dotnet run --no-launch-profile -- --urls "https://localhost:$port" \
    --Kestrel:Certificates:Default:Path="$PWD/bin/cert.pem" --Kestrel:Certificates:Default:KeyPath="$PWD/bin/key.pem"
