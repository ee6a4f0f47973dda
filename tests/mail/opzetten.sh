#!/usr/bin/env bash
# VERVANGER (stand-in test servers), not part of Maatje itself.
# Sets up real mail servers on this computer for the mail tests (E01-E11), only on 127.0.0.1:
# - dovecot-imapd: IMAP with TLS on port 993 (ssl = required), users named by their whole address,
#   a Maildir with a few mails (one with an attachment, one with a subject with ü);
# - tests/mail/smtp.py (python3-aiosmtpd): SMTP on port 587 with required STARTTLS and AUTH, keeps what comes in;
# - a test CA that signs the certificate (localhost, imap/smtp.maatje.test), trusted by Mono
#   (update-ca-certificates with ca-certificates-mono, and cert-sync);
# - /etc/hosts: imap.maatje.test and smtp.maatje.test on 127.0.0.1; imap.nergens.test on 127.0.0.2, where nothing
#   listens (a server that can't be reached, without asking a DNS server).
# Usage (as root): tests/mail/opzetten.sh [folder]   (default /tmp/maatje-mail; the tests read MAATJE_MAIL or that folder)
# Users: piet@maatje.test with password Geheim-123; received mail is in <folder>/ontvangen.
set -euo pipefail
hier="$(cd "$(dirname "$0")" && pwd)"
map="${1:-${MAATJE_MAIL:-/tmp/maatje-mail}}"

if ! command -v dovecot >/dev/null || ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || ! command -v cert-sync >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq dovecot-imapd python3-aiosmtpd openssl ca-certificates-mono >/dev/null
fi

# Stop the servers of a previous run (only those of this folder).
[ -f "$map/dovecot/run/master.pid" ] && kill "$(cat "$map/dovecot/run/master.pid")" 2>/dev/null || true
[ -f "$map/smtp.pid" ] && kill "$(cat "$map/smtp.pid")" 2>/dev/null || true
sleep 1
rm -rf "$map"
mkdir -p "$map/dovecot/run" "$map/ontvangen"

# ---- certificates
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Maatje Test CA" \
    -keyout "$map/ca.key" -out "$map/ca.crt" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$map/server.key" -out "$map/server.csr" 2>/dev/null
printf "subjectAltName=DNS:localhost,DNS:imap.maatje.test,DNS:smtp.maatje.test,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n" > "$map/ext.cnf"
openssl x509 -req -in "$map/server.csr" -CA "$map/ca.crt" -CAkey "$map/ca.key" -CAcreateserial -days 3650 \
    -extfile "$map/ext.cnf" -out "$map/server.crt" 2>/dev/null
cp "$map/ca.crt" /usr/local/share/ca-certificates/maatje-test-ca.crt
update-ca-certificates >/dev/null 2>&1 || true
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
chmod 755 "$map"; chmod 644 "$map/server.crt"; chmod 640 "$map/server.key"

# ---- names
grep -q "imap.maatje.test" /etc/hosts || echo "127.0.0.1 imap.maatje.test smtp.maatje.test" >> /etc/hosts
grep -q "imap.nergens.test" /etc/hosts || echo "127.0.0.2 imap.nergens.test smtp.nergens.test" >> /etc/hosts

# ---- users and mail (the mail belongs to the user "mail")
echo "piet@maatje.test:Geheim-123" > "$map/gebruikers"
chmod 644 "$map/gebruikers"
echo "piet@maatje.test:{PLAIN}Geheim-123:8:8::$map/post/piet" > "$map/dovecot/users"
md="$map/post/piet/Maildir"
mkdir -p "$md/new" "$md/cur" "$md/tmp"
datum() { LC_ALL=C date -R -d "$1"; }
nr=0
leg() {  # leg <new|cur> <flags> <text>
    nr=$((nr + 1))
    local naam="$(( $(date +%s) - 1000 + nr )).M${nr}P$$.maatje"
    if [ "$1" = cur ]; then naam="$naam:2,$2"; fi
    printf "%s" "$3" | sed 's/$/\r/' > "$md/$1/$naam"
    # The received date (INTERNALDATE) is the file's time: that of the Date line.
    touch -d "$(sed -n 's/^Date: //p' "$md/$1/$naam" | tr -d '\r')" "$md/$1/$naam"
}
leg cur S "From: Belastingdienst <info@belastingdienst.nl>
To: piet@maatje.test
Subject: Uw factuur
Date: $(datum '-3 days')
Message-ID: <factuur-1@belastingdienst.nl>
MIME-Version: 1.0
Content-Type: multipart/mixed; boundary=\"grens1\"

--grens1
Content-Type: text/plain; charset=utf-8

Beste Piet, in de bijlage staat uw factuur.
--grens1
Content-Type: application/pdf; name=\"factuur.pdf\"
Content-Disposition: attachment; filename=\"factuur.pdf\"
Content-Transfer-Encoding: base64

$(printf '%%PDF-1.4\n%% Maatje proef\n' | base64)
--grens1--
"
leg new "" "From: Jan de Vries <jan@voorbeeld.nl>
To: piet@maatje.test
Subject: Verjaardag zaterdag
Date: $(datum '-2 days')
Message-ID: <verjaardag-1@voorbeeld.nl>
Content-Type: text/plain; charset=utf-8

Hoi Piet, kom je zaterdag op mijn verjaardag? Groet, Jan
"
leg new "" "From: =?utf-8?Q?J=C3=BCrgen_M=C3=BCller?= <jurgen@voorbeeld.de>
To: piet@maatje.test
Subject: =?utf-8?B?R3LDvMOfZSBhdXMgTcO8bmNoZW4=?=
Date: $(datum '-1 days')
Message-ID: <muenchen-1@voorbeeld.de>
MIME-Version: 1.0
Content-Type: text/plain; charset=utf-8
Content-Transfer-Encoding: quoted-printable

Hallo Piet, de K=C3=A4sekuchen was heerlijk. Tot ziens!
"
lang=""
for i in $(seq 1 20); do lang="$lang Dit is zin $i van het lange verhaal over de vakantie in Drenthe, met fietsen en wandelen."; done
leg cur S "From: Oma Bep <oma@voorbeeld.nl>
To: piet@maatje.test
Subject: Een lang verhaal
Date: $(datum '-2 hours')
Message-ID: <verhaal-1@voorbeeld.nl>
Content-Type: text/plain; charset=utf-8

Lieve Piet,$lang
Het einde van het verhaal.
"
chown -R 8:8 "$map/post"

# ---- dovecot, with its own configuration file
cat > "$map/dovecot/dovecot.conf" <<CONF
base_dir = $map/dovecot/run
protocols = imap
listen = 127.0.0.1
ssl = required
ssl_cert = <$map/server.crt
ssl_key = <$map/server.key
disable_plaintext_auth = yes
auth_mechanisms = plain login
first_valid_uid = 8
mail_location = maildir:~/Maildir
log_path = $map/dovecot/log
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $map/dovecot/users
}
userdb {
  driver = passwd-file
  args = username_format=%u $map/dovecot/users
}
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = 993
    ssl = yes
  }
}
namespace inbox {
  inbox = yes
}
CONF
chmod 644 "$map/dovecot/users"
dovecot -c "$map/dovecot/dovecot.conf" </dev/null >/dev/null 2>&1

# ---- smtp
nohup setsid /usr/bin/python3 "$hier/smtp.py" "$map" </dev/null > "$map/smtp.log" 2>&1 &
echo $! > "$map/smtp.pid"
for i in $(seq 1 50); do
    grep -q "smtp klaar" "$map/smtp.log" 2>/dev/null && break
    sleep 0.2
done
grep -q "smtp klaar" "$map/smtp.log" || { cat "$map/smtp.log"; exit 1; }
echo "Mailservers klaar: IMAPS 127.0.0.1:993, SMTP 127.0.0.1:587 (STARTTLS), map $map"
