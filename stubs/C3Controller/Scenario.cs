// Stand-in for the C3 test controller device: reads the scenario file (format in Program.cs) that
// the stand-in plays into its Qi packet stream when a test section is started (or a capture
// switches the stream on).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace C3ControllerStandIn
{
    internal class ScenarioItem
    {
        public double TimeMs;
        public string Kind;          // qi, tx, resp, action, assert, event
        public byte[] Bytes;         // packet bytes as sent (checksum included)
        public double DurationMs;
        public int Preamble;
        public bool BadChecksum;
        public int MsgType;          // assert / event: TeldeVio.MsgType code
        public int Action;           // action / assert: TeldeVio.TestAction code
        public int Status;           // action / assert: TeldeVio.TestStatus code
        public int Value;            // assert / event: the 16-bit value
    }

    internal class Scenario
    {
        public string FwVersion = "3.1.0";
        public string FpgaVersion = "2.4.0";
        public string Serial = "201";
        public string Idn = "C3 controller stand-in";
        public List<float> Temps = new List<float> { 25.0f, 25.0f };
        public int SomRev = 1, BaseRev = 1, EloadRev = 1, NoiseRev = 1;
        public int MfgYear = 2025, MfgMonth = 3, MfgLocation = 0;
        public DateTime CalDate = new DateTime(2026, 6, 1);
        public DateTime CalDue = new DateTime(2027, 6, 1);
        public string CalName = "stand-in";
        // Raw 12-bit levels; with the program's default ADC calibration coil 2038 / 2051 read 0 V / 0 A,
        // rectified voltage 1482 reads 5.0 V (0.2966 per mV) and rectified current 808 reads 0.25 A.
        public int CoilVMid = 2038, CoilVAmp = 1500, CoilIMid = 2051, CoilIAmp = 600;
        public int RectV = 1482, RectI = 808;
        public double AdcFreqHz = 1000;
        public List<ScenarioItem> Items = new List<ScenarioItem>();
        /// <summary>Register values the device has at power-on and after SYSTEM_RESET.</summary>
        public Dictionary<ushort, uint> PowerOnRegs = new Dictionary<ushort, uint>();
        /// <summary>Code tables (TestAction, TestStatus, MsgType): name -> value.</summary>
        public Dictionary<string, Dictionary<string, int>> Codes = new Dictionary<string, Dictionary<string, int>>();

        public Scenario()
        {
            string codes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "codes.txt");
            if (File.Exists(codes))
            {
                string[] lines = File.ReadAllLines(codes);
                for (int n = 0; n < lines.Length; n++)
                {
                    string line = lines[n];
                    int hash = line.IndexOf('#');
                    string[] tok = (hash >= 0 ? line.Substring(0, hash) : line).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tok.Length == 0)
                        continue;
                    if (tok.Length != 3)
                        throw new FormatException(codes + ":" + (n + 1) + ": expected <Table> <Name> <value>");
                    AddCode(tok[0], tok[1], tok[2]);
                }
            }
        }

        private void AddCode(string table, string name, string value)
        {
            if (!Codes.ContainsKey(table))
                Codes[table] = new Dictionary<string, int>();
            Codes[table][name] = ParseInt(value);
        }

        private static int ParseInt(string s)
        {
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>A number, or a name of the code table (case kept).</summary>
        private int Code(string table, string token)
        {
            if (char.IsDigit(token[0]))
                return ParseInt(token);
            if (Codes.TryGetValue(table, out Dictionary<string, int> t) && t.TryGetValue(token, out int v))
                return v;
            throw new FormatException("unknown " + table + " name '" + token + "' (add it to codes.txt or write the number)");
        }

        private bool TryCode(string table, string name, out int value)
        {
            value = 0;
            return Codes.TryGetValue(table, out Dictionary<string, int> t) && t.TryGetValue(name, out value);
        }

        public static Scenario Load(string path)
        {
            Scenario sc = new Scenario();
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n];
                int hash = line.IndexOf('#');
                if (hash >= 0)
                    line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                try
                {
                    sc.ParseLine(line, n + 1);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    throw new FormatException(path + ":" + (n + 1) + ": " + ex.Message + " in '" + line + "'");
                }
            }
            // Stable order by time: items with the same time keep their file order.
            sc.Items = sc.Items.Select((it, i) => new { it, i }).OrderBy(x => x.it.TimeMs).ThenBy(x => x.i).Select(x => x.it).ToList();
            return sc;
        }

        private static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static string Rest(string line, int words)
        {
            // The text after the first 'words' whitespace-separated words, spacing kept.
            int i = 0;
            for (int w = 0; w < words; w++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
            }
            return line.Substring(i).Trim();
        }

        private void ParseLine(string line, int lineNo)
        {
            string[] tok = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string key = tok[0].ToLowerInvariant();
            if (!key.StartsWith("t="))
            {
                ParseHeader(key, tok, line);
                return;
            }

            double t = Num(tok[0].Substring(2));
            double every = 0;
            int count = 1;
            // every= and count= may stand anywhere; the first other word is the item kind.
            List<string> words = new List<string>();
            for (int i = 1; i < tok.Length; i++)
            {
                string lw = tok[i].ToLowerInvariant();
                if (lw.StartsWith("every=")) every = Num(tok[i].Substring(6));
                else if (lw.StartsWith("count=")) count = int.Parse(tok[i].Substring(6), CultureInfo.InvariantCulture);
                else words.Add(tok[i]);
            }
            if (words.Count == 0)
                throw new FormatException("missing item kind");
            string kind = words[0].ToLowerInvariant();
            List<string> rest = new List<string>();
            double dur = -1;
            int pre = -1;
            bool badcs = false;
            string optValue = null, optAction = null, optStatus = null;
            for (int i = 1; i < words.Count; i++)
            {
                string w = words[i];
                string lw = w.ToLowerInvariant();
                if (lw.StartsWith("dur=") && kind != "assert" && kind != "action") dur = Num(w.Substring(4));
                else if (lw.StartsWith("value=") && (kind == "assert" || kind == "event")) optValue = w.Substring(6);
                else if (lw.StartsWith("action=") && kind == "assert") optAction = w.Substring(7);
                else if (lw.StartsWith("status=") && (kind == "assert" || kind == "action")) optStatus = w.Substring(7);
                else if (lw.StartsWith("pre=") && (kind == "qi" || kind == "tx")) pre = int.Parse(w.Substring(4), CultureInfo.InvariantCulture);
                else if (lw == "badcs" && (kind == "qi" || kind == "tx")) badcs = true;
                else rest.Add(w);
            }
            if (count < 1 || count > 100000 || every < 0)
                throw new FormatException("bad every/count");

            ScenarioItem proto = new ScenarioItem { Kind = kind };
            switch (kind)
            {
                case "qi":
                case "tx":
                case "resp":
                    if (rest.Count == 0)
                        throw new FormatException("no packet bytes");
                    List<byte> bytes = rest.Select(h => byte.Parse(h.StartsWith("0x") || h.StartsWith("0X") ? h.Substring(2) : h, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToList();
                    if (kind != "resp")
                    {
                        byte cs = 0;
                        foreach (byte b in bytes) cs ^= b;
                        if (badcs) cs ^= 0xFF;
                        bytes.Add(cs);
                    }
                    else if (bytes.Count != 1)
                        throw new FormatException("resp takes one byte");
                    if (bytes.Count > 255 || string.Concat(bytes.Select(b => b == 0xFF ? "F" : ".")).Contains(new string('F', 12)))
                        throw new FormatException("a packet may not hold twelve 0xFF bytes in a row (the record marker) nor more than 255 bytes");
                    proto.Bytes = bytes.ToArray();
                    proto.BadChecksum = badcs;
                    bool ask = kind == "qi";
                    proto.Preamble = pre >= 0 ? pre : (kind == "qi" ? 11 : kind == "tx" ? 4 : 0);
                    // The time runs from the header's first bit (after the preamble) to the checksum's last.
                    int bits = kind == "resp" ? 8 : 11 * bytes.Count;
                    proto.DurationMs = dur >= 0 ? dur : bits * (ask ? 0.5 : 2.0);
                    break;
                case "action":
                    // The name is looked up as a TestAction and as a TestStatus; the status
                    // defaults to TEST_RUNNING when the name is no TestStatus.
                    if (rest.Count != 1)
                        throw new FormatException("action takes one name");
                    bool isAction, isStatus;
                    if (char.IsDigit(rest[0][0]))
                    {
                        proto.Action = ParseInt(rest[0]);   // a number is a TestAction code
                        isAction = true;
                        isStatus = false;
                    }
                    else
                    {
                        isAction = TryCode("TestAction", rest[0], out proto.Action);
                        isStatus = TryCode("TestStatus", rest[0], out proto.Status);
                    }
                    if (!isAction && !isStatus)
                        throw new FormatException("unknown TestAction / TestStatus name '" + rest[0] + "'");
                    if (optStatus != null) proto.Status = Code("TestStatus", optStatus);
                    else if (!isStatus) proto.Status = Code("TestStatus", "TEST_RUNNING");
                    break;
                case "assert":
                case "event":
                    if (rest.Count != 1)
                        throw new FormatException(kind + " takes one MsgType name or number");
                    proto.MsgType = Code("MsgType", rest[0]);
                    proto.Value = optValue == null ? 0 : ParseInt(optValue);
                    if (kind == "assert")
                    {
                        proto.Action = optAction == null ? 0 : Code("TestAction", optAction);
                        proto.Status = Code("TestStatus", optStatus ?? "TEST_RUNNING");
                    }
                    if (proto.MsgType < 0 || proto.MsgType > 0xFFFF || proto.Value < 0 || proto.Value > 0xFFFF || proto.Action < 0 || proto.Action > 0xFFFF || proto.Status < 0 || proto.Status > 0xFFFF)
                        throw new FormatException("codes and values are 16 bits");
                    proto.DurationMs = dur >= 0 ? dur : 0;
                    break;
                default:
                    throw new FormatException("unknown item kind '" + kind + "'");
            }
            for (int r = 0; r < count; r++)
            {
                Items.Add(new ScenarioItem
                {
                    TimeMs = t + r * every,
                    Kind = proto.Kind,
                    Bytes = proto.Bytes,
                    DurationMs = proto.DurationMs,
                    Preamble = proto.Preamble,
                    BadChecksum = proto.BadChecksum,
                    MsgType = proto.MsgType,
                    Action = proto.Action,
                    Status = proto.Status,
                    Value = proto.Value,
                });
            }
        }

        private void ParseHeader(string key, string[] tok, string line)
        {
            switch (key)
            {
                case "version":
                    foreach (string w in tok.Skip(1))
                    {
                        if (w.StartsWith("FW=", StringComparison.OrdinalIgnoreCase)) FwVersion = w.Substring(3);
                        else if (w.StartsWith("FPGA=", StringComparison.OrdinalIgnoreCase)) FpgaVersion = w.Substring(5);
                        else throw new FormatException("version takes FW= and FPGA=");
                    }
                    break;
                case "reg":
                    if (tok.Length != 3) throw new FormatException("reg takes <register> <value>");
                    PowerOnRegs[checked((ushort)ParseInt(tok[1]))] = checked((uint)ParseInt(tok[2]));
                    break;
                case "code":
                    if (tok.Length != 4) throw new FormatException("code takes <Table> <Name> <value>");
                    AddCode(tok[1], tok[2], tok[3]);
                    break;
                case "serial":
                    Serial = tok[1];
                    break;
                case "idn":
                    Idn = Rest(line, 1);
                    break;
                case "temps":
                    Temps = tok.Skip(1).Select(s => (float)Num(s)).ToList();
                    if (Temps.Count == 0 || Temps.Count > 16)
                        throw new FormatException("temps takes 1 to 16 values");
                    break;
                case "boards":
                    foreach (string w in tok.Skip(1))
                    {
                        string[] kv = w.Split('=');
                        int v = int.Parse(kv[1], CultureInfo.InvariantCulture);
                        switch (kv[0].ToUpperInvariant())
                        {
                            case "SOM": SomRev = v; break;
                            case "BASE": BaseRev = v; break;
                            case "ELOAD": EloadRev = v; break;
                            case "NOISE": NoiseRev = v; break;
                            default: throw new FormatException("boards takes SOM= BASE= ELOAD= NOISE=");
                        }
                    }
                    break;
                case "mfg":
                    {
                        string[] ym = tok[1].Split('-');
                        MfgYear = int.Parse(ym[0], CultureInfo.InvariantCulture);
                        MfgMonth = int.Parse(ym[1], CultureInfo.InvariantCulture);
                        if (MfgMonth < 1 || MfgMonth > 12) throw new FormatException("bad month");
                        if (tok.Length > 2) MfgLocation = int.Parse(tok[2], CultureInfo.InvariantCulture);
                    }
                    break;
                case "cal":
                    CalDate = DateTime.ParseExact(tok[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    for (int i = 2; i < tok.Length; i++)
                    {
                        if (tok[i] == "due") CalDue = DateTime.ParseExact(tok[++i], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        else if (tok[i] == "name") { CalName = string.Join(" ", tok.Skip(i + 1)); break; }
                        else throw new FormatException("cal takes <date> [due <date>] [name <text>]");
                    }
                    break;
                case "adc":
                    foreach (string w in tok.Skip(1))
                    {
                        string[] kv = w.Split('=');
                        string[] ma = kv[1].Split(':');
                        int mid = int.Parse(ma[0], CultureInfo.InvariantCulture);
                        int amp = ma.Length > 1 ? int.Parse(ma[1], CultureInfo.InvariantCulture) : 0;
                        switch (kv[0].ToLowerInvariant())
                        {
                            case "coilv": CoilVMid = mid; CoilVAmp = amp; break;
                            case "coili": CoilIMid = mid; CoilIAmp = amp; break;
                            case "rectv": RectV = mid; break;
                            case "recti": RectI = mid; break;
                            case "freq": AdcFreqHz = Num(kv[1]); break;
                            default: throw new FormatException("adc takes coilV= coilI= rectV= rectI= freq=");
                        }
                    }
                    break;
                default:
                    throw new FormatException("unknown line '" + key + "'");
            }
        }
    }
}
