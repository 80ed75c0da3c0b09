#!/usr/bin/env python3
"""Stand-in for the game's hiscore web server, which these machines cannot reach.

It takes the form that Account.SendScore posts to <url>hajskor.php and keeps each score as one
JSON line in a file; an upload to <url>zgodbica.php?fname=... is kept beside it. GET <url>scores
lists the kept scores. Start it, then point the game at it with the HISCORE_URL setting:

    python3 stubs/hiscore_server.py --port 8642 --store scores.jsonl &
    HISCORE_URL=http://127.0.0.1:8642/dceehiscore/ mono Game.exe

With --port 0 it takes a free port; the first line it prints is the address it serves.
"""
import argparse
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PREFIX = "/dceehiscore/"


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, text):
        body = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        url = urlsplit(self.path)
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if url.path == PREFIX + "hajskor.php":
            form = {k: v[0] for k, v in parse_qs(data.decode("utf-8")).items()}
            with open(self.server.store, "a", encoding="utf-8") as f:
                f.write(json.dumps(form) + "\n")
            scores = [int(s["Score"]) for s in self.scores() if s.get("Score", "").isdigit()]
            rank = 1 + sum(1 for s in scores if s > int(form.get("Score", "0") or 0))
            self.reply(200, "Rank %d of %d" % (rank, len(scores)))
        elif url.path == PREFIX + "zgodbica.php":
            name = os.path.basename(parse_qs(url.query).get("fname", ["upload"])[0])
            with open(os.path.join(os.path.dirname(os.path.abspath(self.server.store)), name + ".upload"), "wb") as f:
                f.write(data)
            self.reply(200, "Stored " + name)
        else:
            self.reply(404, "Not found")

    def do_GET(self):
        if urlsplit(self.path).path == PREFIX + "scores":
            self.reply(200, "".join(json.dumps(s) + "\n" for s in self.scores()))
        else:
            self.reply(404, "Not found")

    def scores(self):
        if not os.path.exists(self.server.store):
            return []
        with open(self.server.store, encoding="utf-8") as f:
            return [json.loads(line) for line in f if line.strip()]

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8642)
    parser.add_argument("--store", default="scores.jsonl")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.store = args.store
    print("http://127.0.0.1:%d%s" % (server.server_port, PREFIX), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
