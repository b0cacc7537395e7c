# Stand-in for the streaming engine of the bundle: serves HTTP on 127.0.0.1:6878 until stopped.
# Its routes map a path to a function of the request that returns (content type, body); the start
# script adds its own.
import json
import os
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HOST, PORT = '127.0.0.1', 6878
server = None


def get_version(request):
    with open('engine_version.json') as f:
        return 'application/json', json.dumps({'result': json.load(f), 'error': None})


def playlist(request):
    return 'audio/x-mpegurl', '#EXTM3U\n'


routes = {'/webui/api/service': get_version, '/pl.m3u': playlist}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        route = routes.get(self.path.split('?')[0])
        if route is None:
            self.send_error(404)
            return
        content_type, body = route(self)
        data = body.encode()
        self.send_response(200)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def stop_with_parent(parent):
    # The engine lives in the app's process on the device, so it ends when the app ends.
    while os.getppid() == parent:
        time.sleep(1)
    server.shutdown()


def main(argv):
    global server
    server = ThreadingHTTPServer((HOST, PORT), Handler)
    threading.Thread(target=stop_with_parent, args=(os.getppid(),), daemon=True).start()
    print('engine listening on %s:%d with %s' % (HOST, PORT, ' '.join(argv)), flush=True)
    server.serve_forever()
