#!/usr/bin/env python3
"""Stand-in for the Zalo OA messaging API (https://openapi.zalo.me, an outside server), on 127.0.0.1.

Takes the calls Hr_Zalo_Oa makes and answers as the API does (JSON with "error" 0 and "message"):
  POST /v3.0/oa/message/cs    header access_token, {"recipient": {"user_id": ...}, "message": {"text": ... | "attachment": ...}}
  POST /v2.0/oa/upload/file   header access_token, multipart form with the field "file" -> {"data": {"token": ...}}
Each message and upload is appended to RECORD_FILE as one JSON line.

usage: python3 zalo_oa_stub.py PORT RECORD_FILE   (then set the system variable Zalo_Oa_Url to http://127.0.0.1:PORT)
"""
import email
import json
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.headers.get("access_token"):
            return self.answer(-216, "Access token is invalid")
        if self.path == "/v3.0/oa/message/cs":
            request = json.loads(body or b"{}")
            user_id = request.get("recipient", {}).get("user_id", "")
            message = request.get("message", {})
            if not user_id:
                return self.answer(-201, "user_id is invalid")
            if not message.get("text") and "attachment" not in message:
                return self.answer(-201, "message is invalid")
            message_id = uuid.uuid4().hex
            self.record({"user_id": user_id, "message_id": message_id, **message})
            return self.answer(0, "Success", {"message_id": message_id, "user_id": user_id})
        if self.path == "/v2.0/oa/upload/file":
            form = email.message_from_bytes(b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n" + body)
            for part in form.get_payload() if form.is_multipart() else []:
                if part.get_param("name", header="content-disposition") == "file":
                    token = uuid.uuid4().hex
                    data = part.get_payload(decode=True)
                    self.record({"upload": part.get_filename(), "size": len(data), "token": token,
                                 "content": data.decode("utf-8", "replace")})
                    return self.answer(0, "Success", {"token": token})
            return self.answer(-201, "file is invalid")
        self.answer(-1, "Unknown API " + self.path, status=404)

    def answer(self, error, message, data=None, status=200):
        reply = {"error": error, "message": message}
        if data is not None:
            reply["data"] = data
        payload = json.dumps(reply).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def record(self, entry):
        with open(sys.argv[2], "a", encoding="utf-8") as f:
            f.write(json.dumps(entry, ensure_ascii=False) + "\n")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
