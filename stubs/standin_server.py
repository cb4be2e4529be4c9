#!/usr/bin/env python3
"""Stand-in for the tool's update server and for Obrotro Insight Services, for running CyreNia here.

GET  /supportabilitytools/msiloganalyzer/msiloganalyzerversion.xml  serves the version document
     (--doc, by default msiloganalyzerversion.xml beside this file; edit it to announce a version).
POST /cis/upload  stores the JSON record it receives as <id>.json in --uploads (by default uploads/
     beside this file) and answers {"id":"<id>"}; a body that is not JSON gets 400.
Listens on 127.0.0.1, port --port (8471, the port of src/App.config).
"""
import argparse
import json
import os
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
UPDATE_PATH = "/supportabilitytools/msiloganalyzer/msiloganalyzerversion.xml"
UPLOAD_PATH = "/cis/upload"


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path != UPDATE_PATH:
            return self.answer(404, b"not found", "text/plain")
        with open(self.server.doc, "rb") as doc:
            self.answer(200, doc.read(), "application/xml")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.path != UPLOAD_PATH:
            return self.answer(404, b"not found", "text/plain")
        try:
            json.loads(body.decode("utf-8"))
        except ValueError:
            return self.answer(400, b"body is not JSON", "text/plain")
        record_id = uuid.uuid4().hex
        os.makedirs(self.server.uploads, exist_ok=True)
        with open(os.path.join(self.server.uploads, record_id + ".json"), "wb") as record:
            record.write(body)
        self.answer(200, json.dumps({"id": record_id}).encode("utf-8"), "application/json")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8471)
    parser.add_argument("--doc", default=os.path.join(HERE, "msiloganalyzerversion.xml"))
    parser.add_argument("--uploads", default=os.path.join(HERE, "uploads"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.doc = args.doc
    server.uploads = args.uploads
    server.serve_forever()


if __name__ == "__main__":
    main()
