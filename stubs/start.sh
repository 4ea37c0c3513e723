#!/usr/bin/env bash
# Start step for the stand-ins of the vendor's servers on this machine (see stubs/api/Program.cs):
# makes and trusts the stand-in API's certificate, maps the VerifyLogin host name to 127.0.0.1, builds and starts
# the stand-in API (HTTPS 443 and HTTP 80 on 127.0.0.1, the servers' 127.0.0.x and, once it is up, the VPN
# server's tunnel address), writes DataAccess.config into the app-data folder and starts the VPN server, after
# installing the packages and macOS stand-ins (stubs/macos/install.sh). Idempotent: run it again and it only does
# what is missing. Run as root. stubs/stop.sh stops it.
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN_DIR="${IXRIRA_STUBS_RUN:-${XDG_RUNTIME_DIR:-/tmp}/ixrira-stubs}"
CERT_DIR="$RUN_DIR/certs"
API_PROJECT="$ROOT/stubs/api/Api.csproj"
# The API's accounts, servers and billing: a copy of stubs/api/data.json that the API reads on every request. Its
# accounts start unpaid (BILL_popup 2); only a test's own edit of this copy makes one paid.
API_DATA="$RUN_DIR/data.json"
API_BIN="$RUN_DIR/api-bin"
API_LOG="$RUN_DIR/api.log"
API_PID="$RUN_DIR/api.pid"
VERIFY_LOGIN_HOST="vpn-auth.example"     # the literal host of HttpDataLoader.PptpAuthenticate's URL
TUNNEL_ADDRESS="10.8.0.1"                # the VPN server's end of the tunnel (stubs/openvpn)
CA_TRUSTED="/usr/local/share/ca-certificates/ixrira-stubs-ca.crt"
# The OpenVPN client half that the VPN server's start step writes; the API serves it as the static data's config.
OPENVPN_CLIENT_CONFIG="/var/lib/macos-standin/openvpn/client.conf"

mkdir -p "$RUN_DIR" "$CERT_DIR"
[ -f "$API_DATA" ] || cp "$ROOT/stubs/api/data.json" "$API_DATA"

# Packages (only those missing) and the macOS stand-ins.
bash "$ROOT/stubs/macos/install.sh"

# Certificate: a small CA and a server certificate for every address and name the API answers on; made once
# (again when the address list changes) and put into the machine's trust store.
SAN="DNS:localhost,DNS:$VERIFY_LOGIN_HOST,IP:127.0.0.1,IP:$TUNNEL_ADDRESS"
for ip in $(grep -o '"ip": *"[^"]*"' "$API_DATA" | sed 's/.*"\([^"]*\)"$/\1/'); do SAN="$SAN,IP:$ip"; done
if [ ! -f "$CERT_DIR/server.pem" ] || [ "$(cat "$CERT_DIR/san" 2>/dev/null)" != "$SAN" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=IXRIRA stubs CA" \
		-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
		-keyout "$CERT_DIR/ca.key" -out "$CERT_DIR/ca.pem" 2>/dev/null
	openssl req -newkey rsa:2048 -nodes -subj "/CN=127.0.0.1" -keyout "$CERT_DIR/server.key" -out "$CERT_DIR/server.csr" 2>/dev/null
	printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "$SAN" > "$CERT_DIR/server.ext"
	openssl x509 -req -in "$CERT_DIR/server.csr" -CA "$CERT_DIR/ca.pem" -CAkey "$CERT_DIR/ca.key" -CAcreateserial \
		-days 825 -extfile "$CERT_DIR/server.ext" -out "$CERT_DIR/server.pem" 2>/dev/null
	echo "$SAN" > "$CERT_DIR/san"
fi
if ! cmp -s "$CERT_DIR/ca.pem" "$CA_TRUSTED"; then
	cp "$CERT_DIR/ca.pem" "$CA_TRUSTED"
	update-ca-certificates >/dev/null 2>&1
fi

# The VerifyLogin host name, and the host names that environment diagnostics ping and trace
# (EnvironmentDiagnosticsManager), point at this machine, as hosts entries would set them.
for host in "$VERIFY_LOGIN_HOST" www.redhat.com google.com edge-node.example relay.tunnel-provider.example; do
	if ! awk -v host="$host" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == host) found = 1 } END { exit !found }' /etc/hosts; then
		echo "127.0.0.1 $host" >> /etc/hosts
	fi
done

# The API: built into its own folder and started in the background unless it already runs.
api_listener() { ss -Hltnp 'sport = :443' 2>/dev/null | grep -o 'pid=[0-9]*' | head -n 1 | cut -d= -f2; }
if [ -f "$API_PID" ] && kill -0 "$(cat "$API_PID")" 2>/dev/null; then
	echo "Stand-in API already running (pid $(cat "$API_PID"))."
elif pid="$(api_listener)" && [ -n "$pid" ] && grep -q "$API_BIN/Api.dll" "/proc/$pid/cmdline" 2>/dev/null; then
	# Started by an earlier run whose pid file was lost: record it, so that stop.sh stops it.
	echo "$pid" > "$API_PID"
	echo "Stand-in API already running (pid $pid)."
else
	dotnet build "$API_PROJECT" -nologo -v q -o "$API_BIN" >"$RUN_DIR/api-build.log" 2>&1 || { cat "$RUN_DIR/api-build.log"; exit 1; }
	nohup dotnet "$API_BIN/Api.dll" --Data="$API_DATA" --Cert="$CERT_DIR/server.pem" --Key="$CERT_DIR/server.key" \
		--Addresses=127.0.0.1 --Late="$TUNNEL_ADDRESS" --ConfigFile="$OPENVPN_CLIENT_CONFIG" >"$API_LOG" 2>&1 &
	echo $! > "$API_PID"
	for _ in $(seq 1 60); do
		if curl -fs --cacert "$CERT_DIR/ca.pem" -o /dev/null "https://127.0.0.1/json/"; then break; fi
		if ! kill -0 "$(cat "$API_PID")" 2>/dev/null; then cat "$API_LOG"; echo "Stand-in API failed to start." >&2; exit 1; fi
		sleep 1
	done
	curl -fsS --cacert "$CERT_DIR/ca.pem" -o /dev/null "https://127.0.0.1/json/"
	echo "Stand-in API started (pid $(cat "$API_PID"), log $API_LOG)."
fi

# DataAccess.config in the app-data folder (Nornevik.IXRIRA.ProVpn.UI EnvironmentManager.AppDataPathGet:
# ~/Library/Application Support/<CompanyName>/<ProductName>, ProductName = the bundle's CFBundleDisplayName).
PRODUCT_NAME="$(tr -d '\n' < "$ROOT/Nornevik.IXRIRA.ProVpn.UI/Info.plist" | sed -n 's/.*<key>CFBundleDisplayName<\/key>[[:space:]]*<string>\([^<]*\)<\/string>.*/\1/p')"
APP_DATA="$HOME/Library/Application Support/Nornevik/$PRODUCT_NAME"
mkdir -p "$APP_DATA"
domains="<add domain=\"127.0.0.1\" appState=\"Disconnected\"/><add domain=\"$TUNNEL_ADDRESS\" appState=\"Connected\"/>"
cat > "$APP_DATA/DataAccess.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <configSections>
    <section name="dataAccess" type="Nornevik.IXRIRA.ProVpn.Engine.Configuration.DataAccessSection, QUALAREN"/>
  </configSections>
  <dataAccess>
    <dataAccessDomains>
      <db>$domains</db>
      <ip>$domains</ip>
      <sc>$domains</sc>
    </dataAccessDomains>
  </dataAccess>
</configuration>
EOF
echo "Wrote $APP_DATA/DataAccess.config."

# The VPN server.
bash "$ROOT/stubs/openvpn/start.sh"
