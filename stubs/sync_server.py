# Stand-in for the DalriBex sync server (index.php), written from the calls in src/Logic/ControlerData.cs; not the real server.
"""Serves each account's files from DATA/<UserName>/ on 127.0.0.1.

Usage: python3 stubs/sync_server.py PORT DATA
PORT 0 takes a free port; the first line printed names the port in use.
accounts.txt beside this file holds one account a line: name and password.
The client reaches it with http_proxy=http://127.0.0.1:PORT, so a request names either an
absolute URL or a path; only its query counts."""
import email.parser
import hashlib
import os
import shutil
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def load_accounts(path):
    accounts = {}
    with open(path, encoding='utf-8') as f:
        for line in f:
            parts = line.split()
            if len(parts) == 2:
                accounts[parts[0]] = hashlib.md5(parts[1].encode('utf-8')).hexdigest()
    return accounts


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_GET(self):
        self.handle_call(None)

    def do_POST(self):
        self.handle_call(self.rfile.read(int(self.headers.get('Content-Length', 0))))

    def handle_call(self, body):
        q = {k: v[0] for k, v in parse_qs(urlsplit(self.path).query, keep_blank_values=True).items()}
        name = q.get('UserName', '')
        known = self.server.accounts.get(name) == q.get('UserPass', '').lower()
        section = q.get('Section')
        if section == 'CheckUser':
            return self.answer(200, b'true' if known else b'false')
        if not known:
            return self.answer(403, b'')
        root = os.path.join(self.server.data, name)
        os.makedirs(root, exist_ok=True)
        if section in ('GetFolderIndex', 'GetFileIndex'):
            folders, files = tree(root)
            if section == 'GetFolderIndex':
                return self.answer(200, '<>'.join(rel(root, d) for d in folders).encode('utf-8'))
            return self.answer(200, '<>'.join('%s:%d' % (rel(root, f), os.path.getmtime(f)) for f in files).encode('utf-8'))
        if section != 'Data':
            return self.answer(400, b'unknown section')
        action = q.get('Action')
        folder = q.get('AD', '')
        target = inside(root, folder)
        if target is None:
            return self.answer(403, b'')
        if action == 'GetFile':
            if not os.path.isfile(target):
                return self.answer(404, b'')
            with open(target, 'rb') as f:
                return self.answer(200, f.read())
        if action == 'AddFolder':
            os.makedirs(target, exist_ok=True)
        elif action == 'DeleteFolder':
            if target != root:
                shutil.rmtree(target, ignore_errors=True)
        elif action == 'DeleteFile':
            path = inside(root, folder + '/' + q.get('FilePath', ''))
            if path is None or not os.path.isfile(path):
                return self.answer(200, b'false')
            os.remove(path)
        elif action == 'AddFile' and body is not None:
            message = email.parser.BytesParser().parsebytes(
                b'Content-Type: ' + self.headers.get('Content-Type', '').encode('latin-1') + b'\r\n\r\n' + body)
            for part in message.walk():
                filename = part.get_filename()
                path = filename and inside(root, folder + '/' + filename.replace('\\', '/').split('/')[-1])
                if path:
                    os.makedirs(os.path.dirname(path), exist_ok=True)
                    with open(path, 'wb') as f:
                        f.write(part.get_payload(decode=True) or b'')
        else:
            return self.answer(400, b'unknown action')
        self.answer(200, b'true')

    def answer(self, status, data):
        self.send_response(status)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def tree(root):
    """Every folder and every file below root, as absolute paths."""
    folders, files = [], []
    for d, dirs, names in os.walk(root):
        folders += [os.path.join(d, n) for n in sorted(dirs)]
        files += [os.path.join(d, n) for n in sorted(names)]
    return folders, files


def rel(root, path):
    return os.path.relpath(path, root).replace(os.sep, '/')


def inside(root, relative):
    """The absolute path of relative under root, or None where it would leave root."""
    path = os.path.realpath(os.path.join(root, relative.replace('\\', '/').lstrip('/')))
    return path if path == root or path.startswith(root + os.sep) else None


def main():
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    server.data = os.path.realpath(sys.argv[2])
    server.accounts = load_accounts(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'accounts.txt'))
    print('Listening on 127.0.0.1:%d' % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
