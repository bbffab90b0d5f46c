"""Stand-in REST service for the example: answers GET, POST, PUT and DELETE with one JSON object
echoing the verb, the path with its query, the request's headers and the body text.
Usage: python3 stubs/echo_server.py PORT  (binds to 127.0.0.1)"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class EchoHandler(BaseHTTPRequestHandler):
    def echo(self):
        length = int(self.headers.get("Content-Length") or 0)
        reply = json.dumps({
            "method": self.command,
            "path": self.path,
            "headers": dict(self.headers),
            "body": self.rfile.read(length).decode("utf-8"),
        }).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)

    do_GET = do_POST = do_PUT = do_DELETE = echo


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), EchoHandler).serve_forever()
