#!/usr/bin/env bash
# Starts or stops the stand-in for the national NFS-e services and the licence server
# (stubs/nfse_standin.py) on 127.0.0.1:${NFSE_STANDIN_PORT:-18080}.
#   stubs/standin.sh start   makes the local CA, the server certificate and the test A1 certificate
#                            (stubs/certs/, not committed) when missing, trusts the CA for Mono and
#                            starts the server in the background
#   stubs/standin.sh stop    stops it
# Test A1 certificate: stubs/certs/a1-teste.pfx, password "teste123", company CNPJ 11222333000181.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
certs="$here/certs"
port=${NFSE_STANDIN_PORT:-18080}

gerar_certificados() {
  mkdir -p "$certs"
  cd "$certs"
  if [ ! -f ca.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 \
      -subj "/O=NFS-e stand-in/CN=NFS-e stand-in local CA $(date +%s%N)" 2>/dev/null
    rm -f server.crt a1-teste.pfx
  fi
  if [ ! -f server.crt ]; then
    openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=sefin.nfse.gov.br" 2>/dev/null
    printf 'subjectAltName=DNS:sefin.nfse.gov.br,DNS:sefin.producaorestrita.nfse.gov.br,DNS:adn.nfse.gov.br,DNS:adn.producaorestrita.nfse.gov.br\nextendedKeyUsage=serverAuth\n' > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 825 -extfile server.ext 2>/dev/null
  fi
  if [ ! -f a1-teste.pfx ]; then
    openssl req -newkey rsa:2048 -nodes -keyout a1-teste.key -out a1-teste.csr \
      -subj "/C=BR/O=EMPRESA TESTE LTDA/CN=EMPRESA TESTE LTDA:11222333000181" 2>/dev/null
    printf 'keyUsage=digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth\n' > a1.ext
    openssl x509 -req -in a1-teste.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out a1-teste.crt -days 825 -extfile a1.ext 2>/dev/null
    # Mono reads a PFX only in the legacy encryption.
    openssl pkcs12 -export -in a1-teste.crt -inkey a1-teste.key -out a1-teste.pfx -passout pass:teste123 \
      -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  fi
  # Mono's store names a trusted root by its subject's hash: the subject above is unique per CA so that
  # a CA made by another checkout on this machine does not shadow this one.
  cert-sync --user ca.crt >/dev/null
}

case "${1:-}" in
  start)
    "$here/standin.sh" stop
    gerar_certificados
    nohup python3 "$here/nfse_standin.py" > "$certs/standin.log" 2>&1 &
    echo $! > "$certs/standin.pid"
    for _ in $(seq 50); do
      if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "NFS-e stand-in listening on 127.0.0.1:$port"
        exit 0
      fi
      sleep 0.2
    done
    echo "NFS-e stand-in did not start; see $certs/standin.log" >&2
    exit 1 ;;
  stop)
    if [ -f "$certs/standin.pid" ]; then
      kill "$(cat "$certs/standin.pid")" 2>/dev/null || true
      rm -f "$certs/standin.pid"
    fi ;;
  *)
    echo "usage: $0 start|stop" >&2
    exit 2 ;;
esac
