#!/usr/bin/env python3
"""Stand-in for the Dropbox API v1 servers (www/api/api-content.dropbox.com) that Ixtelin.Dropbox.DropboxClient calls.

Serves those endpoints on 127.0.0.1, keeping the files of each root ("dropbox", "sandbox") in FOLDER/<root>.
  python3 stubs/dropbox_stub.py FOLDER [--port 0] [--quota BYTES] [--token TOKEN]
Prints the port it listens on. Accepts the tokens its oauth2/token endpoint issued and the --token given.
"""
import argparse, json, os, shutil, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, urlencode

args = None
codes, tokens, uploads = set(), set(), {}


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=b"", headers=()):
        if isinstance(body, dict):
            body = json.dumps(body).encode()
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def local(self, path=None):
        path = (path if path is not None else self.q.get("path", "")).replace("\\", "/").strip("/")
        if ".." in path.split("/"):
            raise ValueError(path)
        return os.path.join(args.folder, self.q.get("root", "dropbox"), path), "/" + path

    def meta(self, local, path, listing=True):
        info = {"path": path, "is_dir": os.path.isdir(local), "root": self.q.get("root", "dropbox"),
                "bytes": 0 if os.path.isdir(local) else os.path.getsize(local)}
        if info["is_dir"] and listing:
            info["contents"] = [self.meta(os.path.join(local, n), path.rstrip("/") + "/" + n, False)
                                for n in sorted(os.listdir(local))]
        return info

    def handle_any(self):
        url = urlsplit(self.path)
        self.q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        self.body = self.rfile.read(length) if length else b""
        if len(self.body) < length:
            return  # the client dropped the request before sending all of it
        op = url.path[len("/1/"):] if url.path.startswith("/1/") else None
        if op == "oauth2/authorize":
            code = uuid.uuid4().hex
            codes.add(code)
            return self.reply(302, headers=[("Location", self.q["redirect_uri"] + "?" + urlencode({"code": code}))])
        if op == "oauth2/token":
            if self.q.get("code") not in codes:
                return self.reply(400, {"error": "invalid_grant"})
            codes.discard(self.q["code"])
            token = uuid.uuid4().hex
            tokens.add(token)
            return self.reply(200, {"access_token": token, "token_type": "bearer", "uid": "1"})
        if self.q.get("access_token") not in tokens:
            return self.reply(401, {"error": "The given OAuth 2 access token doesn't exist or has expired."})
        handler = getattr(self, "op_" + (op or "").replace("/", "_"), None)
        if handler is None:
            return self.reply(404, {"error": "Unknown endpoint " + url.path})
        try:
            handler()
        except ValueError as e:
            self.reply(400, {"error": "Bad path " + str(e)})

    do_GET = do_POST = do_PUT = handle_any

    def op_account_info(self):
        used = sum(os.path.getsize(os.path.join(d, f)) for d, _, fs in os.walk(args.folder) for f in fs)
        self.reply(200, {"uid": 1, "display_name": "stand-in", "email": "",
                         "quota_info": {"normal": used, "datastores": 0, "quota": args.quota, "shared": 0}})

    def op_metadata(self):
        local, path = self.local()
        if not os.path.exists(local):
            return self.reply(404, {"error": "Path '%s' not found" % path})
        self.reply(200, self.meta(local, path))

    def op_fileops_create_folder(self):
        local, path = self.local()
        if os.path.exists(local):
            return self.reply(403, {"error": "A file or folder already exists at path '%s'." % path})
        os.makedirs(local)
        self.reply(200, self.meta(local, path))

    def op_fileops_move(self):
        source, _ = self.local(self.q.get("from_path", ""))
        target, path = self.local(self.q.get("to_path", ""))
        if not os.path.exists(source):
            return self.reply(404, {"error": "Path '%s' not found" % self.q.get("from_path")})
        if os.path.exists(target):
            return self.reply(403, {"error": "A file or folder already exists at path '%s'." % path})
        os.makedirs(os.path.dirname(target), exist_ok=True)
        shutil.move(source, target)
        self.reply(200, self.meta(target, path))

    def op_fileops_delete(self):
        local, path = self.local()
        if not os.path.exists(local):
            return self.reply(404, {"error": "Path '%s' not found" % path})
        info = self.meta(local, path, False)
        shutil.rmtree(local) if os.path.isdir(local) else os.remove(local)
        info["is_deleted"] = True
        self.reply(200, info)

    def op_files(self):
        local, path = self.local()
        if not os.path.isfile(local):
            return self.reply(404, {"error": "File not found"})
        with open(local, "rb") as f:
            data = f.read()
        headers = [("x-dropbox-metadata", json.dumps(self.meta(local, path)))]
        ranges = self.headers.get("Range", "")
        if not ranges.startswith("bytes="):
            return self.reply(200, data, headers)
        start, _, end = ranges[len("bytes="):].partition("-")
        start, end = int(start), min(int(end) if end else len(data) - 1, len(data) - 1)
        headers.append(("Content-Range", "bytes %d-%d/%d" % (start, end, len(data))))
        self.reply(206, data[start:end + 1], headers)

    def save(self, data):
        local, path = self.local()
        if os.path.isdir(local):
            return self.reply(403, {"error": "A folder exists at path '%s'." % path})
        os.makedirs(os.path.dirname(local), exist_ok=True)
        with open(local, "wb") as f:
            f.write(data)
        self.reply(200, self.meta(local, path))

    def op_files_put(self):
        self.save(self.body)

    def op_chunked_upload(self):
        upload_id = self.q.get("upload_id")
        if upload_id is None:
            upload_id = uuid.uuid4().hex
            uploads[upload_id] = bytearray()
        elif upload_id not in uploads:
            return self.reply(404, {"error": "The upload_id does not exist or has expired."})
        elif int(self.q.get("offset", -1)) != len(uploads[upload_id]):
            return self.reply(400, {"error": "Submitted input out of alignment", "upload_id": upload_id,
                                    "offset": len(uploads[upload_id])})
        data = uploads[upload_id]
        data += self.body
        self.reply(200, {"upload_id": upload_id, "offset": len(data), "expires": "Tue, 19 Jul 2033 21:55:38 +0000"})

    def op_commit_chunked_upload(self):
        if self.q.get("upload_id") not in uploads:
            return self.reply(400, {"error": "No chunked upload matches the given upload_id."})
        self.save(bytes(uploads.pop(self.q["upload_id"])))

    def log_message(self, format, *values):
        pass


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Dropbox API v1 stand-in")
    parser.add_argument("folder")
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--quota", type=int, default=2 * 1024 ** 3)
    parser.add_argument("--token", action="append", default=[])
    args = parser.parse_args()
    tokens.update(args.token)
    os.makedirs(args.folder, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
