# Stand-in for the support web service and the portal that hands the launcher out.
# Usage: python3 stubs/support_server.py PORT LAUNCHER_EXE TITLE SUPPORT_ID...
import http.server, json, struct, sys

port, exe, title, ids = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4:]
url = "http://localhost:%d" % port


def dotnet_string(s):  # as BinaryWriter.Write(string): 7-bit-encoded length, then UTF-8
    data = s.encode()
    n, prefix = len(data), b""
    while n >= 0x80:
        prefix, n = prefix + bytes([n & 0x7F | 0x80]), n >> 7
    return prefix + bytes([n]) + data


payload = dotnet_string(url) + dotnet_string(title)
with open(exe, "ab") as f:
    f.write(payload + struct.pack("<i", len(payload) + 4))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/GetLaunchFileAndSetUrl":
            return self.send_error(404)
        support_id = json.loads(self.rfile.read(int(self.headers["Content-Length"])))[0]
        body = json.dumps("%s/%s.application" % (url, support_id) if support_id in ids else "").encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = http.server.HTTPServer(("127.0.0.1", port), Handler)
print("ready", flush=True)
server.serve_forever()
