#!/bin/bash
# Starts the VPN server that stands in for the vendor's OpenVPN servers: Debian's openvpn in server mode, one instance
# per server address and protocol in stubs/api/data.json (tcp_port/udp_port, bound to that 127.0.0.x address), on a tun
# device each (10.8.N.0/24; the first holds 10.8.0.1, the API's tunnel address), users checked by verify.sh.
# Makes a CA and the server's key (CN "server") once, and writes the client half of the config to $dir/client.conf
# (the stand-in API serves it).
# Idempotent (running instances are left alone); root. Stop with stop.sh. State: /var/lib/macos-standin/openvpn.
set -e
here=$(cd "$(dirname "$0")" && pwd); dir=/var/lib/macos-standin/openvpn
mkdir -p "$dir"; cd "$dir"
if [ ! -f server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj /CN=Nornevik-standin-CA 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj /CN=server 2>/dev/null
    printf 'basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 3650 -extfile server.ext 2>/dev/null
fi
install -m 755 "$here/verify.sh" verify.sh
ln -sf /usr/sbin/openvpn ovpn-server   # own process name, so that the client's "killall openvpn" leaves the server be
printf 'client\ndev tun\nproto tcp\nnobind\npersist-key\npersist-tun\nauth-user-pass\nremote-cert-tls server\nping 10\nping-exit 90\nverb 3\n<ca>\n%s\n</ca>\n' \
    "$(cat ca.crt)" > client.conf
n=0
jq -r '.servers[] | (select(.openvpn_udp and .udp_port > 0) | "\(.ip) udp \(.udp_port)"), (select(.openvpn_tcp and .tcp_port > 0) | "\(.ip) tcp \(.tcp_port)")' \
    "$here/../api/data.json" | while read -r ip proto port; do
    name=$ip-$proto-$port
    cat > $name.conf <<CONF
dev tun
topology subnet
server 10.8.$n.0 255.255.255.0
local $ip
port $port
proto $proto
ca $dir/ca.crt
cert $dir/server.crt
key $dir/server.key
dh none
verify-client-cert none
username-as-common-name
script-security 2
auth-user-pass-verify $dir/verify.sh via-file
keepalive 10 60
persist-key
persist-tun
verb 3
CONF
    n=$((n + 1))
    if [ -f $name.pid ] && kill -0 "$(cat $name.pid)" 2>/dev/null; then continue; fi
    ./ovpn-server --config $name.conf --daemon --writepid $dir/$name.pid --log $dir/$name.log --status $dir/$name.status 10
    echo "VPN server $ip $proto $port (10.8.$((n - 1)).1)"
done
for i in $(seq 50); do ip -4 addr | grep -q 'inet 10\.8\.0\.1/' && exit 0; sleep 0.2; done
echo "VPN server: 10.8.0.1 did not come up; see $dir/*.log" >&2; exit 1
