#!/usr/bin/env bash
# Starts the MongoDB stand-in and the platform-services stand-in (twice: on 5090, and on 80 for the
# notifier) in the background, then the service in the foreground; stops all three when it ends.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src >/dev/null
dotnet build stubs/MongoServer >/dev/null
dotnet build stubs/PlatformServices >/dev/null
dotnet run --no-build --project stubs/MongoServer -- --port 27027 &
MONGO=$!
dotnet run --no-build --project stubs/PlatformServices --urls http://127.0.0.1:5090 --MongoDb:ConnectionString mongodb://127.0.0.1:27027 &
SERVICES=$!
# The notifier's callers keep only the host of its address, so they reach port 80 (needs root).
dotnet run --no-build --project stubs/PlatformServices --urls http://127.0.0.1:80 &
NOTIFIER=$!
trap 'kill $MONGO $SERVICES $NOTIFIER 2>/dev/null' EXIT
dotnet run --no-build --project src
