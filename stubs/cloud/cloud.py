#!/usr/bin/env python3
# 替身（stand-in）：代替 Fendanor 的云端服务器（都不在本代码库中，也无处可得），一个进程同时当三台用：
#   apiHost          更新服务器 talvatro.php、更新 XML 与更新文件；注册服务器 fendanor_register.php（授权检查，永远拒绝）
#   mobileHost       forPhoneUpload.php：老板手机查看用的包间状态（aim=update）与已结账单（aim=addBill）
#   memberSyncServer member/*.php：各店共享的会员、会员消费与充值记录
# 请求由 ApiUtil 发出：表单 POST（或 GET），每个值逐字节 %XX 编码；key、sign 不核对。回答是 JSON，Result 为 "1" 表示成功。
# 用法：python3 stubs/cloud/cloud.py PORT [--version V] [--content TEXT] [--target V] [--files DIR] [--data FILE]
#   只监听 127.0.0.1:PORT。--version/--content/--target/--files 组成更新 XML（DIR 中的文件即更新文件，不给则文件列表为空）；
#   收到的数据存在内存里，给了 --data 时每次改动后写进 FILE（JSON），启动时读回。
import argparse
import json
import os
import threading
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit
from xml.sax.saxutils import escape, quoteattr

LOCK = threading.Lock()
STORE = {"houses": {}, "bills": {}, "members": {}, "consumes": {}, "recharges": {}}
MONEY = ("pay0", "pay1", "pay2", "pay3", "pay4", "pay5", "rechargeMoney", "rechargeReturn", "money")
TIME_FORMATS = ("%Y-%m-%d %H:%M:%S", "%Y/%m/%d %H:%M:%S", "%m/%d/%Y %H:%M:%S", "%Y-%m-%d %H:%M", "%Y/%m/%d %H:%M", "%Y-%m-%d")
NO_TIME = "0000-00-00 00:00:00"


def parse_time(text):
    """读入客户端发来的时间（yyyy-MM-dd HH:mm:ss，或 DataRow.ToString() 的区域格式），读不出为 None"""
    for fmt in TIME_FORMATS:
        try:
            return datetime.strptime(text.strip(), fmt)
        except ValueError:
            pass
    return None


def record(p, time_key):
    """一条消费或充值记录：时间统一成 yyyy-MM-dd HH:mm:ss（没有为 0000-…），金额空值为 0"""
    r = dict(p)
    t = parse_time(p.get(time_key, ""))
    r[time_key] = t.strftime("%Y-%m-%d %H:%M:%S") if t else NO_TIME
    for k in MONEY:
        if k in r and r[k].strip() == "":
            r[k] = "0"
    return r


def query(table, time_key, p):
    """按 isSelf（本店）、search（卡号或姓名）、startTime、endTime 筛选，新的在前，按 page、size 分页"""
    rows = list(STORE[table].values())
    if p.get("isSelf") == "1":
        rows = [r for r in rows if r.get("shopNum") == p.get("shopNum")]
    kw = p.get("search", "")
    if kw:
        rows = [r for r in rows if kw in r.get("cardNo", "") or kw in r.get("name", "")]
    for key, keep in (("startTime", lambda t, b: t >= b), ("endTime", lambda t, b: t <= b)):
        bound = parse_time(p.get(key, ""))
        if bound:
            rows = [r for r in rows if r[time_key] != NO_TIME and keep(parse_time(r[time_key]), bound)]
    rows.sort(key=lambda r: r[time_key], reverse=True)
    page = max(int(p.get("page") or 1), 1)
    size = int(p.get("size") or 0) or len(rows) or 1
    return {"Result": 1, "Total": len(rows), "Data": rows[(page - 1) * size:page * size]}


def act(action, p):
    """执行一个动作，返回回答（dict），未知动作返回 None"""
    shop = p.get("shopNum", "")
    if action == "fendanor_register.php":
        return {"Result": "2", "Message": "该店铺未注册，请联系软件供应商"}
    if action == "forPhoneUpload.php":
        aim, key = {"update": ("houses", "houseNum"), "addBill": ("bills", "orderId")}.get(p.get("aim"), (None, None))
        if not aim or not p.get(key):
            return {"Result": "2", "Message": "参数错误"}
        STORE[aim][shop + "/" + p[key]] = p
        return {"Result": "1"}
    if not action.startswith("member/"):
        return None
    members, card, name = STORE["members"], p.get("cardNo", ""), action[len("member/"):]
    if name in ("add.php", "mod.php"):
        if not card:
            return {"Result": "2", "Message": "卡号为空"}
        members[card] = p
        return {"Result": "1"}
    if name == "del.php":
        return {"Result": "1"} if members.pop(card, None) else {"Result": "2", "Message": "会员不存在"}
    if name == "que.php":
        return {"Result": 1, "Data": [members[card]] if card in members else []}
    if name == "down.php":
        return {"Result": 1, "Total": 1, "Data": list(members.values())}
    if name in ("addConsume.php", "addRecharge.php"):
        table, time_key = ("consumes", "consumeTime") if name == "addConsume.php" else ("recharges", "rechargeTime")
        STORE[table][shop + "/" + p.get("id", "")] = record(p, time_key)
        return {"Result": "1"}
    if name == "queConsume.php":
        return query("consumes", "consumeTime", p)
    if name == "queRecharge.php":
        return query("recharges", "rechargeTime", p)
    return None


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, code, body, ctype):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
        self.close_connection = True

    def update_xml(self, base):
        """更新 XML：版本、说明、目标版本与文件列表（ConfigService.CheckUpdate 与 UpdateForm 读它）"""
        names = sorted(n for n in os.listdir(ARGS.files) if os.path.isfile(os.path.join(ARGS.files, n))) if ARGS.files else []
        items = "".join("<item name=%s />" % quoteattr(n) for n in names)
        return ("<?xml version=\"1.0\" encoding=\"utf-8\"?><update><version>%s</version><content>%s</content><target>%s</target>"
                "<filelist path=%s>%s</filelist></update>" % (escape(ARGS.version), escape(ARGS.content), escape(ARGS.target),
                                                             quoteattr(base + "files/"), items))

    def handle_request(self, body):
        url = urlsplit(self.path)
        action = url.path.lstrip("/")
        base = "http://%s/" % self.headers.get("Host", "127.0.0.1:%d" % ARGS.port)
        if action == "talvatro.php":
            return self.send(200, (base + "update.xml").encode(), "text/plain; charset=utf-8")
        if action == "update.xml":
            # 汉字写成字符引用：Mono 的 WebClient.DownloadString 不看 charset，按 Encoding.Default（GBK）解码
            return self.send(200, self.update_xml(base).encode("ascii", "xmlcharrefreplace"), "text/xml; charset=utf-8")
        if action.startswith("files/") and ARGS.files:
            path = os.path.join(ARGS.files, os.path.basename(action))
            if os.path.isfile(path):
                with open(path, "rb") as f:
                    return self.send(200, f.read(), "application/octet-stream")
        p = dict(parse_qsl(url.query, keep_blank_values=True))
        p.update(parse_qsl(body.decode("ascii", "replace"), keep_blank_values=True))
        p.pop("key", None)
        p.pop("sign", None)
        with LOCK:
            answer = act(action, p)
            if answer is not None and ARGS.data:
                with open(ARGS.data + ".tmp", "w", encoding="utf-8") as f:
                    json.dump(STORE, f, ensure_ascii=False, indent=1)
                os.replace(ARGS.data + ".tmp", ARGS.data)
        if answer is None:
            return self.send(404, b"not found", "text/plain")
        self.send(200, json.dumps(answer, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8")

    def do_GET(self):
        self.handle_request(b"")

    def do_POST(self):
        self.handle_request(self.rfile.read(int(self.headers.get("Content-Length") or 0)))


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description="Fendanor 云端服务器的替身")
    parser.add_argument("port", type=int)
    parser.add_argument("--version", default="")
    parser.add_argument("--content", default="")
    parser.add_argument("--target", default="")
    parser.add_argument("--files")
    parser.add_argument("--data")
    ARGS = parser.parse_args()
    if ARGS.data and os.path.exists(ARGS.data):
        with open(ARGS.data, encoding="utf-8") as f:
            STORE.update(json.load(f))
    ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler).serve_forever()
