#!/bin/bash
# Stands in for the bundle's macOS application-firewall script: SibFirewallDisable.sh -s "<path1:path2:...>" removes
# the given application paths from the list of firewalled applications (/var/lib/macos-standin/sib-firewall), -a all.
state=/var/lib/macos-standin/sib-firewall
case $1 in
-a) : > "$state" ;;
-s) [ -f "$state" ] || exit 0
    IFS=: read -ra paths <<< "$2"
    for p in "${paths[@]}"; do grep -vxF "$p" "$state" > "$state.new"; mv "$state.new" "$state"; done ;;
*) echo "usage: SibFirewallDisable.sh -s <path1:path2:...> | -a" >&2; exit 1 ;;
esac
