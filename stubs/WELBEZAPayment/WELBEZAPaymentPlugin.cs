// Stand-in for the WELBEZAPayment card-payment plugin and the card terminal it drives; neither can be
// had here. It keeps the day's journal in memory and approves every valid operation itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WELBEZAPayment
{
    [ComVisible(true)]
    [Guid("59556F72-2399-478E-83DA-D117C32E33BD")]
    public class WELBEZAPaymentPlugin
    {
        private const int OK = 0;
        private const int NOT_OPEN = 1;
        private const int BAD_AMOUNT = 2;
        private const int NOT_FOUND = 3;

        private class Operation
        {
            public string kind;
            public int amount;
            public int check;
            public string cashier;
            public string rrn;
            public string auth;
            public bool cancelled;
        }

        private readonly List<Operation> journal = new List<Operation>();
        private readonly Random random = new Random();
        private long lastrrn = DateTime.Now.Ticks % 1000000000000;
        private bool opened;

        public int loglevel { get; set; }
        public int protocol { get; set; }
        public int timeout { get; set; }
        public string portname { get; set; }
        public string cashier { get; set; }

        public WELBEZAPaymentPlugin()
        {
            readsettings();
        }

        private void readsettings()
        {
            portname = "COM1";
            timeout = 60;

            string file = Path.Combine(Path.GetDirectoryName(typeof(WELBEZAPaymentPlugin).Assembly.Location), "WELBEZAPayment.ini");
            if (!File.Exists(file))
                return;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length < 2)
                    continue;

                string name = pair[0].Trim().ToLowerInvariant();
                string value = pair[1].Trim();
                int number;
                if (name == "portname")
                    portname = value;
                else if (name == "timeout" && int.TryParse(value, out number))
                    timeout = number;
            }
        }

        public int open()
        {
            opened = true;
            return OK;
        }

        public int close()
        {
            opened = false;
            return OK;
        }

        // The real plugin shows its settings dialog here; the stand-in reads its settings file again.
        public int config()
        {
            readsettings();
            return OK;
        }

        public int eod()
        {
            if (!opened)
                return NOT_OPEN;

            journal.Clear();
            return OK;
        }

        private int approve(string kind, int amount, int check, ref string rrn, ref string auth)
        {
            lastrrn = (lastrrn + 1) % 1000000000000;
            rrn = lastrrn.ToString("D12");
            auth = random.Next(1000000).ToString("D6");

            journal.Add(new Operation { kind = kind, amount = amount, check = check, cashier = cashier, rrn = rrn, auth = auth });
            return OK;
        }

        public int payment(int amount, int check, ref string rrn, ref string auth)
        {
            if (!opened)
                return NOT_OPEN;
            if (amount <= 0)
                return BAD_AMOUNT;

            return approve("payment", amount, check, ref rrn, ref auth);
        }

        // auth holds the authorization code of the payment being refunded.
        public int refund(int amount, int check, ref string rrn, ref string auth)
        {
            if (!opened)
                return NOT_OPEN;
            if (amount <= 0)
                return BAD_AMOUNT;

            string code = auth;
            if (!journal.Any(op => op.kind == "payment" && !op.cancelled && op.auth == code))
                return NOT_FOUND;

            return approve("refund", amount, check, ref rrn, ref auth);
        }

        // rrn holds the RRN of the operation to cancel; its authorization code goes back in auth.
        public int cancel(int amount, int check, ref string rrn, ref string auth)
        {
            if (!opened)
                return NOT_OPEN;

            string code = rrn;
            Operation op = journal.FirstOrDefault(o => !o.cancelled && o.rrn == code);
            if (op == null)
                return NOT_FOUND;

            op.cancelled = true;
            auth = op.auth;
            return OK;
        }

        public string geterrstr(int code)
        {
            switch (code)
            {
                case OK: return "Успешно";
                case NOT_OPEN: return "Связь с терминалом не открыта";
                case BAD_AMOUNT: return "Неверная сумма";
                case NOT_FOUND: return "Операция не найдена";
                default: return "Ошибка " + code;
            }
        }

        public string getinfo(ref string name)
        {
            IEnumerable<Operation> done = journal.Where(op => !op.cancelled);
            switch (name)
            {
                case "portname": return portname;
                case "timeout": return timeout.ToString();
                case "protocol": return protocol.ToString();
                case "cashier": return cashier;
                case "loglevel": return loglevel.ToString();
                case "count": return done.Count().ToString();
                case "total": return done.Sum(op => op.kind == "refund" ? -op.amount : op.amount).ToString();
                default: return "";
            }
        }
    }
}
