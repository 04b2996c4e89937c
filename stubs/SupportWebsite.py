#!/usr/bin/env python3
# Stand-in for the product's support website, which can't be had here: a small HTTP program on
# 127.0.0.1 that takes a posted error (errorId, exceptionType, message, stackTrace) at /errors and
# answers with the address of a page that shows it. Usage: SupportWebsite.py port
import html
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

errors = []


class SupportWebsite(BaseHTTPRequestHandler):
    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers['Content-Length'] or 0)).decode())
        errors.append({name: values[0] for name, values in form.items()})
        self.answer('text/plain', 'http://127.0.0.1:%d/errors/%d' % (self.server.server_port, len(errors)))

    def do_GET(self):
        number = self.path.rsplit('/', 1)[-1]
        if not self.path.startswith('/errors/') or not number.isdigit() or not 0 < int(number) <= len(errors):
            self.send_error(404)
            return
        rows = ''.join('<dt>%s</dt><dd><pre>%s</pre></dd>' % (html.escape(name), html.escape(value)) for name, value in errors[int(number) - 1].items())
        self.answer('text/html', '<!DOCTYPE html><title>Error report</title><h1>Error report %s</h1><dl>%s</dl>' % (number, rows))

    def answer(self, content_type, text):
        body = text.encode()
        self.send_response(200)
        self.send_header('Content-Type', content_type + '; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), SupportWebsite).serve_forever()
