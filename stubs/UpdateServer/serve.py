#!/usr/bin/env python3
"""A stand-in for the update server, on 127.0.0.1 only.

Builds the stand-in installer (Installer.cs, with Mono's mcs) into bin/, signs it with the stand-in
key update.private (SHA-1 DSA, the 40-byte r||s signature the client checks against
src/Resources/update.public), and serves:
  any path ending in .xml   feed.xml, with the port and the installer's signature filled in
  any path ending in .exe   the installer
  any path ending in .html  one line of release notes
Requests may name the whole address (as through http_proxy), so the client can keep its feed address.
Usage: serve.py [port, default 18060] [--tampered: serve the installer with one byte changed after signing]
"""
import base64
import hashlib
import http.server
import os
import secrets
import string
import subprocess
import sys

here = os.path.dirname(os.path.abspath(__file__))
port = int(next((arg for arg in sys.argv[1:] if arg.isdigit()), 18060))


def sign(data):
    # update.private is a CSP private-key blob: 16 bytes of header, then P, Q, G, X little-endian.
    blob = base64.b64decode(open(os.path.join(here, 'update.private')).read())
    n = int.from_bytes(blob[12:16], 'little') // 8
    p, q, g, x = (int.from_bytes(blob[a:b], 'little') for a, b in
                  ((16, 16 + n), (16 + n, 36 + n), (36 + n, 36 + 2 * n), (36 + 2 * n, 56 + 2 * n)))
    h = int.from_bytes(hashlib.sha1(data).digest(), 'big')
    r = s = 0
    while not (r and s):
        k = secrets.randbelow(q - 1) + 1
        r = pow(g, k, p) % q
        s = pow(k, -1, q) * (h + x * r) % q
    return base64.b64encode(r.to_bytes(20, 'big') + s.to_bytes(20, 'big')).decode()


os.makedirs(os.path.join(here, 'bin'), exist_ok=True)
exe = os.path.join(here, 'bin', 'VpnClientSetup.exe')
subprocess.run(['mcs', '-out:' + exe, os.path.join(here, 'Installer.cs')], check=True)
installer = open(exe, 'rb').read()
feed = string.Template(open(os.path.join(here, 'feed.xml')).read()).substitute(port=port, signature=sign(installer))
if '--tampered' in sys.argv:
    installer = installer[:-1] + bytes([installer[-1] ^ 1])
bodies = {'.xml': feed.encode(), '.exe': installer, '.html': b'<p>Stand-in release notes.</p>'}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        body = bodies.get(os.path.splitext(self.path.split('?')[0])[1])
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


print('update stand-in on http://127.0.0.1:%d/ (%s installer)' % (port, 'tampered' if '--tampered' in sys.argv else 'signed'), flush=True)
http.server.HTTPServer(('127.0.0.1', port), Handler).serve_forever()
