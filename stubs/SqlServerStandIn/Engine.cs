// Stand-in for Microsoft SQL Server: the T-SQL engine. Each session is one SQLite connection (WAL, busy
// timeout) running the statements EngineTranslator writes. Tables keep their T-SQL column types in the SQLite
// schema, so results carry them; #temp tables live in the connection's temp schema; text compares without
// regard to case or trailing blanks; datetime is stored as 'yyyy-MM-dd HH:mm:ss.fff' text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    public static class Engine
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static ISession Open(string dbPath) => new EngineSession(dbPath);

        internal static Column ParseType(string decl)
        {
            Match m = Regex.Match(decl ?? "", @"^\s*(\w+)");
            string name = m.Groups[1].Value.ToUpperInvariant();
            Column c = new Column { Type = SqlType.NVarChar };
            switch (name)
            {
                // Only these names get a type of their own. BIGINT, FLOAT, DECIMAL, DATE and the
                // like all fall to NVarChar here, while SQL Server treats each of them as a
                // distinct type.
                case "INT":
                case "INTEGER":
                    c.Type = SqlType.Int;
                    break;
                case "SMALLINT":
                    c.Type = SqlType.SmallInt;
                    break;
                case "BIT":
                    c.Type = SqlType.Bit;
                    break;
                case "DATETIME":
                    c.Type = SqlType.DateTime;
                    break;
            }
            return c;
        }
    }

    sealed class EngineSession : ISession
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats =
        {
            "yyyy-M-d H:mm:ss.FFFFFFF", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm", "yyyy-M-d", "yyyy/M/d H:mm:ss.FFFFFFF", "yyyy/M/d H:mm:ss",
            "yyyy/M/d H:mm", "yyyy/M/d", "yyyyMMdd", "yyyyMMdd H:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF"
        };

        readonly SqliteConnection conn;
        readonly sqlite3 db;
        readonly Dictionary<string, List<ColDef>> catalog = new Dictionary<string, List<ColDef>>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object> args = new Dictionary<string, object>();

        public EngineSession(string path)
        {
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            conn.Open();
            db = conn.Handle;
            raw.sqlite3_db_config(db, 1013, 0, out int _);   // SQLITE_DBCONFIG_DQS_DML off: "x" is always a name
            raw.sqlite3_db_config(db, 1014, 0, out int _);   // SQLITE_DBCONFIG_DQS_DDL off
            raw.sqlite3_busy_timeout(db, 15000);
            Rows("PRAGMA journal_mode=WAL");
            conn.CreateCollation("NOCASE", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
            conn.CreateFunction<object, object, object>("tsql_add", (a, b) => Add(N(a), N(b)));
            conn.CreateFunction<object, object, object>("tsql_cmp", (a, b) => Cmp(N(a), N(b)));
            conn.CreateFunction<object, object>("tsql_len", a => N(a) == null ? null : (object)(long)Str(a).TrimEnd(' ').Length);
            conn.CreateFunction<object, object, object>("tsql_replicate", (a, n) => N(a) == null || N(n) == null || Convert.ToInt64(n) < 0 ? null
                : string.Concat(Enumerable.Repeat(Str(a), (int)Convert.ToInt64(n))));
            conn.CreateFunction<object>("tsql_convert", a => ConvertTo((string)a[0], N(a[1])));
            Rows("CREATE TABLE IF NOT EXISTS __tsql_functions (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
            foreach (object[] f in Rows("SELECT name, params, body FROM __tsql_functions"))
            {
                Register((string)f[0], (string)f[1], (string)f[2]);
            }
        }

        public bool InTransaction => raw.sqlite3_get_autocommit(db) == 0;

        public List<StatementResult> Execute(string batch, IReadOnlyList<Parameter> parameters)
        {
            args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Parameter prm in parameters ?? new List<Parameter>())
            {
                args[prm.Name.StartsWith("@") ? prm.Name : "@" + prm.Name] = prm.Value;
            }
            List<StatementResult> results = new List<StatementResult>();
            try
            {
                EngineTranslator tr = new EngineTranslator(batch ?? "", Columns);
                while (!tr.AtEnd)
                {
                    Run(tr.Statement(), results, tr.Typed);
                }
            }
            catch (Exception e) when (!(e is SqlErrorException))
            {
                throw new SqlErrorException(e.Message);
            }
            return results;
        }

        public void BeginTransaction()
        {
            // An inner BEGIN while a transaction is open does nothing, and a single Commit ends
            // everything. SQL Server instead counts nested BEGINs in @@TRANCOUNT and commits only
            // when the outermost COMMIT brings the count to zero.
            if (!InTransaction)
            {
                Rows("BEGIN IMMEDIATE");
            }
        }

        public void Commit()
        {
            if (InTransaction)
            {
                Rows("COMMIT");
            }
        }

        public void Rollback()
        {
            if (InTransaction)
            {
                Rows("ROLLBACK");
            }
        }

        public void Reset()
        {
            Rollback();
            foreach (object[] r in Rows("SELECT name FROM sqlite_temp_master WHERE type = 'table'"))
            {
                Rows("DROP TABLE temp." + EngineTranslator.Q((string)r[0]));
            }
            catalog.Clear();
        }

        public void Dispose() => conn.Dispose();

        void Run(Node n, List<StatementResult> results, Dictionary<string, Column> typed)
        {
            switch (n.Kind)
            {
                case "query":
                    results.Add(new StatementResult { Rows = Query(n.Sql, n.Items, typed) });
                    break;
                case "exec":
                    Run(n.Sql, null, null, out int changes);
                    results.Add(new StatementResult { RowsAffected = changes });
                    break;
                case "ddl":
                    Rows(n.Sql);
                    catalog.Clear();
                    break;
                case "into":
                    results.Add(new StatementResult { RowsAffected = Into(n, typed) });
                    break;
                case "if":
                    Node branch = Run("SELECT CASE WHEN " + n.Sql + " THEN 1 ELSE 0 END", null, null, out _)[0][0] is 1L ? n.Then : n.Else;
                    if (branch != null)
                    {
                        Run(branch, results, typed);
                    }
                    break;
                case "block":
                    n.Body.ForEach(b => Run(b, results, typed));
                    break;
                case "func":
                    Register(n.Target, n.Params, n.Sql);
                    Rows("INSERT OR REPLACE INTO __tsql_functions VALUES (?, ?, ?)", n.Target, n.Params, n.Sql);
                    break;
            }
        }

        /// <summary>SELECT ... INTO: the rows (numbered 1, 2, ... in the query's order when it has an IDENTITY column) go into a new table of the result's types.</summary>
        int Into(Node n, Dictionary<string, Column> typed)
        {
            ResultSet rs = Query(n.Sql, n.Items, typed);
            List<string> cols = rs.Columns.Select(c => EngineTranslator.Q(c.Name) + " " + Decl(c)).ToList();
            if (n.Identity != null)
            {
                cols.Insert(0, EngineTranslator.Q(n.Identity) + " INTEGER PRIMARY KEY");
            }
            bool temp = n.Target.StartsWith("#");
            if (temp)
            {
                // An existing #table with the same name is dropped silently, whereas SQL Server
                // raises an error that the object already exists.
                Rows("DROP TABLE IF EXISTS temp." + EngineTranslator.Q(n.Target));
            }
            Rows("CREATE " + (temp ? "TEMP " : "") + "TABLE " + EngineTranslator.Q(n.Target) + " (" + string.Join(", ", cols) + ")");
            string insert = "INSERT INTO " + EngineTranslator.Q(n.Target) + " VALUES (" + string.Join(", ", cols.Select(c => "?")) + ")";
            for (int i = 0; i < rs.Rows.Count; i++)
            {
                Rows(insert, n.Identity == null ? rs.Rows[i] : new object[] { i + 1 }.Concat(rs.Rows[i]).ToArray());
            }
            catalog.Clear();
            return rs.Rows.Count;
        }

        static string Decl(Column c)
        {
            switch (c.Type)
            {
                case SqlType.NVarChar:
                    // Every text column is created as NVARCHAR(4000) whatever the source length;
                    // SQL Server's SELECT INTO keeps the source column's declared length.
                    return "NVARCHAR(4000) COLLATE NOCASE";
                default:
                    return c.Type.ToString().ToUpperInvariant();
            }
        }

        List<ColDef> Columns(string table)
        {
            if (!catalog.TryGetValue(table, out List<ColDef> cols))
            {
                cols = Rows("SELECT name, type FROM pragma_table_info(?)", table).Select(r => new ColDef
                {
                    Name = (string)r[0],
                    Decl = (string)r[1],
                    Type = Engine.ParseType((string)r[1])
                }).ToList();
                catalog[table] = cols = cols.Count > 0 ? cols : null;
            }
            return cols;
        }

        void Register(string name, string paramList, string body)
        {
            string[] ps = paramList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string sql = "SELECT " + new EngineTranslator(body, Columns).Scalar();
            conn.CreateFunction<object>(name, a =>
            {
                Dictionary<string, object> saved = args;
                args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < ps.Length; i++)
                {
                    string[] pt = ps[i].Split(new[] { ' ' }, 2);
                    // A missing argument becomes NULL and extra arguments are ignored; SQL Server
                    // rejects a call to a scalar function with the wrong number of arguments.
                    args[pt[0]] = i < a.Length ? ConvertTo(pt[1], N(a[i])) : null;
                }
                try
                {
                    return Run(sql, null, null, out _)[0][0];
                }
                finally
                {
                    args = saved;
                }
            });
        }

        #region SQLite statements

        List<object[]> Rows(string sql, params object[] values) => Run(sql, values, null, out _);

        /// <summary>Runs each statement of sql, binding values by position or else the batch's parameters by name; returns the last rows produced.</summary>
        List<object[]> Run(string sql, object[] values, Action<sqlite3_stmt> columns, out int changes)
        {
            List<object[]> rows = new List<object[]>();
            changes = -1;
            while (sql.Trim().Length > 0)
            {
                if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st, out string tail) != raw.SQLITE_OK)
                {
                    throw Error();
                }
                using (st)
                {
                    sql = tail;
                    if (st == null || st.IsInvalid)
                    {
                        continue;
                    }
                    for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
                    {
                        string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                        object v = null;
                        if (values == null && !args.TryGetValue(name, out v))
                        {
                            throw new SqlErrorException("Must declare the scalar variable \"" + name + "\".", 137);
                        }
                        Bind(st, i, values == null ? v : values[i - 1]);
                    }
                    int n = raw.sqlite3_column_count(st), rc;
                    if (n > 0)
                    {
                        rows = new List<object[]>();
                        columns?.Invoke(st);
                    }
                    while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                    {
                        object[] row = new object[n];
                        for (int i = 0; i < n; i++)
                        {
                            row[i] = Value(st, i);
                        }
                        rows.Add(row);
                    }
                    if (rc != raw.SQLITE_DONE)
                    {
                        throw Error();
                    }
                    changes = raw.sqlite3_changes(db);
                }
            }
            return rows;
        }

        /// <summary>
        /// Every UNIQUE failure is reported as a PRIMARY KEY violation on the table. SQL Server
        /// names the constraint and reports a UNIQUE KEY violation for unique constraints.
        /// </summary>
        static readonly (string Pattern, string Message, int Number)[] Errors =
        {
            (@"^no such column: ""?([^"" ]*)", "Invalid column name '$1'.", 207),
            (@"^no such table: (\S*)", "Invalid object name '$1'.", 208),
            (@"^ambiguous column name: (\S*)", "Ambiguous column name '$1'.", 209),
            (@"^UNIQUE constraint failed: (\w*)\..*", "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object 'dbo.$1'.", 2627),
            (@"^NOT NULL constraint failed: (\w*)\.(\w*)", "Cannot insert the value NULL into column '$2', table '$1'; column does not allow nulls.", 515),
            (@"^.*syntax error.*", "Incorrect syntax: $0", 102),
            (@"^Conversion failed.*", "$0", 245)
        };

        SqlErrorException Error()
        {
            string m = raw.sqlite3_errmsg(db).utf8_to_string();
            foreach ((string pattern, string message, int number) in Errors)
            {
                Match x = Regex.Match(m, pattern);
                if (x.Success)
                {
                    return new SqlErrorException(x.Result(message), number);
                }
            }
            return new SqlErrorException(m);
        }

        static void Bind(sqlite3_stmt st, int i, object v)
        {
            switch (Store(v))
            {
                case null:
                    raw.sqlite3_bind_null(st, i);
                    break;
                case string s:
                    raw.sqlite3_bind_text(st, i, s);
                    break;
                case double d:
                    raw.sqlite3_bind_double(st, i, d);
                    break;
                case byte[] b:
                    raw.sqlite3_bind_blob(st, i, b);
                    break;
                case object o:
                    raw.sqlite3_bind_int64(st, i, Convert.ToInt64(o, Inv));
                    break;
            }
        }

        static object Value(sqlite3_stmt st, int i)
        {
            switch (raw.sqlite3_column_type(st, i))
            {
                case raw.SQLITE_INTEGER:
                    return raw.sqlite3_column_int64(st, i);
                case raw.SQLITE_FLOAT:
                    return raw.sqlite3_column_double(st, i);
                case raw.SQLITE_TEXT:
                    return raw.sqlite3_column_text(st, i).utf8_to_string();
                case raw.SQLITE_BLOB:
                    return raw.sqlite3_column_blob(st, i).ToArray();
                default:
                    return null;
            }
        }

        #endregion

        #region Results

        ResultSet Query(string sql, List<Item> items, Dictionary<string, Column> typed)
        {
            string[] names = null, decls = null;
            List<object[]> rows = Run(sql, null, st =>
            {
                int n = raw.sqlite3_column_count(st);
                names = new string[n];
                decls = new string[n];
                for (int i = 0; i < n; i++)
                {
                    names[i] = raw.sqlite3_column_name(st, i).utf8_to_string();
                    decls[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string();
                }
            }, out _);
            int count = names.Length;
            Column[] hints = new Column[count];
            // Items before the first star and after the last one map to known columns.
            int lead = items?.TakeWhile(x => !x.Star).Count() ?? 0;
            int trail = items == null || lead == items.Count ? 0 : items.AsEnumerable().Reverse().TakeWhile(x => !x.Star).Count();
            for (int k = 0; k < lead + trail; k++)
            {
                int col = k < lead ? k : count - (lead + trail - k);
                Item it = k < lead ? items[k] : items[items.Count - (lead + trail - k)];
                names[col] = it.Name ?? names[col];
                hints[col] = it.Type;
            }
            ResultSet rs = new ResultSet { Rows = rows };
            for (int i = 0; i < count; i++)
            {
                Column h = hints[i] ?? (decls[i] != null ? Engine.ParseType(decls[i]) : typed != null && typed.TryGetValue(names[i], out Column t) ? t : Infer(rows, i));
                Column c = new Column { Name = names[i], Type = h.Type };
                object[] values = new object[rows.Count];
                try
                {
                    for (int r = 0; r < rows.Count; r++)
                    {
                        values[r] = Coerce(rows[r][i], c);
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    // A column whose values don't fit its type turns to NVarChar instead of
                    // failing, where SQL Server would raise a conversion error.
                    c = new Column { Name = names[i], Type = SqlType.NVarChar };
                    for (int r = 0; r < rows.Count; r++)
                    {
                        values[r] = Coerce(rows[r][i], c);
                    }
                }
                for (int r = 0; r < rows.Count; r++)
                {
                    rows[r][i] = values[r];
                }
                rs.Columns.Add(c);
            }
            return rs;
        }

        static Column Infer(List<object[]> rows, int i)
        {
            List<object> vs = rows.Select(r => r[i]).Where(v => v != null).ToList();
            if (vs.Count == 0 || vs.Any(v => !(v is long || v is double)))
            {
                return new Column { Type = SqlType.NVarChar };
            }
            if (vs.Any(v => v is double))
            {
                return new Column { Type = SqlType.Float };
            }
            return new Column { Type = vs.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlType.Int : SqlType.BigInt };
        }

        /// <summary>A SQLite value as the .NET value of the column's type; throws when it doesn't convert.</summary>
        static object Coerce(object v, Column c)
        {
            if (v == null)
            {
                return null;
            }
            switch (c.Type)
            {
                case SqlType.NVarChar:
                    return Str(v);
                case SqlType.DateTime:
                    return ParseDate(v as string) ?? throw new FormatException();
                case SqlType.Bit:
                    return v is string s && bool.TryParse(s, out bool b) ? b : Dec(v) != 0;
                case SqlType.Float:
                    return v is double d ? d : (double)Dec(v);
                case SqlType.SmallInt:
                    return checked((short)Dec(v));
                case SqlType.BigInt:
                    return checked((long)Dec(v));
                default:
                    return checked((int)Dec(v));
            }
        }

        #endregion

        #region T-SQL functions

        static object N(object v) => v is DBNull ? null : v;

        static string Str(object v) => v is double d ? d.ToString("R", Inv) : v is byte[] b ? BitConverter.ToString(b) : Convert.ToString(v, Inv);

        static decimal Dec(object v) => v is long l ? l : v is double d ? (decimal)d : decimal.Parse(((string)v).Trim(), NumberStyles.Float, Inv);

        static DateTime? ParseDate(string s)
        {
            if (s == null)
            {
                return null;
            }
            s = s.Trim();
            return DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out DateTime d) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        /// <summary>A value as SQLite stores it.</summary>
        static object Store(object v)
        {
            switch (v)
            {
                case null:
                case DBNull _:
                    return null;
                case bool b:
                    return b ? 1L : 0L;
                case DateTime d:
                    // DateTime keeps the milliseconds as given; SQL Server's datetime rounds them
                    // to .000, .003 or .007 seconds.
                    return d.ToString(Engine.DateFormat, Inv);
                case decimal m:
                    return (double)m;
                case float f:
                    return (double)f;
                default:
                    return v;
            }
        }

        static SqlErrorException ConversionError(object v, string type) =>
            new SqlErrorException("Conversion failed when converting the value '" + Str(v) + "' to data type " + type.ToLowerInvariant() + ".", 245);

        /// <summary>CONVERT(type, v), and T-SQL's implicit conversion of a value stored into a column of that type.</summary>
        static object ConvertTo(string type, object v)
        {
            Column c = Engine.ParseType(type);
            if (v == null || c.Type == SqlType.NVarChar)
            {
                Match len = Regex.Match(type, @"\((\d+)\)");
                string s = v == null ? null : Str(v);
                // Without a length in the type the text is not cut; SQL Server's CONVERT to a
                // character type without a length uses 30.
                return len.Success && s != null && s.Length > int.Parse(len.Groups[1].Value) ? s.Substring(0, int.Parse(len.Groups[1].Value)) : s;
            }
            if (v is string e && e.Trim().Length == 0)
            {
                v = c.Type == SqlType.DateTime ? "1900-01-01" : (object)0L;
            }
            else if (c.Type == SqlType.DateTime && !(v is string))
            {
                v = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv)).ToString(Engine.DateFormat, Inv);
            }
            try
            {
                return Store(Coerce(v is double d && c.Type != SqlType.Float && c.Type != SqlType.Bit ? Math.Truncate(d) : v, c));
            }
            catch (Exception x) when (x is FormatException || x is OverflowException)
            {
                throw ConversionError(v, type);
            }
        }

        static object Num(object v)
        {
            if (!(v is string s))
            {
                return v;
            }
            if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l))
            {
                return l;
            }
            return double.TryParse(s.Trim(), NumberStyles.Float, Inv, out double d) ? d : throw ConversionError(v, "int");
        }

        /// <summary>T-SQL +: text + text concatenates; otherwise text converts to a number; NULL + x is NULL.</summary>
        static object Add(object a, object b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            if (a is string sa && b is string sb)
            {
                return sa + sb;
            }
            a = Num(a);
            b = Num(b);
            return a is long x && b is long y ? x + y : (object)(Convert.ToDouble(a, Inv) + Convert.ToDouble(b, Inv));
        }

        /// <summary>T-SQL comparison: text with text without regard to case or trailing blanks, otherwise as numbers.</summary>
        static object Cmp(object a, object b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            if (a is string sa && b is string sb)
            {
                return (long)Math.Sign(string.Compare(sa.TrimEnd(' '), sb.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
            }
            // Numbers compare as double, so bigints above 2^53 can compare as equal; SQL Server
            // compares them exactly.
            return (long)Convert.ToDouble(Num(a), Inv).CompareTo(Convert.ToDouble(Num(b), Inv));
        }

        #endregion
    }
}
