#!/usr/bin/env python3
"""Stand-in for the Ixtelin update server (for runs and tests on this machine).

    update_server.py FOLDER [PORT]

Listens on 127.0.0.1 (PORT 0 or none: a free port) and prints "listening on PORT".
FOLDER/catalogue.json is a JSON list of modules: each has "Product" (a product name) or "DevicePID",
"File" (a file in FOLDER) and the module's fields (Name, Version, InstallerType, ...).
  GET /modules?product=NAME  or  ?pid=PID   the matching modules as JSON, DownloadURL pointing at:
  GET /files/FILE                            the file
  GET /                                      "ok"
"""
import json, os, sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlparse, parse_qs, unquote

folder = sys.argv[1]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/modules":
            query = parse_qs(url.query)
            with open(os.path.join(folder, "catalogue.json")) as f:
                modules = json.load(f)
            found = [dict(m, DownloadURL="http://%s/files/%s" % (self.headers["Host"], m["File"]))
                     for m in modules
                     if m.get("Product") in query.get("product", []) or str(m.get("DevicePID")) in query.get("pid", [])]
            self.send(json.dumps(found).encode(), "application/json")
        elif url.path.startswith("/files/"):
            path = os.path.join(folder, os.path.basename(unquote(url.path)))
            if not os.path.isfile(path):
                return self.send_error(404)
            with open(path, "rb") as f:
                self.send(f.read(), "application/octet-stream")
        elif url.path == "/":
            self.send(b"ok", "text/plain")
        else:
            self.send_error(404)

    def send(self, body, kind):
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 0), Handler)
print("listening on %d" % server.server_port, flush=True)
server.serve_forever()
