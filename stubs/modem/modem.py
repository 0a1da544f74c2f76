#!/usr/bin/env python3
"""Stand-in for a GSM USB modem with its SIM, not a real one: one process per modem.

It opens a pseudo-terminal, links it at --port (Mono lists /dev/ttyUSB*), and answers the AT
commands SimServerApp sends, keeping the SIM's balances, loan and SMS in memory. Each command is
echoed, then answered; USSD replies come as UCS2 (UTF-16BE hex, data coding scheme 72).
"""
import argparse
import os
import re
import signal
import sys
import tty

OK = "\r\nOK\r\n"


class Modem:
    def __init__(self, args):
        self.args = args
        self.balance = args.balance
        self.balance2 = args.balance2
        self.loan = args.loan
        self.unread = []
        self.pending = None

    def command(self, line):
        if line == "AT+CGSN":
            if self.args.slow_imei:
                self.args.slow_imei = False
                return ""
            return self.args.imei + "\r\n" + OK
        if line == "AT+COPS?":
            return '+COPS: 0,0,"%s"\r\n%s' % (self.args.operator, OK)
        if line.startswith("AT+CMGS="):
            return "> "
        if line == 'AT+CMGL="REC UNREAD"':
            listed = "".join('+CMGL: %d,"REC UNREAD","333",,\r\n%s\r\n' % (index + 1, text)
                             for index, text in enumerate(self.unread))
            return listed + OK
        if line == "AT+CMGD=1,4":
            self.unread = []
        if line == "AT+CUSD=2":
            self.pending = None
        ussd = re.fullmatch(r'AT\+CUSD=1,"([^"]*)",15', line)
        if ussd:
            reply = self.ussd(ussd.group(1)).encode("utf-16-be").hex().upper()
            return '%s\r\n+CUSD: 0,"%s",72\r\n' % (OK, reply)
        return OK

    def message(self, recipient, text):
        if recipient == "333" and text == "Num":
            self.unread.append("Nous avons le plaisir de vous informer que votre num?ro est le " + self.args.number)
        return "\r\n+CMGS: 1\r\n" + OK

    def ussd(self, code):
        pin = self.args.pin
        if code in ("*733#", "*101#"):
            return "Votre numero est 213" + self.args.number[1:]
        if code == "*766#":
            return "VOTRE SOLDE EST %.2f DA" % self.balance
        if code == "*632*01*%s#" % pin:
            return "Votre balance Arselli est  %.2f DZD." % self.balance
        if code == "*200*%s#" % pin:
            return ("Votre storm-credit est %.2f Dinar, votre credit Storm-Scratch est %.2f Dinar Fidélité 0 points"
                    % (self.balance, self.balance2))
        if code == "*222#":
            return "Solde %d,00DA" % self.balance
        if code.startswith(("*632*01*", "*200*")):
            return "PIN incorrect"
        transfer = re.fullmatch(r"\*(610|580|581)\*(\d+)\*(\d+)(?:\*(\d+))?#", code)
        if transfer:
            if transfer.group(4) is not None and transfer.group(4) != pin:
                return "PIN incorrect"
            self.pending = (transfer.group(1) == "581", transfer.group(2), int(transfer.group(3)))
            if self.loan:
                return "Le client dispose d'un emprunt non-remboursé de %d DA de service SABBAQLI" % self.loan
            return self.transfer()
        if code == "2" and self.pending:
            return self.transfer()
        if re.fullmatch(r"\*\d+\*\d{12,}#", code):
            if "ooredoo" in self.args.operator.lower():
                self.balance2 += self.args.card_value
            else:
                self.balance += self.args.card_value
            return "Rechargement de %d DA effectue" % self.args.card_value
        if code == "0":
            return "Fin du menu"
        return "Menu %s 1:Suite 0:Plus" % code

    def transfer(self):
        second, target, amount = self.pending
        self.pending = None
        cost = self.loan + amount + self.args.fee
        if (self.balance2 if second else self.balance) < cost:
            return "Solde insuffisant"
        if second:
            self.balance2 -= cost
        else:
            self.balance -= cost
        self.loan = 0
        return "Transfert de %d DA vers %s effectue" % (amount, target)


def serve(master, modem):
    line, text, recipient = b"", None, None
    while True:
        for byte in os.read(master, 1024):
            if text is not None:
                if byte == 26:
                    os.write(master, modem.message(recipient, text.decode("latin-1")).encode("latin-1"))
                    text = None
                else:
                    text += bytes([byte])
            elif byte in (10, 13):
                command = line.decode("latin-1").strip()
                line = b""
                if command:
                    reply = modem.command(command)
                    os.write(master, (command + "\r\n" + reply).encode("utf-8"))
                    if reply == "> ":
                        text, recipient = b"", command.split('"')[1] if '"' in command else ""
            else:
                line += bytes([byte])


def main():
    parser = argparse.ArgumentParser(description="Stand-in for a GSM USB modem on a pseudo-terminal.")
    parser.add_argument("--port", required=True, help="link to make, e.g. /dev/ttyUSB0")
    parser.add_argument("--operator", required=True, help="network name shown by AT+COPS?")
    parser.add_argument("--imei", required=True)
    parser.add_argument("--number", required=True, help="the SIM's number, 0 and 9 digits")
    parser.add_argument("--balance", type=float, default=0)
    parser.add_argument("--balance2", type=float, default=0)
    parser.add_argument("--pin", default="0000")
    parser.add_argument("--fee", type=float, default=0, help="taken with each transfer")
    parser.add_argument("--loan", type=float, default=0, help="an unpaid loan")
    parser.add_argument("--card-value", type=int, default=1000)
    parser.add_argument("--slow-imei", action="store_true", help="echo the first AT+CGSN, but answer nothing")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("modem %s on %s" % (args.number, args.port), flush=True)
    try:
        serve(master, Modem(args))
    except KeyboardInterrupt:
        pass
    finally:
        if os.path.islink(args.port):
            os.remove(args.port)


if __name__ == "__main__":
    main()
