#!/bin/bash
# The VPN server's user/password check (openvpn auth-user-pass-verify via-file; stands in for the vendor's VPN account
# check): asks the API stand-in's billing endpoint for <user>/<md5 of password>; accepts when it answers without an
# ERROR line, refuses on an ERROR line or no answer.
{ read -r user; read -r pass; } < "$1"
md5=$(printf %s "$pass" | md5sum | cut -d' ' -f1)
answer=$(curl -sf --max-time 10 "https://127.0.0.1/vpncontrol/accounts/info28/$user/$md5") || exit 1
! grep -q '^ERROR' <<< "$answer"
