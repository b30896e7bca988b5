// Part of the SQL Server stand-in (stubs/SqlServer) for NormeNo's tests and example: the SQLite back that runs the
// T-SQL batches the TDS front hands on (the translation is in SqlTranslator.cs). Written for this project; not
// Microsoft's, Mikro's or Genius's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>One SQLite file per catalog in a data folder; a catalog seen for the first time gets the schema its
    /// name calls for. Sessions of several threads take turns: one batch runs at a time.</summary>
    public sealed class SqlEngine
    {
        private readonly string folder;
        internal readonly object Sync = new object();

        static SqlEngine()
        {
            SqliteFunction.RegisterFunction(typeof(TsDateFunction));
            SqliteFunction.RegisterFunction(typeof(TsGuidFunction));
            SqliteFunction.RegisterFunction(typeof(NewIdFunction));
        }

        public SqlEngine(string dataFolder)
        {
            folder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(folder);
        }

        public SqlSession Open(string catalog)
        {
            lock (Sync) return new SqlSession(this, catalog, FileOf(catalog));
        }

        /// <summary>The catalog's file; made with its schema script when there is none yet.</summary>
        internal string FileOf(string catalog)
        {
            if (string.IsNullOrEmpty(catalog) || catalog.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new SqlStubException("Cannot open database \"" + catalog + "\" requested by the login.");
            foreach (string f in Directory.GetFiles(folder, "*.db"))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), catalog, StringComparison.OrdinalIgnoreCase))
                    return f;
            // An unknown catalog is made on first use, with the schema its name calls for; SQL
            // Server instead refuses to open a database that does not exist.
            string path = Path.Combine(folder, catalog + ".db"), script = SchemaScript(catalog);
            try
            {
                using (var session = new SqlSession(this, catalog, path))
                    if (script != null) session.RunScript(File.ReadAllText(script));
            }
            catch
            {
                File.Delete(path);
                throw;
            }
            return path;
        }

        /// <summary>The schema script a new catalog gets by its name, or null for an empty catalog.</summary>
        private static string SchemaScript(string catalog)
        {
            const StringComparison ic = StringComparison.OrdinalIgnoreCase;
            string file;
            if (catalog.EndsWith("_WORKDATA", ic)) return null;
            if (catalog.StartsWith("MikroDB_V16_", ic) || catalog.StartsWith("MikroDesktop_", ic)) file = "Mikro.sql";
            else if (catalog.Equals("MikroDB_V16", ic) || catalog.Equals("MikroDesktop", ic)) file = "MikroSystem.sql";
            else if (catalog.IndexOf("Genius3", ic) >= 0) file = "Genius3.sql";
            else if (catalog.Equals("BraleVioPuan", ic)) file = "BraleVioPuan.sql";
            else return null;
            foreach (string dir in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(typeof(SqlEngine).Assembly.Location) })
                if (File.Exists(Path.Combine(dir, file))) return Path.Combine(dir, file);
            if (file == "BraleVioPuan.sql") return null; // the project's own script may not be written yet
            throw new SqlStubException("The schema script " + file + " for database \"" + catalog + "\" is not next to the stand-in.");
        }

        internal static SqliteConnection Connect(string path)
        {
            var conn = new SqliteConnection("Data Source=" + path);
            conn.Open();
            // synchronous=OFF skips flushing to disk, so a crash can lose committed work, which
            // SQL Server would keep.
            foreach (string pragma in new[] { "PRAGMA busy_timeout=10000", "PRAGMA synchronous=OFF" })
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = pragma;
                    cmd.ExecuteNonQuery();
                }
            return conn;
        }
    }

    /// <summary>A connection's view of one catalog: runs T-SQL batches on its SQLite file.</summary>
    public sealed partial class SqlSession : IDisposable
    {
        private readonly SqlEngine engine;
        private SqliteConnection conn;
        private string src = "";
        private Dictionary<string, object> vars = new Dictionary<string, object>();   // by upper-case name, as SQLite values
        private Dictionary<string, string> varTypes = new Dictionary<string, string>(); // their T-SQL types
        private readonly HashSet<string> used = new HashSet<string>();                // variables the next command binds
        private int trancount;                                                          // @@TRANCOUNT
        private bool xactAbort;                                                         // SET XACT_ABORT ON: an error rolls back

        public string Catalog { get; private set; }

        internal SqlSession(SqlEngine engine, string catalog, string path)
        {
            this.engine = engine;
            Catalog = catalog;
            conn = SqlEngine.Connect(path);
        }

        public void Dispose()
        {
            lock (engine.Sync) conn.Dispose();
        }

        internal void RunScript(string sql)
        {
            Run("BEGIN");
            Execute(sql, null);
            Run("COMMIT");
        }

        /// <summary>Runs one T-SQL batch; one result per statement that returns rows or counts them.</summary>
        public List<StatementResult> Execute(string sql, IList<SqlParam> parameters)
        {
            lock (engine.Sync)
            {
                vars = new Dictionary<string, object>();
                varTypes = new Dictionary<string, string>();
                used.Clear();
                foreach (SqlParam p in parameters ?? new SqlParam[0])
                {
                    string name = (p.Name.StartsWith("@") ? p.Name : "@" + p.Name).ToUpperInvariant();
                    varTypes[name] = p.Type.ToString().ToLowerInvariant(); // the enum's names are T-SQL type names
                    vars[name] = ToDb(p.Value, varTypes[name]);
                }
                src = sql ?? "";
                T = Tokenize(src);
                var results = new List<StatementResult>();
                try
                {
                    for (int i = 0; i < T.Count;) Statement(ref i, true, results);
                }
                catch (SqlStubException) when (xactAbort && trancount > 0)
                {
                    Transaction("ROLLBACK");
                    throw;
                }
                return results;
            }
        }

        // ---- statements -------------------------------------------------------------------------------------------

        /// <summary>Runs (or, when run is false, only steps over) the statement at i, a BEGIN ... END block or an IF.</summary>
        private void Statement(ref int i, bool run, List<StatementResult> results)
        {
            if (IsOp(i, ";")) { i++; return; }
            if (IsWord(i, "BEGIN") && !IsWord(i + 1, "TRAN") && !IsWord(i + 1, "TRANSACTION"))
            {
                for (i++; !IsWord(i, "END");)
                {
                    if (i >= T.Count) throw new SqlStubException("Incorrect syntax: BEGIN without its END.");
                    Statement(ref i, run, results);
                }
                i++;
                return;
            }
            int end = StmtEnd(i);
            if (IsWord(i, "IF"))
            {
                bool yes = run && Convert.ToInt64(Scalar("SELECT CASE WHEN " + Tr(i + 1, end) + " THEN 1 ELSE 0 END")) == 1;
                i = end;
                if (i >= T.Count) throw new SqlStubException("Incorrect syntax: IF without a statement.");
                Statement(ref i, yes, results);
                int j = i;
                while (IsOp(j, ";")) j++;
                if (IsWord(j, "ELSE"))
                {
                    i = j + 1;
                    Statement(ref i, run && !yes, results);
                }
                return;
            }
            if (run)
            {
                try { Simple(i, end, results); }
                catch (SqliteException e) { throw new SqlStubException(e.Message.Replace("SQLite error", "").Trim() + " (in: " + Snippet(i, end) + ")"); }
            }
            i = end;
        }

        private static readonly HashSet<string> Heads = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "ALTER", "CREATE", "DROP",
            "TRUNCATE", "USE", "COMMIT", "ROLLBACK", "WHILE", "EXEC", "EXECUTE", "PRINT", "RETURN", "MERGE", "GO"
        };

        /// <summary>Where the statement starting at s ends: a ';' or the next statement's first word (T-SQL needs no ';').</summary>
        private int StmtEnd(int s)
        {
            string head = Up(s);
            int depth = 0, cases = 0;
            bool select = false, set = false, values = false;
            for (int j = s + 1; j < T.Count; j++)
            {
                Tok t = T[j];
                if (t.Kind == K.Op)
                {
                    if (t.Text == "(") depth++;
                    else if (t.Text == ")" && --depth < 0) return j;
                    else if (t.Text == ";" && depth == 0) return j;
                    continue;
                }
                if (depth > 0 || t.Kind != K.Word) continue;
                string w = t.Text.ToUpperInvariant();
                if (w == "CASE") cases++;
                else if (w == "END" && cases > 0) cases--;
                else if (cases > 0) continue;
                else if (w == "VALUES") values = true;
                else if (w == "SELECT" && (head == "INSERT" && !select && !values || IsUnion(j - 1))) select = true;
                else if (w == "SET" && head == "UPDATE" && !set) set = true;
                else if (Heads.Contains(w)) return j;
            }
            return T.Count;
        }

        private bool IsUnion(int i) => IsWord(i, "UNION") || IsWord(i, "ALL") || IsWord(i, "EXCEPT") || IsWord(i, "INTERSECT");

        private void Simple(int s, int e, List<StatementResult> results)
        {
            switch (Up(s))
            {
                case "SELECT": Select(s, e, results); break;
                case "INSERT": results.Add(NonQuery(InsertSql(s, e))); break;
                case "UPDATE": results.Add(NonQuery(UpdateSql(s, e))); break;
                case "DELETE": results.Add(NonQuery("DELETE FROM " + Tr(IsWord(s + 1, "FROM") ? s + 2 : s + 1, e))); break;
                case "DECLARE": Declare(s + 1, e); break;
                case "SET": // SET NOCOUNT ON and the like: nothing to do
                    if (s + 1 < e && T[s + 1].Kind == K.Var) Assign(s + 1, e);
                    else if (IsWord(s + 1, "XACT_ABORT")) xactAbort = IsWord(s + 2, "ON");
                    break;
                case "BEGIN": case "COMMIT": case "ROLLBACK": Transaction(Up(s)); break;
                case "ALTER": Alter(s, e); break;
                case "CREATE": Create(s, e); break;
                default: throw new SqlStubException("The SQL Server stand-in does not serve statements that start with '" + T[s].Text + "' (in: " + Snippet(s, e) + ").");
            }
        }

        private void Select(int s, int e, List<StatementResult> results)
        {
            int p = s + 1;
            if (IsWord(p, "DISTINCT")) p++;
            string top = Top(ref p);
            if (!(p < e && T[p].Kind == K.Var && IsOp(p + 1, "=")))
            {
                // a variable alone in the select list has the type it was declared with
                var items = Split(p, FindWord(p, e, "FROM"));
                var types = items.Select(r => T[r.a].Kind == K.Var && (r.b == r.a + 1 || IsWord(r.a + 1, "AS") && r.b == r.a + 3)
                    && varTypes.TryGetValue(T[r.a].Text.ToUpperInvariant(), out string type) ? Family(type) : null).ToList();
                results.Add(Query(Tr(s, e), types));
                return;
            }
            // SELECT @v = expr, ... FROM ...: the variables take the last row's values; no result set.
            int from = FindWord(p, e, "FROM");
            var names = new List<string>();
            var exprs = new List<string>();
            foreach (var r in Split(p, from))
            {
                if (T[r.a].Kind != K.Var || !IsOp(r.a + 1, "="))
                    throw new SqlStubException("A SELECT statement that assigns a value to a variable must not also return data.");
                names.Add(VarName(T[r.a].Text));
                exprs.Add(Tr(r.a + 2, r.b));
            }
            string sql = "SELECT " + string.Join(", ", exprs) + " " + Tr(from, e) + (top != null ? " LIMIT " + top : "");
            using (var cmd = Cmd(sql))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    for (int k = 0; k < names.Count; k++)
                        vars[names[k]] = ToDb(r.GetValue(k), varTypes[names[k]]);
        }

        private void Declare(int p, int e)
        {
            foreach (var r in Split(p, e))
            {
                if (T[r.a].Kind != K.Var) throw new SqlStubException("Incorrect syntax near '" + T[r.a].Text + "' in DECLARE.");
                string name = T[r.a].Text.ToUpperInvariant();
                int q = IsWord(r.a + 1, "AS") ? r.a + 2 : r.a + 1, eq = q;
                while (eq < r.b && !IsOp(eq, "=")) eq++;
                string type = TypeText(q, eq);
                if (Family(type) == null) throw new SqlStubException("The SQL Server stand-in does not serve variables of type '" + type + "'.");
                varTypes[name] = type;
                vars[name] = eq < r.b ? ToDb(Scalar("SELECT " + Tr(eq + 1, r.b)), type) : DBNull.Value;
            }
        }

        private void Assign(int p, int e)
        {
            string name = VarName(T[p].Text);
            if (!IsOp(p + 1, "=")) throw new SqlStubException("The SQL Server stand-in serves only SET @variable = expression.");
            vars[name] = ToDb(Scalar("SELECT " + Tr(p + 2, e)), varTypes[name]);
        }

        private void Alter(int s, int e)
        {
            for (int k = s; k < e; k++)
                if (IsWord(k, "TRIGGER")) return; // ENABLE/DISABLE TRIGGER: the stand-in has no triggers
            throw new SqlStubException("The SQL Server stand-in serves ALTER TABLE only to enable or disable triggers (in: " + Snippet(s, e) + ").");
        }

        /// <summary>BEGIN, COMMIT or ROLLBACK TRANSACTION: SQLite's transaction spans the outermost BEGIN and its COMMIT.</summary>
        private void Transaction(string word)
        {
            if (word != "BEGIN" && trancount == 0)
                throw new SqlStubException("The " + word + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            used.Clear();
            switch (word)
            {
                case "BEGIN": if (trancount++ == 0) Run("BEGIN"); break;
                case "COMMIT": if (--trancount == 0) Run("COMMIT"); break;
                default: trancount = 0; Run("ROLLBACK"); break;
            }
        }

        // ---- running SQLite commands ----------------------------------------------------------------------------

        /// <summary>A command on the translated text, binding the batch variables the translation used.</summary>
        private SqliteCommand Cmd(string sql)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (string name in used) cmd.Parameters.AddWithValue(name, vars[name]);
            used.Clear();
            return cmd;
        }

        private StatementResult NonQuery(string sql)
        {
            using (var cmd = Cmd(sql)) return new StatementResult { RowCount = cmd.ExecuteNonQuery() };
        }

        private void Run(string sql)
        {
            using (var cmd = Cmd(sql)) cmd.ExecuteNonQuery();
        }

        private object Scalar(string sql)
        {
            using (var cmd = Cmd(sql)) return cmd.ExecuteScalar() ?? DBNull.Value;
        }

        /// <summary>A query of the session's own (schema look-ups); binds nothing.</summary>
        private List<object[]> Meta(string sql)
        {
            var rows = new List<object[]>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>Runs a query; a column read from a table keeps its declared type, an expression is typed by its values.</summary>
        private StatementResult Query(string sql, List<SqlType?> types)
        {
            using (var cmd = Cmd(sql))
            using (var r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                var result = new StatementResult { Columns = new List<ResultColumn>() };
                var declared = new SqlType?[n];
                var identity = new bool[n];
                for (int k = 0; k < n; k++)
                {
                    string d = r.GetDataTypeName(k);
                    identity[k] = string.Equals(d, "INTEGER", StringComparison.OrdinalIgnoreCase); // an IDENTITY column
                    declared[k] = identity[k] ? null : Family(d) ?? (types.Count == n ? types[k] : null);
                }
                while (r.Read())
                {
                    var row = new object[n];
                    for (int k = 0; k < n; k++)
                    {
                        try { row[k] = r.GetValue(k); }
                        catch (Exception e) { throw new SqlStubException("Cannot read column '" + r.GetName(k) + "': " + e.Message); }
                    }
                    result.Rows.Add(row);
                }
                for (int k = 0; k < n; k++)
                {
                    SqlType type = declared[k] ?? ByValue(result.Rows, k, identity[k] ? SqlType.Int : SqlType.NVarChar);
                    string name = r.GetName(k);
                    if (!name.All(c => char.IsLetterOrDigit(c) || c == '_')) name = ""; // an unnamed expression
                    result.Columns.Add(new ResultColumn { Name = name, Type = type });
                    foreach (object[] row in result.Rows)
                    {
                        try { row[k] = ToNet(row[k], type); }
                        catch (Exception e) when (!(e is SqlStubException))
                        {
                            throw new SqlStubException("Cannot convert the value '" + row[k] + "' of column '" + name + "' to " + type + ".");
                        }
                    }
                }
                result.RowCount = result.Rows.Count;
                return result;
            }
        }

        /// <summary>The type SQL Server would give an expression column, from the values it holds.</summary>
        private static SqlType ByValue(List<object[]> rows, int k, SqlType none)
        {
            bool text = false, real = false, integer = false, big = false, dates = true;
            foreach (object[] row in rows)
            {
                object v = row[k];
                if (v is DBNull) continue;
                if (v is string s) { text = true; dates &= DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _); }
                else if (v is double || v is float || v is decimal) real = true;
                else if (v is DateTime) return SqlType.DateTime;
                else if (v is Guid) return SqlType.UniqueIdentifier;
                else if (v is bool) return SqlType.Bit;
                else if (v is byte[]) throw new SqlStubException("The SQL Server stand-in does not serve binary values.");
                else
                {
                    integer = true;
                    long x = Convert.ToInt64(v);
                    big |= x < int.MinValue || x > int.MaxValue;
                }
            }
            // Text in the stored date form is reported as datetime even for a string expression;
            // SQL Server types an expression by the expression itself, not by its values.
            if (text) return dates && !real && !integer ? SqlType.DateTime : SqlType.NVarChar; // text in the stored date form is a datetime
            return real ? SqlType.Float : integer ? (big ? SqlType.BigInt : SqlType.Int) : none;
        }

        // ---- values ---------------------------------------------------------------------------------------------

        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly DateTime DateZero = new DateTime(1900, 1, 1);
        private static readonly string[] DateFormats =
        {
            "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF"
        };

        private static readonly string[][] Families =
        {
            new[] { "TinyInt", "tinyint" }, new[] { "SmallInt", "smallint" }, new[] { "BigInt", "bigint" },
            new[] { "Int", "int" }, new[] { "Bit", "bit" }, new[] { "Float", "float", "real", "double" },
            new[] { "Decimal", "decimal", "numeric", "money", "smallmoney" },
            new[] { "DateTime", "date", "smalldatetime" }, new[] { "UniqueIdentifier", "uniqueidentifier" },
            new[] { "NVarChar", "nvarchar", "varchar", "nchar", "char", "ntext", "text", "sysname" }
        };

        /// <summary>The SqlType of a T-SQL type name such as "nvarchar(25)" or "DECIMAL(18,2)"; null when unknown.</summary>
        internal static SqlType? Family(string type)
        {
            if (string.IsNullOrEmpty(type)) return null;
            string t = type.Trim().ToLowerInvariant();
            foreach (string[] f in Families)
                for (int k = 1; k < f.Length; k++)
                    if (t.StartsWith(f[k], StringComparison.Ordinal)) return (SqlType)Enum.Parse(typeof(SqlType), f[0]);
            return null;
        }

        /// <summary>A value as SQLite stores it for a T-SQL type: dates as 'yyyy-MM-dd HH:mm:ss.fff' text, Guids as
        /// lower-case text, bit as 0/1, integers as long, float and decimal as double.</summary>
        internal static object ToDb(object v, string type)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            switch (Family(type))
            {
                case SqlType.DateTime: return DateText(v);
                // Guids are stored and returned as lower-case text; SQL Server turns a
                // uniqueidentifier into upper-case text.
                case SqlType.UniqueIdentifier: return GuidText(v);
                case SqlType.Bit: return Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                case SqlType.TinyInt: case SqlType.SmallInt: case SqlType.Int: case SqlType.BigInt:
                    return v is double || v is float || v is decimal ? (long)Math.Truncate(Convert.ToDouble(v, Inv)) : Convert.ToInt64(v, Inv);
                // Decimal is held as double here, so values beyond about 15 significant digits
                // lose exactness, unlike SQL Server's exact decimal.
                case SqlType.Float: case SqlType.Decimal: return Convert.ToDouble(v, Inv);
                case SqlType.NVarChar: return v is string ? v : v is DateTime || v is Guid ? ToDb(v, null) : ToNet(v, SqlType.NVarChar);
            }
            if (v is DateTime) return DateText(v);
            if (v is Guid) return GuidText(v);
            if (v is bool b) return b ? 1L : 0L;
            if (v is double || v is float || v is decimal) return Convert.ToDouble(v, Inv);
            if (v is string || v is byte[]) return v;
            return Convert.ToInt64(v, Inv);
        }

        /// <summary>A value read from SQLite as the .NET type of its column's SqlType.</summary>
        internal static object ToNet(object v, SqlType type)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            switch (type)
            {
                case SqlType.TinyInt: return Convert.ToByte(v, Inv);
                case SqlType.SmallInt: return Convert.ToInt16(v, Inv);
                case SqlType.Int: return Convert.ToInt32(v, Inv);
                case SqlType.BigInt: return Convert.ToInt64(v, Inv);
                case SqlType.Bit: return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v, Inv) != 0;
                case SqlType.Float: return Convert.ToDouble(v, Inv);
                case SqlType.Decimal: return Convert.ToDecimal(v, Inv);
                case SqlType.DateTime: return v is DateTime d ? d : ParseDate(v);
                case SqlType.UniqueIdentifier: return v is Guid g ? g : v is byte[] bytes ? new Guid(bytes) : Guid.Parse(v.ToString().Trim());
                default:
                    if (v is DateTime dt) return dt.ToString(DateFormat, Inv);
                    // A float turned into text keeps all its digits here; SQL Server's default
                    // conversion keeps at most six.
                    if (v is double x) return x.ToString("R", Inv);
                    return Convert.ToString(v, Inv);
            }
        }

        /// <summary>A date as SQL Server reads it: a DateTime, text in a usual form ('' is 1900-01-01) or a number of
        /// days since 1900-01-01.</summary>
        internal static DateTime ParseDate(object v)
        {
            if (v is DateTime d) return d;
            if (!(v is string s)) return DateZero.AddDays(Convert.ToDouble(v, Inv));
            s = s.Trim();
            if (s.Length == 0) return DateZero;
            // Only these forms parse; SQL Server also accepts others, such as ISO 8601 text with a
            // 'T' between date and time.
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out d)) return d;
            throw new SqlStubException("Conversion failed when converting date and/or time from character string '" + s + "'.");
        }

        internal static object DateText(object v) => v is DBNull ? v : ParseDate(v).ToString(DateFormat, Inv);

        internal static object GuidText(object v)
        {
            if (v is DBNull || v is Guid) return v is Guid g ? g.ToString() : v;
            if (v is byte[] b && b.Length == 16) return new Guid(b).ToString();
            if (Guid.TryParse(Convert.ToString(v, Inv).Trim(), out Guid parsed)) return parsed.ToString();
            throw new SqlStubException("Conversion failed when converting from a character string to uniqueidentifier ('" + v + "').");
        }

        private string Snippet(int s, int e)
        {
            int from = s < T.Count ? T[s].Pos : src.Length, to = e < T.Count ? T[e].Pos : src.Length;
            string text = string.Join(" ", src.Substring(from, Math.Max(0, to - from)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return text.Length > 160 ? text.Substring(0, 160) + "..." : text;
        }
    }

    // SQLite functions the translation calls: TSDATE and TSGUID store dates and Guids in one form, NEWID makes one.
    // A returned Exception becomes the SQLite error of the statement.

    [SqliteFunction(Name = "TSDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class TsDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try { return SqlSession.DateText(args[0]); }
            catch (Exception e) { return e; }
        }
    }

    [SqliteFunction(Name = "TSGUID", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class TsGuidFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            try { return SqlSession.GuidText(args[0]); }
            catch (Exception e) { return e; }
        }
    }

    [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class NewIdFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => Guid.NewGuid().ToString();
    }
}
