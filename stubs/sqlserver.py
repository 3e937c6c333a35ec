#!/usr/bin/env python3
"""Stand-in for SQL Server, used because SQL Server can't be had here.

It speaks SQL Server's wire protocol (TDS 7.4, no encryption) to System.Data.SqlClient on
127.0.0.1 and hands every statement on to SQLite: one database file for every connection and
catalog, holding the campaign tables, the expression store table ES_ExprInfo and the stored
procedures that DiscountPop's classes call, each written as one SQL statement.
Any login is accepted; sign-in is not rebuilt.

    python3 stubs/sqlserver.py [--port 1433] [--db FILE]
"""
import argparse
import datetime
import socketserver
import sqlite3
import struct
import threading
import uuid

# table: columns; the first column ending in _id of a table marked * is its INTEGER PRIMARY KEY.
# Column types follow the prefix: i_ and b_ integer, mny_ real, the rest text.
TABLES = {
    "customer*": "i_customer_id i_industry_id i_customer_type u_customer_name u_customer_contact u_customer_url "
                 "u_customer_address u_customer_phone u_customer_fax u_customer_email dt_customer_exported "
                 "dt_customer_modified u_customer_modified_by dt_customer_archived u_customer_comments "
                 "u_customer_username u_customer_password",
    "campaign*": "i_camp_id dt_camp_start dt_camp_end u_camp_name i_event_type_id i_camp_events_sched "
                 "b_camp_level_goal i_customer_id dt_camp_archived dt_campaign_exported dt_campaign_modified "
                 "u_campaign_modified_by b_camp_active u_camp_comments",
    "campaign_item*": "i_campitem_id i_creative_id guid_campitem_type u_campitem_name b_campitem_active "
                      "i_campitem_exposure_limit dt_campitem_start dt_campitem_end i_camp_id dt_campitem_archived "
                      "dt_campitem_exported dt_campitem_modified u_campitem_modified_by u_campitem_comments",
    "creative*": "i_creative_id i_customer_id i_creative_type_id i_creative_size_id dt_creative_received",
    "creative_property_value": "i_creative_id i_cp_id text_cpv_value",
    "page_group*": "i_pg_id u_pg_tag u_pg_description",
    "page_group_xref": "i_pg_id i_campitem_id",
    "target_group*": "i_targroup_id u_targroup_name",
    "target*": "i_target_id i_targroup_id i_target_expr_id i_target_action",
    "target_group_xref": "i_campitem_id i_targroup_id",
    "order_discount*": "i_disc_id i_campitem_id u_disc_description b_disc_expressions_used_for_display "
                       "i_disc_template i_disc_rank i_disc_limit b_disc_click_required b_disc_disjoint_cond_award "
                       "i_disc_cond_expr i_disc_cond_basis mny_disc_cond_min i_disc_qty_cond_min i_disc_award_expr "
                       "i_disc_award_max i_disc_offer_type mny_disc_offer_value b_disc_order_level_discount "
                       "u_disc_special_offer_type b_reuse_cond_as_cond b_reuse_cond_as_award "
                       "b_reuse_award_as_cond b_reuse_award_as_award",
    "order_discount_misc": "i_disc_id i_disc_cond_type i_disc_award_type",
    "order_discount_expression": "i_disc_id i_discexpr_expr",
    "ad_item*": "i_aditem_id i_campitem_id",
}

CUSTOMER = ("i_industry_id = @industry_id, u_customer_name = @cust_name, u_customer_contact = @cust_contact, "
            "u_customer_url = @cust_url, u_customer_address = @cust_address, i_customer_type = @cust_type, "
            "u_customer_phone = @cust_phone, u_customer_fax = @cust_fax, u_customer_email = @cust_email, "
            "u_customer_modified_by = @cust_modified_by, u_customer_comments = @cust_comments")
CAMPAIGN = ("dt_camp_start = @dt_camp_start, dt_camp_end = @dt_camp_end, u_camp_name = @camp_name, "
            "i_event_type_id = @event_type_id, i_camp_events_sched = @camp_events_sched, "
            "b_camp_level_goal = @camp_level_goals, i_customer_id = @customer_id, "
            "u_campaign_modified_by = @camp_modified_by, b_camp_active = @camp_active, u_camp_comments = @camp_comments")
CAMPITEM = ("dt_campitem_start = @date_start, dt_campitem_end = @date_end, u_campitem_name = @campitem_name, "
            "b_campitem_active = @campitem_active, i_campitem_exposure_limit = @exposure_limit, "
            "dt_campitem_modified = @date_modified, u_campitem_modified_by = @modified_by, "
            "u_campitem_comments = @campitem_comments")
DISCOUNT = ("i_campitem_id = @i_campitem_id, b_disc_expressions_used_for_display = @b_disc_expression_used_for_display, "
            "i_disc_template = @i_disc_template, i_disc_rank = @i_disc_rank, i_disc_limit = @i_disc_limit, "
            "b_disc_click_required = @b_disc_click_required, b_disc_disjoint_cond_award = @b_disc_disjoint_cond_award, "
            "i_disc_cond_expr = @i_disc_cond_expr, i_disc_cond_basis = @i_disc_cond_basis, "
            "i_disc_qty_cond_min = @i_disc_qty_cond_min, mny_disc_cond_min = @mny_disc_cond_min, "
            "i_disc_award_expr = @i_disc_award_expr, i_disc_award_max = @i_disc_award_max, "
            "i_disc_offer_type = @i_disc_offer_type, mny_disc_offer_value = @mny_disc_offer_value, "
            "b_disc_order_level_discount = @b_disc_order_level_discount, "
            "u_disc_special_offer_type = @u_disc_special_offer_type, u_disc_description = @u_disc_description, "
            "b_reuse_cond_as_cond = @b_reuse_cond_as_cond, b_reuse_cond_as_award = @b_reuse_cond_as_award, "
            "b_reuse_award_as_cond = @b_reuse_award_as_cond, b_reuse_award_as_award = @b_reuse_award_as_award")
MISC = "i_disc_id = @i_disc_id, i_disc_cond_type = @i_disc_cond_type, i_disc_award_type = @i_disc_award_type"


def insert(table, assignments):
    """An INSERT statement from the 'column = @param' list that the matching update uses."""
    pairs = [a.split(" = ") for a in assignments.split(", ")]
    return "insert into %s (%s) values (%s)" % (table, ", ".join(c for c, p in pairs), ", ".join(p for c, p in pairs))


# The stored procedures: an output parameter (@o_...) gets the id of the row the statement inserted.
PROCEDURES = {
    "sp_insertcustomer": insert("customer", CUSTOMER),
    "sp_updatecustomer": "update customer set " + CUSTOMER + " where i_customer_id = @cust_id",
    "sp_insertcampaign": insert("campaign", CAMPAIGN),
    "sp_updatecampaign": "update campaign set " + CAMPAIGN + " where i_camp_id = @camp_id",
    "sp_insertcampaignitem": insert("campaign_item", "i_creative_id = @creative_id, guid_campitem_type = @guid_type, "
                                    "i_camp_id = @campaign_id, " + CAMPITEM),
    "sp_updatecampaignitem": "update campaign_item set " + CAMPITEM + " where i_campitem_id = @campitem_id",
    "sp_insertpagegroup": insert("page_group_xref", "i_pg_id = @pagegroup_id, i_campitem_id = @campitem_id"),
    "sp_inserttargetgroup": insert("target_group_xref", "i_campitem_id = @campitem_id, i_targroup_id = @targroup_id"),
    "sp_insertcreative": insert("creative", "i_creative_type_id = @creative_type_id, i_creative_size_id = "
                                "@creative_size_id, i_customer_id = @customer_id, dt_creative_received = @creative_received"),
    "sp_updatecreative": "update creative set i_creative_type_id = @creative_type_id, "
                         "i_creative_size_id = @creative_size_id where i_creative_id = @creative_id",
    "sp_insertcpvalue": insert("creative_property_value", "i_creative_id = @creative_id, i_cp_id = @cp_id, "
                               "text_cpv_value = @cpv_value"),
    "sp_insertpagegroupmain": insert("page_group", "u_pg_tag = @pg_tag, u_pg_description = @pg_description"),
    "sp_inserttargetgroupmain": insert("target_group", "u_targroup_name = @u_targroup_name"),
    "sp_updatetargetgroupmain": "update target_group set u_targroup_name = @u_targroup_name "
                                "where i_targroup_id = @i_targroup_id",
    "sp_inserttargetmain": insert("target", "i_targroup_id = @i_targroup_id, i_target_expr_id = @i_target_expr_id, "
                                  "i_target_action = @i_target_action"),
    "sp_insertdiscount2": insert("order_discount", DISCOUNT),
    "sp_updatediscount2": "update order_discount set " + DISCOUNT + " where i_campitem_id = @i_campitem_id",
    "sp_insertdiscountmisc": insert("order_discount_misc", MISC),
    "sp_updatediscountmisc": "update order_discount_misc set " + MISC + " where i_disc_id = @i_disc_id",
}

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def schema():
    yield "create table if not exists ES_ExprInfo (ExprID INTEGER, Category TEXT)"
    for name, columns in TABLES.items():
        cols = []
        for c in columns.split():
            kind = "INTEGER" if c[:2] in ("i_", "b_") else "REAL" if c.startswith("mny_") else "TEXT"
            if name.endswith("*") and not cols:
                kind = "INTEGER PRIMARY KEY"
            cols.append(c + " " + kind)
        yield "create table if not exists %s (%s)" % (name.rstrip("*"), ", ".join(cols))


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack("<" + fmt, self.take(struct.calcsize(fmt)))[0]

    def text(self, chars):
        return self.take(chars * 2).decode("utf-16-le")

    def value(self):
        """TYPE_INFO and value of one RPC parameter, as a value SQLite takes."""
        kind = self.unpack("B")
        if kind in (0x26, 0x68, 0x6D, 0x6F, 0x24):  # INTN, BITN, FLTN, DATETIMEN, GUID
            self.take(1)
            raw = self.take(self.unpack("B"))
            if not raw:
                return None
            if kind == 0x26:
                return int.from_bytes(raw, "little", signed=True)
            if kind == 0x68:
                return raw[0]
            if kind == 0x6D:
                return struct.unpack("<d" if len(raw) == 8 else "<f", raw)[0]
            if kind == 0x24:
                return str(uuid.UUID(bytes_le=raw))
            days, ticks = struct.unpack("<iI", raw)
            when = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
            return when.isoformat(" ", "milliseconds")
        if kind == 0xE7:  # NVARCHAR
            self.take(2 + 5)
            size = self.unpack("H")
            return None if size == 0xFFFF else self.text(size // 2)
        if kind == 0x63:  # NTEXT
            self.take(4 + 5)
            size = self.unpack("I")
            return None if size == 0xFFFFFFFF else self.text(size // 2)
        raise ValueError("parameter type 0x%02X is not supported" % kind)


def b_varchar(s):
    return struct.pack("<B", len(s)) + s.encode("utf-16-le")


def done(token, status, command=0, count=0):
    return struct.pack("<BHHQ", token, status, command, count)


def error(message, number=50000):
    body = (struct.pack("<iBB", number, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
            + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<i", 1))
    return struct.pack("<BH", 0xAA, len(body)) + body


def results(cursor):
    """COLMETADATA and ROW tokens for a result set; integers as INTN, floats as FLTN, the rest NVARCHAR."""
    rows = cursor.fetchall()
    kinds = []
    out = struct.pack("<BH", 0x81, len(cursor.description))
    for i, column in enumerate(cursor.description):
        values = [r[i] for r in rows if r[i] is not None]
        kind = type(values[0]) if values else int
        if kind is int:
            size = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in values) else 8
            info = struct.pack("<BB", 0x26, size)
        elif kind is float:
            size, info = 8, b"\x6D\x08"
        else:
            size, info = None, struct.pack("<BH", 0xE7, 8000) + COLLATION
        kinds.append((kind, size))
        out += struct.pack("<IH", 0, 1) + info + b_varchar(column[0])
    for row in rows:
        out += b"\xD1"
        for (kind, size), v in zip(kinds, row):
            if kind in (int, float):
                out += b"\x00" if v is None else struct.pack("<B" + ("d" if kind is float else "q" if size == 8 else "i"),
                                                             size, v)
            elif v is None:
                out += b"\xFF\xFF"
            else:
                data = str(v).encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
    return out, len(rows)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, port, db):
        super().__init__(("127.0.0.1", port), Session)
        self.lock = threading.Lock()
        self.db = sqlite3.connect(db, isolation_level=None, check_same_thread=False)
        for statement in schema():
            self.db.execute(statement)


class Session(socketserver.BaseRequestHandler):
    def read_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read_message(self):
        payload = b""
        while True:
            kind, status, length = struct.unpack(">BBH", self.read_exact(8)[:4])
            payload += self.read_exact(length - 8)
            if status & 0x01:
                return kind, payload

    def send(self, payload):
        packet_id = 1
        while True:
            chunk, payload = payload[:4088], payload[4088:]
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 0 if payload else 1, len(chunk) + 8, 0, packet_id, 0)
                                 + chunk)
            packet_id = (packet_id + 1) % 256
            if not payload:
                return

    def handle(self):
        try:
            while True:
                kind, payload = self.read_message()
                if kind == 0x12:
                    self.send(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2]))
                elif kind == 0x10:
                    self.send(self.login())
                elif kind == 0x01:
                    self.send(self.batch(payload))
                elif kind == 0x03:
                    self.send(self.rpc(payload))
                else:
                    self.send(done(0xFD, 0))
        except (EOFError, ConnectionError):
            pass

    def login(self):
        ack = b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("sqlserver.py") + bytes([16, 0, 0, 0])
        size = b_varchar("4096")
        return (struct.pack("<BHBB", 0xE3, 8, 7, 5) + COLLATION + b"\x00"
                + struct.pack("<BH", 0xAD, len(ack)) + ack
                + struct.pack("<BHB", 0xE3, 1 + 2 * len(size), 4) + size + size
                + done(0xFD, 0))

    def execute(self, sql, params, token, status):
        """Runs one statement; returns its tokens, ended by a DONE of the given kind, and the inserted row id."""
        with self.server.lock:
            cursor = self.server.db.execute(sql, params)
            if cursor.description:
                tokens, count = results(cursor)
                return tokens + done(token, status, 0xC1, count), cursor.lastrowid
            return done(token, status, 0, max(cursor.rowcount, 0)), cursor.lastrowid

    def batch(self, payload):
        r = Reader(payload)
        r.take(r.unpack("I") - 4)
        sql = r.text((len(payload) - r.pos) // 2)
        try:
            return self.execute(sql, {}, 0xFD, 0x10)[0]
        except sqlite3.Error as e:
            return error(str(e)) + done(0xFD, 0x02)

    def rpc(self, payload):
        r = Reader(payload)
        r.take(r.unpack("I") - 4)
        length = r.unpack("H")
        name = "sp_executesql" if length == 0xFFFF else r.text(length)
        if length == 0xFFFF:
            r.take(2)
        r.take(2)
        params, outputs, unnamed = {}, [], []
        while r.pos < len(payload):
            ordinal = len(params) + len(unnamed)
            pname = r.text(r.unpack("B"))
            status = r.unpack("B")
            value = r.value()
            if not pname:
                unnamed.append(value)
                continue
            params[pname.lstrip("@")] = value
            if status & 0x01:
                outputs.append((ordinal, pname))
        try:
            if name == "sp_executesql":
                sql = unnamed[0]
            else:
                sql = PROCEDURES.get(name.split(".")[-1].strip("[]").lower())
                if sql is None:
                    return error("Could not find stored procedure '%s'." % name, 2812) + done(0xFE, 0x02)
            tokens, rowid = self.execute(sql, params, 0xFF, 0x11)
        except sqlite3.Error as e:
            return error(str(e)) + done(0xFE, 0x02)
        for ordinal, pname in outputs:
            tokens += (struct.pack("<BH", 0xAC, ordinal) + b_varchar(pname) + struct.pack("<BIH", 1, 0, 1)
                       + b"\x26\x04" + (struct.pack("<Bi", 4, rowid) if rowid is not None else b"\x00"))
        return tokens + done(0xFE, 0)


def main():
    parser = argparse.ArgumentParser(description="SQL Server stand-in over SQLite")
    parser.add_argument("--port", type=int, default=1433)
    parser.add_argument("--db", default="discountpop.db")
    args = parser.parse_args()
    server = Server(args.port, args.db)
    print("listening on 127.0.0.1:%d, database %s" % (args.port, args.db), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
