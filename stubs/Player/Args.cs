// Stand-in for what the game server would send and what the pointer would pass: parses the typed command arguments,
// JSON-like values whose numbers carry their CLR type (13u16, 5i64, 1.5f32; lists [..], dictionaries {..}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Player
{
    public class Args
    {
        readonly string s;
        int i;

        Args(string s) { this.s = s; }

        /// <summary>Space-separated values: numbers with a type suffix (plain ones are int, or double with a point), "strings", bare words, true/false/null, [..] and {..}.</summary>
        public static List<object> Parse(string text)
        {
            var p = new Args(text ?? "");
            var list = new List<object>();
            p.Skip();
            while (p.i < p.s.Length)
            {
                list.Add(p.Value());
                p.Skip();
            }
            return list;
        }

        void Skip()
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',' || s[i] == ':')) i++;
        }

        object Value()
        {
            char c = s[i];
            if (c == '"') return Str();
            if (c == '[')
            {
                i++;
                var list = new List<object>();
                for (Skip(); s[i] != ']'; Skip()) list.Add(Value());
                i++;
                return list;
            }
            if (c == '{')
            {
                i++;
                var dict = new Dictionary<string, object>();
                for (Skip(); s[i] != '}'; Skip())
                {
                    string key = s[i] == '"' ? Str() : Word();
                    Skip();
                    dict[key] = Value();
                }
                i++;
                return dict;
            }
            string word = Word();
            if (word == "true") return true;
            if (word == "false") return false;
            if (word == "null") return null;
            return (word.Length > 0 && (char.IsDigit(word[0]) || word[0] == '-' && word.Length > 1)) ? Number(word) : word;
        }

        string Word()
        {
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && ",:]}".IndexOf(s[i]) < 0) i++;
            return s.Substring(start, i - start);
        }

        string Str()
        {
            var sb = new StringBuilder();
            for (i++; s[i] != '"'; i++)
            {
                if (s[i] == '\\')
                {
                    i++;
                    sb.Append(s[i] == 'n' ? '\n' : s[i] == 't' ? '\t' : s[i]);
                }
                else sb.Append(s[i]);
            }
            i++;
            return sb.ToString();
        }

        static object Number(string w)
        {
            var ci = CultureInfo.InvariantCulture;
            foreach (var suffix in new[] { "u8", "u16", "u32", "u64", "i8", "i16", "i32", "i64", "f32", "f64" })
            {
                if (!w.EndsWith(suffix)) continue;
                string n = w.Substring(0, w.Length - suffix.Length);
                switch (suffix)
                {
                    case "u8": return byte.Parse(n, ci);
                    case "u16": return ushort.Parse(n, ci);
                    case "u32": return uint.Parse(n, ci);
                    case "u64": return ulong.Parse(n, ci);
                    case "i8": return sbyte.Parse(n, ci);
                    case "i16": return short.Parse(n, ci);
                    case "i32": return int.Parse(n, ci);
                    case "i64": return long.Parse(n, ci);
                    case "f32": return float.Parse(n, ci);
                    default: return double.Parse(n, ci);
                }
            }
            if (w.Contains(".")) return double.Parse(w, ci);
            return int.TryParse(w, NumberStyles.Integer, ci, out var v) ? v : (object)long.Parse(w, ci);
        }
    }
}
