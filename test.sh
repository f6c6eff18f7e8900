#!/usr/bin/env bash
# Installs what is missing, starts Xvfb when no display is set, builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v Xvfb >/dev/null || missing+=(xvfb)
[ -e "/usr/lib/$(uname -m)-linux-gnu/libsqlcipher.so.0" ] || missing+=(libsqlcipher0)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}"
fi

if [ -z "${DISPLAY:-}" ]; then
    fifo=$(mktemp -u)
    mkfifo "$fifo"
    Xvfb -displayfd 3 -nolisten tcp 3>"$fifo" >/dev/null 2>&1 &
    xvfb=$!
    trap 'kill $xvfb 2>/dev/null || true' EXIT
    read -r display <"$fifo"
    rm "$fifo"
    export DISPLAY=":$display"
fi
export PATH="$PWD/stubs:$PATH"

dotnet build Solution.slnx
dotnet test Solution.slnx --no-build
