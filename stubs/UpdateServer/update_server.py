#!/usr/bin/env python3
# Stand-in for the update server of the app (www.update-server.example): serves
# Update/VersionInfo.xml (read by StammDaten_UpdateApp) and the APK it names, as a placeholder.
# The app keeps its URLs; its process reaches this server as its HTTP proxy (http_proxy),
# so the path is taken from the absolute request URL. Each request is logged to stdout.
#   python3 update_server.py [--port 8099] [--version 1.14.000] [--apk-bytes 3500000]
# --version: the version offered (the app runs 1.13.006: same = "Version ist aktuell").
# --port 0 takes a free port; the first line printed names the port.
import argparse
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit

ap = argparse.ArgumentParser()
ap.add_argument("--port", type=int, default=8099)
ap.add_argument("--version", default="1.14.000")
ap.add_argument("--info", default="Neue Version von Selbevik Funkbonieren")
ap.add_argument("--apk-bytes", type=int, default=3500000)
args = ap.parse_args()

major, minor, revision = args.version.split(".")
APK_NAME = "eu.alvifen.JalmeBexbonieren.apk"
VERSION_XML = f"""<?xml version="1.0" encoding="utf-8"?>
<VersionInfo>
  <Version>
    <VersionMajor>{major}</VersionMajor>
    <VersionMinor>{minor}</VersionMinor>
    <VersionRevision>{revision}</VersionRevision>
    <Datum>01.06.2024</Datum>
    <APK_Pfad>http://www.update-server.example/Update/{APK_NAME}</APK_Pfad>
    <InfoText>{args.info}</InfoText>
  </Version>
</VersionInfo>
""".encode("utf-8")
APK = (b"PLACEHOLDER APK (update server stand-in)\n" * (args.apk_bytes // 41 + 1))[:args.apk_bytes]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urlsplit(self.path).path
        if path == "/Update/VersionInfo.xml":
            body, typ = VERSION_XML, "text/xml; charset=utf-8"
        elif path == "/Update/" + APK_NAME:
            body, typ = APK, "application/vnd.android.package-archive"
        else:
            body, typ = None, None
        if body is None:
            self.send_response(404)
            self.send_header("Content-Length", "0")
            self.end_headers()
        else:
            self.send_response(200)
            self.send_header("Content-Type", typ)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

    def log_request(self, code="-", size="-"):
        print(f"UpdateServer: {self.command} {self.path} -> {code}", flush=True)


server = HTTPServer(("127.0.0.1", args.port), Handler)
print(f"UpdateServer: listening on 127.0.0.1:{server.server_port}, version {args.version}", flush=True)
try:
    server.serve_forever()
except KeyboardInterrupt:
    pass
