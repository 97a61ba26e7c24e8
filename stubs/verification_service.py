#!/usr/bin/env python3
"""Stand-in for the cartridge verification web service.

A small HTTP server on 127.0.0.1:8731 (the settings' OCV_Checkerspot_URL points at it). It reads
the posted form field OCV_XML (the AuthenticationRequest), answers each Authentication from the
known original cartridges in genuine_serials.txt beside it, and replies with the page that
CheckerSpotRequest.ParseResponse reads: a hidden input named OCV_XML_RESULT holding the
html-encoded result XML. A known serial number seen for the first time since the service started
is FirstTimeVerifiedGenuineHP, then VerifiedGenuineHP; an unknown one is VerifiedNonHP.
It logs what it received and answered to stdout and to verification_service.log, beside it or in
the folder given as the first argument (or in OCV_SERVICE_LOG_DIR).
"""
import html
import os
import sys
import time
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
LOG_DIR = sys.argv[1] if len(sys.argv) > 1 else os.environ.get("OCV_SERVICE_LOG_DIR", HERE)
LOG_FILE = os.path.join(LOG_DIR, "verification_service.log")
SERIAL = "x-laserjet-supplyserialnum"


def read_known():
    with open(os.path.join(HERE, "genuine_serials.txt")) as f:
        return {line.strip().upper() for line in f if line.strip() and not line.startswith("#")}


KNOWN = read_known()
seen = set()


def log(text):
    line = time.strftime("%Y-%m-%d %H:%M:%S ") + text
    print(line, flush=True)
    with open(LOG_FILE, "a") as f:
        f.write(line + "\n")


def local(tag):
    return tag.rsplit("}", 1)[-1]


def answer(serial):
    """The result for one cartridge serial number, as sent (possibly with its halves swapped)."""
    serial = serial.upper()
    for form in (serial, serial[4:] + serial[:4]):
        if form in KNOWN:
            if form in seen:
                return "VerifiedGenuineHP"
            seen.add(form)
            return "FirstTimeVerifiedGenuineHP"
    return "VerifiedNonHP"


def results(request_xml):
    """The result XML for every Authentication of the request."""
    out = ET.Element("AuthenticationResponse")
    for auth in ET.fromstring(request_xml).iter():
        if local(auth.tag) != "Authentication":
            continue
        serial = ""
        for data in auth.iter():
            if local(data.tag) == "VerificationData" and data.get("type") == SERIAL:
                serial = (data.text or "").strip()
        result = answer(serial)
        log("  Authentication Id=%s serial=%s -> %s" % (auth.get("Id"), serial, result))
        item = ET.SubElement(out, "Authentication", Id=auth.get("Id", ""))
        ET.SubElement(item, "Result").text = result
    return ET.tostring(out, encoding="unicode")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        request_xml = urllib.parse.parse_qs(body).get("OCV_XML", [""])[0]
        log("POST %s\n%s" % (self.path, request_xml))
        try:
            result = results(request_xml.lstrip("\ufeff"))
        except ET.ParseError as e:
            log("  request is not XML: %s" % e)
            self.send_error(400, "OCV_XML is not XML")
            return
        page = ('<html><body><form><input type="hidden" name="OCV_XML_RESULT" value="%s">'
                '</form></body></html>' % html.escape(result, quote=True)).encode("utf-8")
        log("answered: " + result)
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(page)))
        self.end_headers()
        self.wfile.write(page)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", 8731), Handler)
    log("verification service stand-in on http://127.0.0.1:8731, %d known cartridges" % len(KNOWN))
    server.serve_forever()
