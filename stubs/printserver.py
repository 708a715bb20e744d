#!/usr/bin/env python3
"""Stand-in for the print server, which these machines cannot reach.

Answers the calls that the service's Remote.cs makes, keeping agents, printers and jobs in memory:
  GET  api/negotiate           this server's own address as PrintServer and ShipServer
  GET  api/agent3?token=&agentname=   registers the agent (a new UId when the token is unknown)
                               and returns it with a fresh AuthToken
  POST api/printers?id=&host=&username=   the agent's printer names (JSON list)
  GET  api/printjobs           the pending jobs of the agent whose X-SS-Auth it gets
  GET  api/printjobs?id=N&labelTypeId=4   that job's items, each a PNG for its printer
  POST api/printjobs?id=N      marks the job printed; returns the id
Unknown X-SS-Auth gets 401. Two calls of its own, to give it work and see what was done:
  POST jobs?printer=NAME[&agent=UID]   body: a PNG; a job for that agent (default: the last
                               registered); returns the job's Id
  GET  jobs                    every job with its PrintedDT
A request sent as to a proxy (an absolute URL) is answered the same way, and the root answers
200, so it also serves as the HTTP proxy for Remote.cs's proxy checks.

Usage: python3 stubs/printserver.py [port]   (default 8089)
"""
import base64
import json
import sys
import threading
import uuid
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

FALL_BACK_LOOP_SECS = 5

lock = threading.Lock()
agents = {}  # UId -> agent, as PrintAgentV3
tokens = {}  # AuthToken -> UId
jobs = []  # each: Id, UId, PrinterPath, Png, CreatedDT, PrintedDT


def now():
    return datetime.now().isoformat(timespec="seconds")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def route(self, method):
        url = urlsplit(self.path)
        path = url.path.strip("/").lower()
        query = {k.lower(): v[0] for k, v in parse_qs(url.query).items()}
        body = self.read_body()
        with lock:
            if path == "":
                return self.reply(200, "Print server stand-in")
            if path == "api/negotiate":
                own = "http://" + self.headers["Host"]
                return self.reply(200, {"PrintServer": own, "ShipServer": own})
            if path == "api/agent3":
                return self.reply(200, self.register(query))
            if path == "jobs":
                return self.reply(200, self.add_job(query, body) if method == "POST" else self.list_jobs())
            uid = tokens.get(self.headers.get("X-SS-Auth"))
            if uid is None:
                return self.reply(401, "Unknown agent")
            if path == "api/printers":
                agents[uid]["HasPrinters"] = len(json.loads(body or b"[]")) > 0
                return self.reply(200, True)
            if path == "api/printjobs":
                return self.printjobs(method, uid, query)
        self.reply(404, "Not found")

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            body += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return body

    def register(self, query):
        uid = query.get("token", "")
        if uid not in agents:
            uid = str(uuid.uuid4())
            agents[uid] = {"Id": len(agents) + 1, "UId": uid, "CreatedDt": now(), "HasPrinters": False,
                           "FallBackLoopSecs": FALL_BACK_LOOP_SECS}
        agent = agents[uid]
        agent.update(AgentName=query.get("agentname"), ConnectedDt=now(), Version=self.headers.get("X-SS-Version"))
        auth = uuid.uuid4().hex
        tokens[auth] = uid
        return {"Agent": agent, "AuthToken": auth}

    def printjobs(self, method, uid, query):
        mine = [j for j in jobs if j["UId"] == uid]
        if "id" not in query:
            return self.reply(200, [self.job(j) for j in mine if j["PrintedDT"] is None])
        job = next((j for j in mine if j["Id"] == int(query["id"])), None)
        if job is None:
            return self.reply(404, "No such job")
        if method == "POST":
            job["PrintedDT"] = now()
            return self.reply(200, job["Id"])
        item = {"Id": job["Id"], "IsRawDocument": False, "BinaryDocument": base64.b64encode(job["Png"]).decode(),
                "PrinterPath": job["PrinterPath"], "LabelType": 4}
        return self.reply(200, [item])

    def add_job(self, query, body):
        uid = query.get("agent") or list(agents)[-1]
        job = {"Id": len(jobs) + 1, "UId": uid, "PrinterPath": query["printer"], "Png": body,
               "CreatedDT": now(), "PrintedDT": None}
        jobs.append(job)
        return job["Id"]

    def list_jobs(self):
        return [dict(self.job(j), PrinterPath=j["PrinterPath"]) for j in jobs]

    @staticmethod
    def job(j):
        return {"Id": j["Id"], "PrintAgentId": agents[j["UId"]]["Id"], "CreatedDT": j["CreatedDT"],
                "PrintedDT": j["PrintedDT"], "PrintTypeId": 1}

    def reply(self, status, value):
        data = json.dumps(value).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8089
    server = ThreadingHTTPServer(("localhost", port), Handler)
    print("Print server stand-in on http://localhost:%d" % port, flush=True)
    server.serve_forever()
