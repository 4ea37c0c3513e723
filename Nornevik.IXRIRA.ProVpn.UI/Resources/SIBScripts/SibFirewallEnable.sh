#!/bin/bash
# Stands in for the bundle's macOS application-firewall script: SibFirewallEnable.sh "<path1:path2:...>" adds each
# application path to the list of firewalled applications, kept in /var/lib/macos-standin/sib-firewall.
state=/var/lib/macos-standin/sib-firewall
[ -n "$1" ] || { echo "usage: SibFirewallEnable.sh <path1:path2:...>" >&2; exit 1; }
mkdir -p "${state%/*}"; touch "$state"
IFS=: read -ra paths <<< "$1"
for p in "${paths[@]}"; do
    [ -z "$p" ] || grep -qxF "$p" "$state" || echo "$p" >> "$state"
done
