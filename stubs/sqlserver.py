"""Stands in for SQL Server: a TDS server on 127.0.0.1 for one login, that hands each batch to SQLite. A database
NAME is the file NAME.db in one folder; sys.databases lists them. A procedure is a row of sysobjects."""
import re, socketserver, sqlite3, struct, threading
from pathlib import Path


class SqlError(Exception):
    def __init__(self, number, message, level=16):
        super().__init__(message)
        self.number, self.level = number, level


def statements(batch):
    statement = ""
    for piece in re.sub(r"(?m)^\s*--.*$", "", batch).split(";"):
        statement += piece + ";"
        if sqlite3.complete_statement(statement):
            if statement.strip(" \t\r\n;"):
                yield statement
            statement = ""


class Session:
    """One connection's state: the folder of databases and the database in use."""
    def __init__(self, folder):
        self.folder = Path(folder)

    def names(self):
        return [p.stem for p in self.folder.glob("*.db")]

    def use(self, name):
        self.db = sqlite3.connect(self.folder / f"{name}.db", isolation_level=None)
        self.db.execute("ATTACH ':memory:' AS sys")
        self.db.execute("CREATE TABLE sys.databases (name TEXT)")

    def run(self, batch):
        """Returns the column names, rows and row count of the batch's last statement."""
        m = re.match(r"\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)", batch, re.I)
        try:
            if m:
                self.db.execute("INSERT INTO sysobjects (name, text) VALUES (?, ?)", (m[1], batch))
                return [], [], 0
            result = [], [], 0
            for statement in statements(batch):
                result = self.statement(statement)
            return result
        except sqlite3.Error as error:
            raise SqlError(50000, str(error))

    def statement(self, sql):
        m = re.fullmatch(r"\s*IF\s+EXISTS\s*\((.*?)\)\s*BEGIN\b(.*)\bEND\s*;?\s*", sql, re.I | re.S)
        if m:
            return self.run(m[2]) if self.statement(m[1])[1] else ([], [], 0)
        m = re.fullmatch(r"\s*(DROP\s+PROC(?:EDURE)?|CREATE\s+DATABASE|USE)\s+(\w+)\s*;?\s*", sql, re.I)
        if m:
            verb, name = m[1][:1].upper(), m[2]
            if verb == "U":
                self.use(name)
            elif verb == "C":
                sqlite3.connect(self.folder / f"{name}.db").execute(
                    "CREATE TABLE sysobjects (id INTEGER PRIMARY KEY, name TEXT UNIQUE, text TEXT)")
            elif not self.db.execute("DELETE FROM sysobjects WHERE name = ?", (name,)).rowcount:
                raise SqlError(3701, f"Cannot drop the procedure '{name}', because it does not exist "
                                     "or you do not have permission.")
            return [], [], 0
        self.db.execute("DELETE FROM sys.databases")
        self.db.executemany("INSERT INTO sys.databases VALUES (?)", [(n,) for n in self.names()])
        cursor = self.db.execute(sql)
        return [d[0] for d in cursor.description or []], cursor.fetchall(), cursor.rowcount


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status=0x10, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def error(err):
    message = str(err).encode("utf-16-le")
    return token(0xAA, struct.pack("<iBBH", err.number, 1, err.level, len(message) // 2) + message
                 + b_varchar("") * 2 + struct.pack("<i", 1)) + done(0x02)


def result(columns, rows, count):
    if not columns:
        return done(count=max(count, 0))
    out = struct.pack("<BH", 0x81, len(columns))
    for name in columns:  # NVARCHAR(4000), nullable, SQL_Latin1_General_CP1_CI_AS
        out += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + bytes([9, 4, 0xD0, 0, 0x34]) + b_varchar(name)
    for row in rows:
        out += b"\xd1"
        for value in row:
            data = str(value).encode("utf-16-le")
            out += b"\xff\xff" if value is None else struct.pack("<H", len(data)) + data
    return out + done(count=len(rows))


PRELOGIN = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]


class Handler(socketserver.BaseRequestHandler):
    def exact(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read(self):
        data = b""
        while True:
            kind, status, length = struct.unpack(">BBH", self.exact(8)[:4])
            data += self.exact(length - 8)
            if status & 1:
                return kind, data

    def send(self, data):
        for number, start in enumerate(range(0, max(len(data), 1), 4088)):
            part = data[start:start + 4088]
            last = start + 4088 >= len(data)
            self.request.sendall(struct.pack(">BBHHBB", 4, last, len(part) + 8, 0, (number + 1) % 256, 0) + part)

    def login(self, data):
        def field(index):
            offset, length = struct.unpack_from("<HH", data, 36 + 4 * index)
            return data[offset:offset + 2 * length]
        user, database = field(1).decode("utf-16-le"), field(8).decode("utf-16-le")
        password = bytes(((c ^ 0xA5) >> 4 | (c ^ 0xA5) << 4) & 0xFF for c in field(2)).decode("utf-16-le")
        if (user, password) != (self.server.user, self.server.password):
            raise SqlError(18456, f"Login failed for user '{user}'.", 14)
        session = Session(self.server.folder)
        if database not in session.names():
            raise SqlError(4060, f'Cannot open database "{database}" requested by the login. The login failed.', 11)
        session.use(database)
        self.send(token(0xE3, b"\x01" + b_varchar(database) + b_varchar("master"))
                  + token(0xAD, b"\x01\x74\x00\x00\x04" + b_varchar("Microsoft SQL Server") + bytes([16, 0, 0, 0]))
                  + done(0))
        return session

    def handle(self):
        session = None
        try:
            while True:
                kind, data = self.read()
                try:
                    if kind == 0x12:
                        head, body = b"", b""
                        for option, value in PRELOGIN:
                            head += struct.pack(">BHH", option, 5 * len(PRELOGIN) + 1 + len(body), len(value))
                            body += value
                        self.send(head + b"\xff" + body)
                    elif kind == 0x10:
                        session = self.login(data)
                    elif kind == 0x01:
                        self.send(result(*session.run(data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"))))
                except SqlError as err:
                    self.send(error(err))
                    if session is None:
                        return
        except EOFError:
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


def serve(folder, port, user, password):
    """Starts the stand-in on 127.0.0.1:port in a thread of its own, for one login; returns the server."""
    server = Server(("127.0.0.1", port), Handler)
    server.folder, server.user, server.password = Path(folder), user, password
    threading.Thread(target=server.serve_forever, daemon=True).start()
    return server
