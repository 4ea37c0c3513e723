#!/bin/bash
# Stops the VPN server instances that start.sh started (their pid files in /var/lib/macos-standin/openvpn) and waits
# until they are gone.
pids=$(cat /var/lib/macos-standin/openvpn/*.pid 2>/dev/null); rm -f /var/lib/macos-standin/openvpn/*.pid
[ -n "$pids" ] && kill $pids 2>/dev/null
for pid in $pids; do for i in $(seq 100); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done; done
exit 0
