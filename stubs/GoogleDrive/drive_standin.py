#!/usr/bin/env python3
"""A stand-in for Google's OAuth token server and the Drive v3 upload API, which cannot be reached here.

GDriveBackupUpload reaches it through the business's GoogleDriveIntegration setting (TokenServerUrl =
http://localhost:PORT/token, DriveBaseUri = http://localhost:PORT/drive/v3/). It answers what the Google
client library sends when it uploads a file with a service account:
  POST /token                        a JWT-bearer grant (the signed assertion of the service account):
                                     a new access token for the account (iss) of the assertion
  POST /upload/drive/v3/files?uploadType=resumable
                                     with that token and the file's metadata (JSON): a new upload session
  PUT  <the session's Location>      the file's bytes (Content-Range): stored as STORE/<id> with
                                     STORE/<id>.json (its metadata, the account and the file's size);
                                     answers the new file's id and name
Usage: python3 drive_standin.py PORT STORE
"""
import base64, gzip, json, os, secrets, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, STORE = int(sys.argv[1]), sys.argv[2]
os.makedirs(STORE, exist_ok=True)
tokens = {}    # access token -> service account
sessions = {}  # upload id -> {"metadata", "account", "data"}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=None, headers=()):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        if body is not None:
            self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        return gzip.decompress(data) if self.headers.get("Content-Encoding") == "gzip" else data

    def account(self):
        auth = self.headers.get("Authorization", "")
        return tokens.get(auth[len("Bearer "):]) if auth.startswith("Bearer ") else None

    def do_POST(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        if url.path == "/token":
            form = urllib.parse.parse_qs(self.body().decode())
            if form.get("grant_type") != ["urn:ietf:params:oauth:grant-type:jwt-bearer"] or "assertion" not in form:
                return self.answer(400, {"error": "unsupported_grant_type"})
            payload = form["assertion"][0].split(".")[1]
            claims = json.loads(base64.urlsafe_b64decode(payload + "=" * (-len(payload) % 4)))
            token = secrets.token_urlsafe(24)
            tokens[token] = claims["iss"]
            return self.answer(200, {"access_token": token, "token_type": "Bearer", "expires_in": 3600})
        if url.path == "/upload/drive/v3/files" and query.get("uploadType") == ["resumable"]:
            account = self.account()
            if account is None:
                return self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
            raw = self.body()
            upload = secrets.token_hex(8)
            sessions[upload] = {"metadata": json.loads(raw) if raw else {}, "account": account, "data": b""}
            location = f"http://{self.headers['Host']}/upload/drive/v3/files?uploadType=resumable&upload_id={upload}"
            return self.answer(200, headers=[("Location", location)])
        self.answer(404, {"error": {"code": 404, "message": "Not Found"}})

    def do_PUT(self):
        query = urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query)
        session = sessions.get(query.get("upload_id", [""])[0])
        if session is None:
            return self.answer(404, {"error": {"code": 404, "message": "No such upload"}})
        session["data"] += self.body()
        total = self.headers.get("Content-Range", "").rpartition("/")[2]
        if total.isdigit() and len(session["data"]) < int(total):
            return self.answer(308, headers=[("Range", f"bytes=0-{len(session['data']) - 1}")])
        file_id = secrets.token_hex(12)
        with open(os.path.join(STORE, file_id), "wb") as f:
            f.write(session["data"])
        with open(os.path.join(STORE, file_id + ".json"), "w") as f:
            json.dump({"metadata": session["metadata"], "account": session["account"], "size": len(session["data"])}, f)
        del sessions[query["upload_id"][0]]
        return self.answer(200, {"kind": "drive#file", "id": file_id, "name": session["metadata"].get("name")})

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(("localhost", PORT), Handler).serve_forever()
