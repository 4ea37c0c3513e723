#!/bin/bash
# Installs the stand-ins for the macOS programs and files that the code runs by absolute path (see each file's top):
# Debian packages the code and the stand-ins run (only those missing), /sbin/ping (on Debian's ping),
# /usr/sbin/kextload|kextunload|kextstat (= /sbin/...), /usr/bin/mdfind, /usr/sbin/system_profiler, /usr/bin/osascript,
# /System/Library/CoreServices/SystemVersion.plist and /usr/sbin/pppd (only where no real pppd is).
# State files live in /var/lib/macos-standin. Idempotent; run as root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
missing=$(for p in iputils-ping psmisc sudo net-tools dnsutils traceroute openvpn iproute2 curl openssl jq ca-certificates; do
    dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null; fi
cmp -s "$here/ping" /sbin/ping || install -m 755 "$here/ping" /sbin/ping
for f in kextload kextunload kextstat system_profiler; do install -m 755 "$here/$f" /usr/sbin/$f; done
for f in mdfind osascript; do install -m 755 "$here/$f" /usr/bin/$f; done
install -D -m 644 "$here/SystemVersion.plist" /System/Library/CoreServices/SystemVersion.plist
if [ ! -e /usr/sbin/pppd ] || grep -q macos-standin /usr/sbin/pppd; then install -m 755 "$here/pppd" /usr/sbin/pppd; fi
mkdir -p /var/lib/macos-standin; chmod 777 /var/lib/macos-standin
