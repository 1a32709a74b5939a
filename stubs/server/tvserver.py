#!/usr/bin/env python3
# Stand-in for the TV guide server that TVControl downloads from (All_Process in src/TVControl/outs.cs, WorkKind 4).
# Python 3 standard library only; every answer is computed from data/ at request time, for the current date.
"""TV guide stand-in server.

    python3 stubs/server/tvserver.py [port]      (or TVSERVER_PORT=port; default 8765)

Listens on 127.0.0.1 and prints one line when ready. SIGTERM or Ctrl-C stops it.

    GET /list                  channel list, cp1251 "id|name|id|name|...|"
    GET /p?...&c=<id>...&o=p   programmes of channel c: gzip of cp1251
                               "<start hex>|<days>|<id>|MMMM Title[^Description]|...|",
                               the ^Description only when the query holds tv ("&tv")
                               headers X-replase (news number), X-Compress (data date), Content-Length
    GET /news                  cp1251 "|<number>|<title>|<date>|<line>|...|<line>"
    GET /icons?s=<size>        gzip of a zip of "<id>.png", size x size, one per channel
"""

import colorsys
import datetime
import gzip
import io
import os
import signal
import struct
import sys
import threading
import zipfile
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")
DEFAULT_PORT = 8765
DAYS = 7
TV_DAY_START = 6 * 60  # the TV day runs 06:00 to 06:00 (UTC)
ENCODING = "cp1251"


# ---------------------------------------------------------------- data folder

def read_lines(name):
    with open(os.path.join(DATA, name), encoding="utf-8") as f:
        return [line.rstrip("\r\n") for line in f if line.strip() and not line.startswith("#")]


def clean(text):
    """Fields are split on '|' and descriptions on '^': keep both out of the text."""
    return text.replace("|", "/").replace("^", " ").strip()


def channels():
    result = []
    for line in read_lines("channels.txt"):
        cid, _, name = line.partition("|")
        result.append((int(cid), clean(name)))
    return result


def template():
    """[(minute of day, title, description)], in TV-day order (06:00 first)."""
    items = []
    for line in read_lines("programmes.txt"):
        parts = line.split("|")
        hhmm = parts[0].strip()
        minute = int(hhmm[:2]) * 60 + int(hhmm[2:4])
        title = clean(parts[1]) if len(parts) > 1 else ""
        desc = clean(parts[2]) if len(parts) > 2 else ""
        items.append((minute, title, desc))
    items.sort(key=lambda it: (it[0] - TV_DAY_START) % 1440)
    return items


def news():
    lines = read_lines("news.txt")
    return int(lines[0].strip()), [clean(l) for l in lines[1:]]


# ---------------------------------------------------------------- programmes

def first_tv_day(now=None):
    """06:00 UTC of the TV day now lies in: the UTC date of (now - 6 h)."""
    now = now or datetime.datetime.now(datetime.timezone.utc)
    day = (now - datetime.timedelta(minutes=TV_DAY_START)).date()
    return datetime.datetime(day.year, day.month, day.day, 6, 0, tzinfo=datetime.timezone.utc)


def day_programmes(items, cid, day_no, date):
    """One TV day of channel cid: the template's times; the day opens with the template's first
    programme and the other titles rotate by channel and day; the news carry the date; the times
    after the first move by a few minutes per channel, never past the end of the TV day."""
    first, rest = items[0], items[1:]
    n = len(rest)
    rot = (cid * 3 + day_no * 5) % n if n else 0
    shift = (cid % 3) * 5
    out = [first]
    for k, (minute, _, _) in enumerate(rest):
        _, title, desc = rest[(k + rot) % n]
        offset = (minute - TV_DAY_START) % 1440
        if offset + shift < 1440:
            minute = (minute + shift) % 1440
        out.append((minute, title, desc))
    return [(m, "%s (%s)" % (t, date.strftime("%d.%m")) if "овост" in t else t, d) for m, t, d in out]


def field(minute, title, desc):
    return "%04d %s%s|" % (minute, title, "^" + desc if desc else "")


def programme_text(cid, descriptions, now=None):
    """Header, DAYS whole TV days, then one closing field: the program (ParseProgramData) closes a day
    when the time wraps past 06:00 or at the last field, and drops that last field, so the closing
    field is the next day's 06:00 programme. Titles alone unless descriptions are asked for."""
    start = first_tv_day(now)
    items = [(m, t, d if descriptions else "") for m, t, d in template()]
    parts = ["%08x|%02d|%d|" % (int(start.timestamp()), DAYS, cid)]
    for d in range(DAYS):
        date = (start + datetime.timedelta(days=d)).date()
        for prog in day_programmes(items, cid, d, date):
            parts.append(field(*prog))
    end = (start + datetime.timedelta(days=DAYS)).date()
    parts.append(field(*day_programmes(items, cid, DAYS, end)[0]))
    return "".join(parts), start


# ---------------------------------------------------------------- icons

def png(size, rgb):
    """A plain RGB PNG: a square in rgb with a darker 1 px frame."""
    dark = bytes(c * 3 // 5 for c in rgb)
    body = bytes(rgb)
    edge_row = b"\x00" + dark * size
    mid_row = b"\x00" + dark + body * (size - 2) + dark if size > 2 else edge_row
    raw = b"".join(edge_row if y in (0, size - 1) else mid_row for y in range(size))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)

    return (b"\x89PNG\r\n\x1a\n"
            + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw, 9))
            + chunk(b"IEND", b""))


def channel_colour(cid):
    r, g, b = colorsys.hsv_to_rgb((cid * 0.618033988749895) % 1.0, 0.65, 0.9)
    return (int(r * 255), int(g * 255), int(b * 255))


def icons_zip(size):
    buf = io.BytesIO()
    stamp = datetime.datetime.now().timetuple()[:6]
    with zipfile.ZipFile(buf, "w", zipfile.ZIP_STORED) as z:
        for cid, _ in channels():
            info = zipfile.ZipInfo("%d.png" % cid, date_time=stamp)
            z.writestr(info, png(size, channel_colour(cid)))
    return buf.getvalue()


# ---------------------------------------------------------------- HTTP

class Handler(BaseHTTPRequestHandler):
    server_version = "TVServerStandIn/1.0"

    def log_message(self, format, *args):
        pass

    def send(self, body, content_type="application/octet-stream", headers=(), status=200):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if body and self.command != "HEAD":
            self.wfile.write(body)

    def send_text(self, text, headers=()):
        self.send(text.encode(ENCODING, "replace"), "text/plain; charset=windows-1251", headers)

    def do_HEAD(self):
        self.do_GET()

    def do_GET(self):
        url = urlsplit(self.path)
        path = url.path.rstrip("/") or "/"
        query = parse_qs(url.query, keep_blank_values=True)
        try:
            if path == "/list":
                self.send_text("".join("%d|%s|" % ch for ch in channels()))
            elif path == "/p":
                self.programmes(query)
            elif path == "/news":
                number, lines = news()
                title, rest = (lines[0], lines[1:]) if lines else ("", [])
                date = datetime.date.today().strftime("%d.%m.%Y")
                self.send_text("|" + "|".join([str(number), title, date] + rest))
            elif path == "/icons":
                try:
                    size = int(query.get("s", ["32"])[0])
                except ValueError:
                    size = 0
                if not 8 <= size <= 256:
                    self.send(b"bad size\n", "text/plain", status=400)
                else:
                    self.send(gzip.compress(icons_zip(size)))
            else:
                self.send(b"not found\n", "text/plain", status=404)
        except (BrokenPipeError, ConnectionResetError):
            pass

    def programmes(self, query):
        number, _ = news()
        try:
            cid = int(query.get("c", [""])[0])
        except ValueError:
            cid = None
        headers = [("X-replase", str(number))]
        if cid is None or cid not in dict(channels()):
            headers.append(("X-Compress", ""))
            self.send(b"", headers=headers)  # unknown channel: Content-Length 0
            return
        text, start = programme_text(cid, "tv" in query)
        headers.append(("X-Compress", start.strftime("%Y%m%d")))
        self.send(gzip.compress(text.encode(ENCODING, "replace")), headers=headers)


def main():
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("TVSERVER_PORT", DEFAULT_PORT))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.daemon_threads = True

    def stop(signum, frame):
        threading.Thread(target=server.shutdown, daemon=True).start()

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("tvserver: serving http://127.0.0.1:%d/ from %s" % (server.server_address[1], DATA), flush=True)
    try:
        server.serve_forever()
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
