// Stand-in for Microsoft SQL Server: the T-SQL tokenizer of the engine (Engine). Comments are dropped;
// N'..' and '..' are strings, [..] and ".." are names, @x parameters, #x and Chinese words identifiers.
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Splits T-SQL text into tokens, each with its kind, its text (quotes removed, doubled quotes
    /// collapsed) and its start and end offsets, dropping whitespace and comments and closing with
    /// an End token.
    /// </summary>
    enum Tk { Word, Name, Str, Num, Param, Op, End }

    sealed class Token
    {
        public Tk Kind;
        public string Text;
        public int Pos;
        public int EndPos;
    }

    static class EngineLexer
    {
        static readonly string[] TwoCharOps = { "<>", "<=", ">=", "!=", "!<", "!>" };

        public static List<Token> Lex(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0, n = s.Length;
            while (true)
            {
                while (i < n && char.IsWhiteSpace(s[i]))
                {
                    i++;
                }
                if (i >= n)
                {
                    break;
                }
                char c = s[i];
                int start = i;
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n')
                    {
                        i++;
                    }
                    continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    continue;
                }
                Token t = new Token { Pos = start };
                if (c == '\'' || (c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'')
                {
                    i = Quoted(s, c == '\'' ? i : i + 1, '\'', out t.Text);
                    t.Kind = Tk.Str;
                }
                else if (c == '[' || c == '"')
                {
                    i = Quoted(s, i, c == '[' ? ']' : '"', out t.Text);
                    t.Kind = Tk.Name;
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.'))
                    {
                        i++;
                    }
                    if (i < n && (s[i] == 'e' || s[i] == 'E'))
                    {
                        i++;
                        if (i < n && (s[i] == '+' || s[i] == '-'))
                        {
                            i++;
                        }
                        while (i < n && char.IsDigit(s[i]))
                        {
                            i++;
                        }
                    }
                    t.Kind = Tk.Num;
                    t.Text = s.Substring(start, i - start);
                }
                else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$'))
                    {
                        i++;
                    }
                    t.Kind = c == '@' ? Tk.Param : Tk.Word;
                    t.Text = s.Substring(start, i - start);
                }
                else
                {
                    t.Kind = Tk.Op;
                    t.Text = c.ToString();
                    foreach (string op in TwoCharOps)
                    {
                        if (string.CompareOrdinal(s, i, op, 0, 2) == 0)
                        {
                            t.Text = op;
                        }
                    }
                    i += t.Text.Length;
                }
                t.EndPos = i;
                list.Add(t);
            }
            list.Add(new Token { Kind = Tk.End, Text = "", Pos = n, EndPos = n });
            return list;
        }

        static int Quoted(string s, int i, char close, out string text)
        {
            StringBuilder sb = new StringBuilder();
            for (i++; ; i++)
            {
                if (i >= s.Length)
                {
                    throw new SqlErrorException("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                }
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close)
                    {
                        i++;
                    }
                    else
                    {
                        text = sb.ToString();
                        return i + 1;
                    }
                }
                sb.Append(s[i]);
            }
        }
    }
}
