#!/usr/bin/env bash
# Builds the library and runs its tests under Mono, with the NFS-e stand-in (stubs/) running.
# Installs Mono first where it is missing.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v cert-sync >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel ca-certificates-mono
fi
stubs/standin.sh start
trap 'stubs/standin.sh stop' EXIT
MONO_IOMAP=all dotnet test tests/NFBLibrary.Tests
