#!/usr/bin/env bash
# Prepares this machine for the stand-in services and starts them: host names, a local CA and
# certificate, then the Kestrel program on 127.0.0.1 ports 443, 8201 and 65515. Safe to run again.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state="$here/.state"
mkdir -p "$state"

# 1. Every host the library calls resolves here.
while read -r host; do
  [ -n "$host" ] || continue
  grep -qE "^127\.0\.0\.1[[:space:]]+$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done < "$here/hosts.txt"

# 2. A local CA and one server certificate for every host, made again when the host list changes.
if ! cmp -s "$here/hosts.txt" "$state/hosts.txt"; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Integration stand-in CA $(date +%s%N)" \
    -keyout "$state/ca.key" -out "$state/ca.crt" 2>/dev/null
  { echo "subjectAltName=IP:127.0.0.1,$(sed '/^$/d; s/^/DNS:/' "$here/hosts.txt" | paste -sd, -)"
    echo "extendedKeyUsage=serverAuth"; } > "$state/san.ext"
  openssl req -newkey rsa:2048 -nodes -subj "/CN=stand-in.example" \
    -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
  openssl x509 -req -in "$state/server.csr" -CA "$state/ca.crt" -CAkey "$state/ca.key" -CAcreateserial \
    -days 3650 -extfile "$state/san.ext" -out "$state/server.crt" 2>/dev/null
  openssl pkcs12 -export -in "$state/server.crt" -inkey "$state/server.key" -passout pass:stand-in \
    -out "$state/server.pfx"
  cp "$here/hosts.txt" "$state/hosts.txt"
fi
if ! cmp -s "$state/ca.crt" /usr/local/share/ca-certificates/integration-stand-in.crt; then
  cp "$state/ca.crt" /usr/local/share/ca-certificates/integration-stand-in.crt
  update-ca-certificates --fresh > /dev/null 2>&1
fi

# 3. Test keys the protocols need, made here and never committed.
# The Shopse merchant key and IV go into the App.config that the tests and the example are built with.
if [ ! -f "$state/App.config" ]; then
  openssl rand -base64 32 > "$state/shopse.key"
  openssl rand -hex 6 > "$state/shopse.iv"
  { echo "<configuration>"; echo "  <appSettings>"
    for env in STAGING PRODUCTION; do
      echo "    <add key=\"${env}_SECRET_KEY\" value=\"$(cat "$state/shopse.key")\" />"
      echo "    <add key=\"${env}_IV\" value=\"$(cat "$state/shopse.iv")\" />"
    done
    echo "  </appSettings>"; echo "</configuration>"; } > "$state/App.config"
fi

# The library's side of the bank keys goes into Configuration/, which the tests and the example copy
# into the Configuration folder beside them; the banks' side stays here for the stand-in.
config="$state/Configuration"
mkdir -p "$config"
p12() { openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 "$@"; }
if [ ! -f "$config/ICICIDeCrypt.pfx" ]; then
  # ICICI: the bank's key pair (its certificate under both aggregators' names), and one client key
  # pair for each aggregator, in the .pfx files with the passwords the code names.
  openssl req -x509 -newkey rsa:4096 -nodes -days 3650 -subj "/CN=ICICI stand-in" \
    -keyout "$state/icici-bank.key" -out "$state/icici-bank.crt" 2>/dev/null
  cp "$state/icici-bank.crt" "$config/ICICIEncryptProd.txt"
  cp "$state/icici-bank.crt" "$config/EncryptNew.txt"
  for n in 1 2; do
    openssl req -x509 -newkey rsa:4096 -nodes -days 3650 -subj "/CN=ICICI client $n" \
      -keyout "$state/icici-client-$n.key" -out "$state/icici-client-$n.crt" 2>/dev/null
  done
  p12 -in "$state/icici-client-1.crt" -inkey "$state/icici-client-1.key" -passout 'pass:<CERTIFICATE_PASSWORD_1>' -out "$config/Decrypt.pfx"
  p12 -in "$state/icici-client-2.crt" -inkey "$state/icici-client-2.key" -passout 'pass:<CERTIFICATE_PASSWORD_2>' -out "$config/ICICIDeCrypt.pfx"
fi
if [ ! -f "$config/Extreme_private_prod.asc" ]; then
  # HSBC: OpenPGP key pairs for the client (its secret key under the fixed name the replies are read
  # with, and the passphrase the code names) and for the bank.
  export GNUPGHOME="$state/gnupg"
  rm -rf "$GNUPGHOME"; mkdir -m 700 "$GNUPGHOME"
  pass='<PRIVATE_KEY_PASSPHRASE>'
  for who in client bank; do
    gpg --batch -q --pinentry-mode loopback --passphrase "$pass" --quick-gen-key "HSBC $who <$who@hsbc.example>" rsa2048 sign,cert never 2>/dev/null
    fpr=$(gpg --batch --with-colons --list-keys "$who@hsbc.example" | awk -F: '/^fpr/ { print $10; exit }')
    gpg --batch -q --pinentry-mode loopback --passphrase "$pass" --quick-add-key "$fpr" rsa2048 encr never
  done
  gpg --batch --armor --export client@hsbc.example > "$state/hsbc-client-public.asc"
  gpg --batch --armor --pinentry-mode loopback --passphrase "$pass" --export-secret-keys client@hsbc.example > "$config/Extreme_private_prod.asc"
  gpg --batch --armor --export bank@hsbc.example > "$config/HSBCPublicKeyPGP.asc"
  gpg --batch --armor --pinentry-mode loopback --passphrase "$pass" --export-secret-keys bank@hsbc.example > "$state/hsbc-bank-private.asc"
  gpgconf --kill all 2>/dev/null || true
  unset GNUPGHOME
fi
if [ ! -f "$config/axis-client.p12" ]; then
  # Axis: the client certificate (password axis-test) and the AES key the client and bank share.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Axis client" \
    -keyout "$state/axis-client.key" -out "$state/axis-client.crt" 2>/dev/null
  p12 -in "$state/axis-client.crt" -inkey "$state/axis-client.key" -passout pass:axis-test -out "$config/axis-client.p12"
  openssl rand -hex 32 > "$config/axis-encryption-key.txt"
fi

# 4. Build and (re)start the stand-in, then wait until it answers.
dotnet build "$here/Services" -nologo -v q
if [ -f "$state/pid" ]; then kill "$(cat "$state/pid")" 2>/dev/null || true; fi
# A stand-in started from another checkout holds the ports too.
pkill -f "Services/bin/Debug/net10.0/Services.dll" 2>/dev/null && sleep 1 || true
STAND_IN_PFX="$state/server.pfx" STAND_IN_STATE="$state" nohup dotnet "$here/Services/bin/Debug/net10.0/Services.dll" \
  > "$state/services.log" 2>&1 &
echo $! > "$state/pid"
for _ in $(seq 1 60); do
  curl -sf --cacert "$state/ca.crt" https://stand-in.example/_stand-in/ready > /dev/null && { echo "stand-in ready"; exit 0; }
  sleep 1
done
echo "stand-in did not start:"; cat "$state/services.log"; exit 1
