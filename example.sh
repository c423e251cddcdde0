#!/usr/bin/env bash
# Starts the stand-in services, builds the example and runs it under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/start.sh
dotnet build examples/Example -nologo -v q
MONO_IOMAP=all mono examples/Example/bin/Debug/net48/Example.exe
