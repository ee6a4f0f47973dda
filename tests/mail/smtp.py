#!/usr/bin/python3
# VERVANGER (stand-in test server), not part of Maatje itself.
# An SMTP server on 127.0.0.1:587 for the mail tests (Debian's python3-aiosmtpd): STARTTLS is required,
# then AUTH (PLAIN or LOGIN) with the users from <folder>/gebruikers (address:password per line).
# Every received mail goes as .eml into <folder>/ontvangen, with an X-Maatje-Aan line listing the recipients.
# Usage: /usr/bin/python3 smtp.py <folder>   (started by opzetten.sh)
import os, ssl, sys, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

map_ = sys.argv[1]
ontvangen = os.path.join(map_, "ontvangen")
os.makedirs(ontvangen, exist_ok=True)

def gebruikers():
    d = {}
    with open(os.path.join(map_, "gebruikers"), encoding="utf-8") as f:
        for r in f:
            if ":" in r:
                a, w = r.rstrip("\n").split(":", 1)
                d[a] = w
    return d

def controleer(server, session, envelope, mechanism, auth_data):
    try:
        naam = auth_data.login.decode("utf-8")
        ww = auth_data.password.decode("utf-8")
    except Exception:
        return AuthResult(success=False, handled=False)
    return AuthResult(success=gebruikers().get(naam) == ww, handled=False)

class Bewaar:
    async def handle_DATA(self, server, session, envelope):
        naam = "%d-%s.eml" % (time.time() * 1000, uuid.uuid4().hex[:8])
        kop = ("X-Maatje-Aan: %s\r\n" % ", ".join(envelope.rcpt_tos)).encode()
        with open(os.path.join(ontvangen, naam + ".tmp"), "wb") as f:
            f.write(kop + envelope.original_content)
        os.rename(os.path.join(ontvangen, naam + ".tmp"), os.path.join(ontvangen, naam))
        return "250 OK"

ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
# Mono's TLS client only offers older signatures (SHA-1); OpenSSL 3 refuses those by default.
ctx.set_ciphers("DEFAULT:@SECLEVEL=0")
ctx.load_cert_chain(os.path.join(map_, "server.crt"), os.path.join(map_, "server.key"))
c = Controller(Bewaar(), hostname="127.0.0.1", port=587, tls_context=ctx, require_starttls=True,
               authenticator=controleer, auth_required=True, auth_require_tls=True, server_hostname="localhost")
c.start()
print("smtp klaar", flush=True)
try:
    while True:
        time.sleep(3600)
finally:
    c.stop()
