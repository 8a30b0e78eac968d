// Stand-in for Microsoft SQL Server: parses the T-SQL the application sends, one statement at a time (no `;`
// needed), and writes each as SQLite SQL. `+` becomes tsql_add (concatenation or addition by the operands'
// runtime types), text comparisons use the case-insensitive NOCASE collation, CONVERT/LEN/REPLICATE map onto
// functions of the engine (Engine.cs), values written to typed columns go through tsql_convert.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Parses the lexer's tokens by recursive descent into Node trees whose Sql holds SQLite text,
    /// one statement per Statement call, with AtEnd skipping semicolons. The columns callback gives
    /// a table's declared columns so that values stored into typed columns are wrapped in
    /// tsql_convert. Expressions come back as Ex values carrying a known type and whether they are
    /// a bare column, which chooses between a NOCASE comparison and tsql_cmp.
    /// </summary>
    sealed class ColDef
    {
        public string Name;
        public string Decl;
        public Column Type;
    }

    /// <summary>A select-list entry: a star, or one column with its name ("" unnamed, null as SQLite names it) and its type when known.</summary>
    sealed class Item
    {
        public bool Star;
        public string Name;
        public Column Type;
    }

    sealed class Node
    {
        public string Kind;   // query, exec, ddl, into, if, block, func
        public string Sql;
        public List<Item> Items;
        public string Target, Identity, Params;
        public Node Then, Else;
        public List<Node> Body;
    }

    sealed class Ex
    {
        public string Sql;
        public Column Type;
        public bool IsColumn;

        public Ex(string sql, Column type = null, bool isColumn = false)
        {
            Sql = sql;
            Type = type;
            IsColumn = isColumn;
        }

        public override string ToString() => Sql;
    }

    sealed class EngineTranslator
    {
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "END", "ELSE", "DECLARE", "SET", "CREATE",
            "WITH", "RETURN", "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "INTO", "AS", "ON", "JOIN",
            "INNER", "LEFT", "RIGHT", "OUTER", "AND", "OR", "NOT", "IN", "IS", "LIKE", "BETWEEN", "CASE",
            "WHEN", "THEN", "VALUES", "NULL", "TOP", "ALL", "BY", "ASC", "DESC", "EXISTS", "DEFAULT"
        };
        static readonly string[] Comparisons = { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>" };
        static readonly Column IntType = new Column { Type = SqlType.Int };

        readonly string src;
        readonly List<Token> t;
        readonly Func<string, List<ColDef>> columns;
        int p;

        /// <summary>Types of the named select-list entries at any depth, for columns that reach a result through * of a derived table.</summary>
        public readonly Dictionary<string, Column> Typed = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);

        public EngineTranslator(string source, Func<string, List<ColDef>> columns)
        {
            src = source;
            t = EngineLexer.Lex(source);
            this.columns = columns;
        }

        public bool AtEnd
        {
            get
            {
                while (AcceptOp(";"))
                {
                }
                return t[p].Kind == Tk.End;
            }
        }

        Token Cur => t[p];

        Token At(int k) => t[Math.Min(p + k, t.Count - 1)];

        bool Is(string word, int k = 0) => At(k).Kind == Tk.Word && string.Equals(At(k).Text, word, StringComparison.OrdinalIgnoreCase);

        bool IsOp(string op, int k = 0) => At(k).Kind == Tk.Op && At(k).Text == op;

        bool IsIdent(int k = 0) => At(k).Kind == Tk.Name || At(k).Kind == Tk.Word && !Reserved.Contains(At(k).Text);

        bool Accept(string word)
        {
            if (!Is(word))
            {
                return false;
            }
            p++;
            return true;
        }

        bool AcceptOp(string op)
        {
            if (!IsOp(op))
            {
                return false;
            }
            p++;
            return true;
        }

        void Expect(string word)
        {
            if (!Accept(word))
            {
                throw Error();
            }
        }

        void ExpectOp(string op)
        {
            if (!AcceptOp(op))
            {
                throw Error();
            }
        }

        SqlErrorException Error() => new SqlErrorException(Cur.Kind == Tk.End ? "Incorrect syntax near the end of the batch."
            : "Incorrect syntax near '" + Cur.Text + "'.", 102);

        string Ident()
        {
            if (!IsIdent())
            {
                throw Error();
            }
            return t[p++].Text;
        }

        internal static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

        static T Nth<T>(List<T> list, int i) where T : class => list != null && i < list.Count ? list[i] : null;

        /// <summary>Wraps a value written to a typed column so that T-SQL's implicit conversion applies ('' into datetime is 1900-01-01).</summary>
        static string ConvertFor(ColDef c, string sql) => c == null || c.Type.Type == SqlType.NVarChar ? sql
            : "tsql_convert(" + Lit(c.Decl) + ", " + sql + ")";

        #region Statements

        /// <summary>
        /// Only SELECT, INSERT, UPDATE, DELETE, IF, BEGIN...END and CREATE are read here; DECLARE,
        /// SET, WHILE and other statements that SQL Server runs fail with syntax error 102.
        /// </summary>
        public Node Statement()
        {
            if (AtEnd)
            {
                throw Error();
            }
            if (Is("SELECT"))
            {
                Node n = new Node { Kind = "query", Items = new List<Item>() };
                n.Sql = Select(n, null);
                if (n.Target != null)
                {
                    n.Kind = "into";
                }
                return n;
            }
            if (Accept("INSERT"))
            {
                return Insert();
            }
            if (Accept("UPDATE"))
            {
                return Update();
            }
            if (Accept("DELETE"))
            {
                Accept("FROM");
                string sql = "DELETE FROM " + Q(TableName());
                return new Node { Kind = "exec", Sql = Accept("WHERE") ? sql + " WHERE " + Expr() : sql };
            }
            if (Accept("IF"))
            {
                Node n = new Node { Kind = "if", Sql = Expr().Sql, Then = Statement() };
                n.Else = Accept("ELSE") ? Statement() : null;
                return n;
            }
            if (Accept("BEGIN"))
            {
                Node block = new Node { Kind = "block", Body = new List<Node>() };
                while (!Accept("END"))
                {
                    block.Body.Add(Statement());
                }
                return block;
            }
            if (Accept("CREATE"))
            {
                return Create();
            }
            throw Error();
        }

        Node Insert()
        {
            Accept("INTO");
            string table = TableName();
            List<ColDef> defs = columns(table);
            List<string> names = null;
            if (IsOp("(") && !Is("SELECT", 1))
            {
                p++;
                names = new List<string>();
                do
                {
                    names.Add(Ident());
                }
                while (AcceptOp(","));
                ExpectOp(")");
            }
            else if (defs != null)
            {
                names = defs.Select(d => d.Name).ToList();
            }
            List<ColDef> targets = names?.Select(n => defs?.Find(d => string.Equals(d.Name, n, StringComparison.OrdinalIgnoreCase))).ToList();
            string sql = "INSERT INTO " + Q(table) + (names == null ? " " : " (" + string.Join(", ", names.Select(Q)) + ") ");
            if (Accept("VALUES"))
            {
                List<string> rows = new List<string>();
                do
                {
                    ExpectOp("(");
                    List<string> values = new List<string>();
                    do
                    {
                        values.Add(ConvertFor(Nth(targets, values.Count), Expr().Sql));
                    }
                    while (AcceptOp(","));
                    ExpectOp(")");
                    rows.Add("(" + string.Join(", ", values) + ")");
                }
                while (AcceptOp(","));
                return new Node { Kind = "exec", Sql = sql + "VALUES " + string.Join(", ", rows) };
            }
            bool paren = AcceptOp("(");
            sql += Select(null, targets);
            if (paren)
            {
                ExpectOp(")");
            }
            return new Node { Kind = "exec", Sql = sql };
        }

        Node Update()
        {
            string table = TableName();
            List<ColDef> defs = columns(table);
            Expect("SET");
            List<string> sets = new List<string>();
            do
            {
                string col = Ident();
                while (AcceptOp("."))
                {
                    col = Ident();
                }
                ExpectOp("=");
                sets.Add(Q(col) + " = " + ConvertFor(defs?.Find(d => string.Equals(d.Name, col, StringComparison.OrdinalIgnoreCase)), Expr().Sql));
            }
            while (AcceptOp(","));
            string sql = "UPDATE " + Q(table) + " SET " + string.Join(", ", sets);
            if (Accept("FROM"))
            {
                sql += " FROM " + From();
            }
            return new Node { Kind = "exec", Sql = Accept("WHERE") ? sql + " WHERE " + Expr() : sql };
        }

        Node Create()
        {
            if (Accept("TABLE"))
            {
                return CreateTable();
            }
            if (Accept("FUNCTION"))
            {
                string name = TableName();
                ExpectOp("(");
                List<string> ps = new List<string>();
                while (Cur.Kind == Tk.Param)
                {
                    string param = t[p++].Text;
                    Accept("AS");
                    ps.Add(param + " " + TypeName());
                    AcceptOp(",");
                }
                ExpectOp(")");
                Expect("RETURNS");
                // The RETURNS type is read and dropped, so the result is not converted to it as
                // SQL Server does, and the body must be exactly BEGIN RETURN expression END, where
                // SQL Server allows statements before RETURN.
                TypeName();
                Accept("AS");
                Expect("BEGIN");
                Expect("RETURN");
                int start = Cur.Pos;
                Expr();
                Node n = new Node { Kind = "func", Target = name, Params = string.Join(";", ps), Sql = src.Substring(start, t[p - 1].EndPos - start) };
                Expect("END");
                return n;
            }
            throw Error();
        }

        Node CreateTable()
        {
            string table = TableName();
            ExpectOp("(");
            List<string> defs = new List<string>();
            do
            {
                if (Accept("PRIMARY"))
                {
                    Expect("KEY");
                    defs.Add("PRIMARY KEY (" + KeyColumns() + ")");
                    continue;
                }
                string name = Ident(), type = TypeName(), tail = "";
                ColDef col = new ColDef { Decl = type, Type = Engine.ParseType(type) };
                // Only NOT NULL, NULL, DEFAULT and PRIMARY KEY are read after a column's type; an
                // IDENTITY property, a CONSTRAINT name, UNIQUE, CHECK or a foreign key, all
                // accepted by SQL Server, end the loop and then fail at the expected comma or
                // parenthesis.
                while (true)
                {
                    if (Is("NOT") && Is("NULL", 1))
                    {
                        p += 2;
                        tail += " NOT NULL";
                    }
                    else if (Accept("DEFAULT"))
                    {
                        tail += " DEFAULT (" + ConvertFor(col, Unary().Sql) + ")";
                    }
                    else if (Accept("PRIMARY"))
                    {
                        Expect("KEY");
                        tail += " PRIMARY KEY";
                    }
                    else if (!Accept("NULL"))
                    {
                        break;
                    }
                }
                bool text = col.Type.Type == SqlType.NVarChar;
                // NOCASE folds only ASCII letters, so non-ASCII letters still compare by case,
                // unlike SQL Server's case-insensitive collations.
                defs.Add(Q(name) + " " + type.Replace("(MAX)", "") + (text ? " COLLATE NOCASE" : "") + tail);
            }
            while (AcceptOp(","));
            ExpectOp(")");
            return new Node { Kind = "ddl", Sql = "CREATE TABLE " + Q(table) + " (" + string.Join(", ", defs) + ")" };
        }

        void SkipParens()
        {
            while (!AcceptOp(")"))
            {
                if (Cur.Kind == Tk.End)
                {
                    throw Error();
                }
                p++;
            }
        }

        string KeyColumns()
        {
            ExpectOp("(");
            List<string> list = new List<string>();
            do
            {
                string c = Q(Ident());
                list.Add(Accept("DESC") ? c + " DESC" : c);
                Accept("ASC");
            }
            while (AcceptOp(","));
            ExpectOp(")");
            return string.Join(", ", list);
        }

        string TypeName()
        {
            string s = Ident();
            if (AcceptOp("("))
            {
                s += "(" + t[p++].Text + (AcceptOp(",") ? "," + t[p++].Text : "") + ")";
                ExpectOp(")");
            }
            return s.ToUpperInvariant();
        }

        string TableName()
        {
            // Only the last part of a dotted name is kept, so dbo.T and x.y.T name one table,
            // while SQL Server resolves the database and schema parts.
            string name = Ident();
            while (AcceptOp("."))
            {
                if (!IsOp("."))
                {
                    name = Ident();
                }
            }
            return name;
        }

        #endregion

        #region SELECT

        /// <summary>SELECT ... [UNION ...] [ORDER BY]; into (the outer statement only) gets the first select list, INTO table and IDENTITY column.</summary>
        string Select(Node into, List<ColDef> targets)
        {
            StringBuilder sb = new StringBuilder();
            string limit = null;
            for (bool first = true; ; first = false)
            {
                Expect("SELECT");
                sb.Append("SELECT ");
                Accept("ALL");
                if (Accept("TOP"))
                {
                    // The limit from any branch (the last TOP read wins) caps the whole combined
                    // result after ORDER BY, whereas a SQL Server TOP limits only its own SELECT.
                    limit = Unary().Sql;
                }
                List<string> list = new List<string>();
                do
                {
                    string item = SelectItem(first ? into : null, Nth(targets, list.Count));
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                while (AcceptOp(","));
                sb.Append(string.Join(", ", list));
                if (into != null && first && Accept("INTO"))
                {
                    into.Target = TableName();
                }
                if (Accept("FROM"))
                {
                    sb.Append(" FROM ").Append(From());
                }
                if (Accept("WHERE"))
                {
                    sb.Append(" WHERE ").Append(Expr());
                }
                if (Accept("GROUP"))
                {
                    Expect("BY");
                    sb.Append(" GROUP BY ").Append(ExprList());
                }
                // HAVING is not read after GROUP BY, so a query that SQL Server accepts with
                // HAVING ends in a syntax error here.
                if (!Accept("UNION"))
                {
                    break;
                }
                sb.Append(Accept("ALL") ? " UNION ALL " : " UNION ");
            }
            if (Accept("ORDER"))
            {
                sb.Append(OrderBy());
            }
            return limit == null ? sb.ToString() : sb.Append(" LIMIT ").Append(limit).ToString();
        }

        /// <summary>The keys after ORDER, as " ORDER BY ...".</summary>
        string OrderBy()
        {
            Expect("BY");
            List<string> keys = new List<string>();
            do
            {
                string key = Expr().Sql;
                keys.Add(Accept("DESC") ? key + " DESC" : key);
                Accept("ASC");
            }
            while (AcceptOp(","));
            return " ORDER BY " + string.Join(", ", keys);
        }

        string SelectItem(Node into, ColDef target)
        {
            List<Item> items = into?.Items;
            if (IsOp("*") || IsIdent() && IsOp(".", 1) && IsOp("*", 2))
            {
                string star = IsOp("*") ? "*" : Q(Cur.Text) + ".*";
                p += IsOp("*") ? 1 : 3;
                items?.Add(new Item { Star = true });
                return star;
            }
            if (into != null && Is("IDENTITY") && IsOp("(", 1))
            {
                SkipParens();
                Accept("AS");
                into.Identity = t[p++].Text;
                return null;
            }
            // SQL Server reads SELECT name = expr as a column alias, while here it parses as a
            // comparison and yields its true or false result with no name.
            Ex e = Expr();
            string alias = Accept("AS") || Cur.Kind == Tk.Str || IsIdent() ? t[p++].Text : null;
            items?.Add(new Item { Name = alias ?? (e.IsColumn ? null : ""), Type = e.Type });
            if (alias != null && e.Type != null)
            {
                Typed[alias] = e.Type;
            }
            string sql = ConvertFor(target, e.Sql);
            return alias == null ? sql : sql + " AS " + Q(alias);
        }

        string From()
        {
            StringBuilder sb = new StringBuilder(Source());
            while (true)
            {
                string join;
                if (AcceptOp(","))
                {
                    join = ",";
                }
                else if (Accept("JOIN") || Accept("INNER"))
                {
                    join = " JOIN";
                }
                else if (Is("LEFT") || Is("RIGHT"))
                {
                    join = " " + t[p++].Text.ToUpperInvariant() + " JOIN";
                    Accept("OUTER");
                }
                else
                {
                    return sb.ToString();
                }
                Accept("JOIN");
                sb.Append(join).Append(' ').Append(Source());
                if (Accept("ON"))
                {
                    sb.Append(" ON ").Append(Expr());
                }
            }
        }

        string Source()
        {
            string s;
            if (AcceptOp("("))
            {
                s = "(" + (Is("SELECT") ? Select(null, null) : From()) + ")";
                ExpectOp(")");
            }
            else
            {
                s = Q(TableName());
            }
            if (Accept("AS") || IsIdent())
            {
                s += " AS " + Q(Ident());
            }
            return s;
        }

        #endregion

        #region Expressions

        /// <summary>The body of a scalar function, as SQLite SQL.</summary>
        public string Scalar() => Expr().Sql;

        Ex Expr() => Binary(0);

        string ExprList()
        {
            List<string> list = new List<string>();
            do
            {
                list.Add(Expr().Sql);
            }
            while (AcceptOp(","));
            return string.Join(", ", list);
        }

        // Precedence: OR 1, AND 2, NOT 3, comparisons 4, + - 5, * / % 6.
        Ex Binary(int min)
        {
            Ex l = Unary();
            while (true)
            {
                if (min <= 1 && Accept("OR"))
                {
                    l = new Ex("(" + l + " OR " + Binary(2) + ")");
                }
                else if (min <= 2 && Accept("AND"))
                {
                    l = new Ex("(" + l + " AND " + Binary(3) + ")");
                }
                else if (min <= 4 && Predicate(ref l))
                {
                }
                else if (min <= 5 && (IsOp("+") || IsOp("-")))
                {
                    string op = t[p++].Text;
                    Ex r = Binary(6);
                    // SQL Server picks concatenation or addition from the operands' declared types
                    // and data-type precedence when the query is compiled, not from the values at
                    // run time.
                    l = op == "+" ? new Ex("tsql_add(" + l + ", " + r + ")") : new Ex("(" + l + " " + op + " " + r + ")");
                }
                else if (min <= 6 && (IsOp("*") || IsOp("/") || IsOp("%")))
                {
                    string op = t[p++].Text;
                    l = new Ex("(" + l + " " + op + " " + Binary(7) + ")");
                }
                else
                {
                    return l;
                }
            }
        }

        bool Predicate(ref Ex l)
        {
            bool not = Is("NOT") && (Is("IN", 1) || Is("LIKE", 1) || Is("BETWEEN", 1));
            p += not ? 1 : 0;
            string n = not ? "NOT " : "";
            if (Accept("IN"))
            {
                ExpectOp("(");
                string list = Is("SELECT") ? Select(null, null) : ExprList();
                ExpectOp(")");
                l = new Ex("(" + l + " COLLATE NOCASE " + n + "IN (" + list + "))");
            }
            else if (Accept("LIKE"))
            {
                Ex r = Binary(5);
                // SQLite's LIKE knows only % and _, so T-SQL patterns with [...] character ranges
                // match differently, and an ESCAPE clause is not read.
                l = new Ex("(" + l + " " + n + "LIKE " + r + ")");
            }
            else if (Accept("BETWEEN"))
            {
                Ex lo = Binary(5);
                Expect("AND");
                l = new Ex("(" + l + " " + n + "BETWEEN " + lo + " AND " + Binary(5) + ")");
            }
            else if (not)
            {
                throw Error();
            }
            else if (Accept("IS"))
            {
                bool isNot = Accept("NOT");
                Expect("NULL");
                l = new Ex("(" + l + (isNot ? " IS NOT NULL)" : " IS NULL)"));
            }
            else if (Cur.Kind == Tk.Op && Comparisons.Contains(Cur.Text))
            {
                string op = t[p++].Text;
                op = op == "!=" ? "<>" : op == "!<" ? ">=" : op == "!>" ? "<=" : op;
                Ex r = Binary(5);
                // A column lends its type (affinity) to the other side; otherwise tsql_cmp converts as T-SQL does.
                l = new Ex(l.IsColumn || r.IsColumn ? "(" + l + " " + op + " " + r + " COLLATE NOCASE)" : "(tsql_cmp(" + l + ", " + r + ") " + op + " 0)");
            }
            else
            {
                return false;
            }
            return true;
        }

        Ex Unary()
        {
            if (Accept("NOT"))
            {
                return new Ex("(NOT " + Binary(3) + ")");
            }
            if (AcceptOp("-"))
            {
                return new Ex("(-" + Binary(7) + ")");
            }
            if (AcceptOp("+"))
            {
                return Binary(7);
            }
            return Primary();
        }

        Ex Primary()
        {
            Token x = Cur;
            if (x.Kind == Tk.Num || x.Kind == Tk.Param)
            {
                p++;
                return new Ex(x.Text);
            }
            if (x.Kind == Tk.Str)
            {
                p++;
                return new Ex(Lit(x.Text));
            }
            if (AcceptOp("("))
            {
                Ex e;
                if (Is("SELECT"))
                {
                    Node sub = new Node { Items = new List<Item>() };
                    string sql = Select(sub, null);
                    e = new Ex("(" + sql + ")", sub.Items.Count > 0 ? sub.Items[0].Type : null);
                }
                else
                {
                    Ex inner = Expr();
                    e = new Ex("(" + inner + ")", inner.Type, inner.IsColumn);
                }
                ExpectOp(")");
                return e;
            }
            if (Accept("NULL"))
            {
                return new Ex("NULL");
            }
            if (Is("CASE"))
            {
                return Case();
            }
            if (Accept("EXISTS"))
            {
                ExpectOp("(");
                string sql = Select(null, null);
                ExpectOp(")");
                return new Ex("EXISTS (" + sql + ")");
            }
            if ((Is("CONVERT") || Is("CAST")) && IsOp("(", 1))
            {
                bool cast = Is("CAST");
                p += 2;
                string type = cast ? null : TypeName(), style = "";
                if (!cast)
                {
                    ExpectOp(",");
                }
                Ex e = Expr();
                if (cast)
                {
                    Expect("AS");
                    type = TypeName();
                }
                else if (AcceptOp(","))
                {
                    style = ", " + Expr();
                }
                ExpectOp(")");
                return new Ex("tsql_convert(" + Lit(type) + ", " + e + style + ")", Engine.ParseType(type));
            }
            if (x.Kind != Tk.Word && x.Kind != Tk.Name || x.Kind == Tk.Word && Reserved.Contains(x.Text) && !IsOp("(", 1))
            {
                throw Error();
            }
            List<string> parts = new List<string> { t[p++].Text };
            while (IsOp(".") && (At(1).Kind == Tk.Word || At(1).Kind == Tk.Name))
            {
                parts.Add(t[p + 1].Text);
                p += 2;
            }
            return IsOp("(") ? Call(parts[parts.Count - 1]) : new Ex(string.Join(".", parts.Select(Q)), null, true);
        }

        Ex Call(string name)
        {
            ExpectOp("(");
            List<Ex> args = new List<Ex>();
            if (AcceptOp("*"))
            {
                args.Add(new Ex("*"));
            }
            else if (!IsOp(")"))
            {
                do
                {
                    args.Add(Expr());
                }
                while (AcceptOp(","));
            }
            ExpectOp(")");
            string a = "(" + string.Join(", ", args) + ")";
            switch (name.ToUpperInvariant())
            {
                case "ISNULL":
                    // SQL Server converts the second argument to the first one's type, truncating
                    // a longer string, whereas ifnull returns it unchanged.
                    return new Ex("ifnull" + a, args[0].Type);
                case "LEN":
                    return new Ex("tsql_len" + a, IntType);
                case "COUNT":
                    return new Ex("count" + a, IntType);
                case "SUBSTRING":
                    // A negative start counts from the end in SQLite's substr, so SUBSTRING('abc',
                    // -1, 3) gives 'c' here but 'a' in SQL Server.
                    return new Ex("substr" + a);
                case "STRING_AGG":
                    return new Ex("group_concat" + a);
                case "REPLICATE":
                    return new Ex("tsql_replicate" + a);
                case "ROW_NUMBER":
                    // Only ORDER BY is read inside OVER; PARTITION BY, which SQL Server allows, is
                    // a syntax error here.
                    Expect("OVER");
                    ExpectOp("(");
                    Expect("ORDER");
                    string over = OrderBy();
                    ExpectOp(")");
                    return new Ex("row_number() OVER (" + over.Trim() + ")", IntType);
                default:
                    return new Ex(name + a);
            }
        }

        Ex Case()
        {
            p++;
            StringBuilder sb = new StringBuilder("CASE");
            string operand = Is("WHEN") ? null : Expr().Sql;
            Column type = null;
            while (Accept("WHEN"))
            {
                Ex w = Expr();
                Expect("THEN");
                Ex r = Expr();
                type = type ?? r.Type;
                sb.Append(" WHEN ").Append(operand == null ? w.Sql : "tsql_cmp(" + operand + ", " + w + ") = 0").Append(" THEN ").Append(r);
            }
            if (Accept("ELSE"))
            {
                Ex r = Expr();
                type = type ?? r.Type;
                sb.Append(" ELSE ").Append(r);
            }
            Expect("END");
            return new Ex(sb.Append(" END").ToString(), type);
        }

        #endregion
    }
}
