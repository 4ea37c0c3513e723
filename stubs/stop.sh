#!/usr/bin/env bash
# Stops what stubs/start.sh started: the VPN server (through its own stop script) and the
# stand-in API (by the pid that start.sh recorded). The certificate, hosts entry and DataAccess.config stay.
# "stop.sh api" stops only the API (the engine's tests do so for a failed load; start.sh brings it back).
set -uo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN_DIR="${IXRIRA_STUBS_RUN:-${XDG_RUNTIME_DIR:-/tmp}/ixrira-stubs}"
API_PID="$RUN_DIR/api.pid"

if [ "${1:-}" != "api" ]; then bash "$ROOT/stubs/openvpn/stop.sh"; fi

if [ -f "$API_PID" ]; then
	pid="$(cat "$API_PID")"
	if kill -0 "$pid" 2>/dev/null; then
		kill "$pid"
		for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
		echo "Stand-in API stopped (pid $pid)."
	fi
	rm -f "$API_PID"
fi
