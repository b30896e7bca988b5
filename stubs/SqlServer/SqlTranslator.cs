// Part of the SQL Server stand-in (stubs/SqlServer) for NormeNo's tests and example: turns the T-SQL that NormeNo
// sends into SQLite's dialect (names, functions, TOP, hints, string +, INSERT/UPDATE/CREATE TABLE). Written for this
// project; not Microsoft's, Mikro's or Genius's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
    public sealed partial class SqlSession
    {
        private enum K { Word, QId, Str, Num, Var, Op }

        private sealed class Tok
        {
            public K Kind;
            public string Text; // a string's value, a quoted name without its quotes
            public int Pos;
        }

        private sealed class Col
        {
            public string Name, Type;
            public bool Identity;
        }

        private List<Tok> T = new List<Tok>();
        private readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<Col>> columns = new Dictionary<string, List<Col>>();
        private HashSet<string> schemas, textColumns;

        private const StringComparison IC = StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// GETDATE becomes local time as text with fractional seconds, whereas SQL Server returns a
        /// datetime value.
        /// </summary>
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        /// <summary>
        /// sys.objects lists only user tables, with just a name and the type 'U'. SQL Server's view
        /// also holds views, procedures and constraints, and has more columns, such as object_id.
        /// </summary>
        private const string SysObjects =
            "(SELECT CASE WHEN instr(m.name,'.')>0 THEN substr(m.name,instr(m.name,'.')+1) ELSE m.name END COLLATE NOCASE AS name," +
            " 'U' AS type FROM main.sqlite_master m WHERE m.type='table' AND m.name NOT LIKE 'sqlite%')";

        /// <summary>
        /// Only these two table hints are recognised and dropped. SQL Server accepts many more,
        /// such as UPDLOCK or HOLDLOCK; any other hint here is passed on to SQLite as text.
        /// </summary>
        private static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "NOLOCK", "INDEX" };

        private static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "REPLACE", "SUBSTRING" };

        // ---- tokens ---------------------------------------------------------------------------------------------

        private static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int start = i;
                K kind;
                string text;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    if (depth > 0) throw new SqlStubException("Missing end comment mark '*/'.");
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') c = s[++i];
                if (c == '\'') { kind = K.Str; text = Quoted(s, ref i, '\''); }
                else if (c == '[') { kind = K.QId; text = Quoted(s, ref i, ']'); }
                else if (c == '"') { kind = K.QId; text = Quoted(s, ref i, '"'); }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    kind = c == '@' ? K.Var : K.Word;
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || "_#$@".IndexOf(s[i]) >= 0);) i++;
                    text = s.Substring(start, i - start);
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
                {
                    kind = K.Num;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                        for (i += 2; i < n && char.IsDigit(s[i]);) i++;
                    text = s.Substring(start, i - start);
                }
                else
                {
                    kind = K.Op;
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    text = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" ? two : c.ToString();
                    i += text.Length;
                }
                list.Add(new Tok { Kind = kind, Text = text, Pos = start });
            }
            return list;
        }

        private static string Quoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder();
            for (i++; ; i++)
            {
                if (i >= s.Length) throw new SqlStubException("Unclosed quotation mark after the character string '" + sb + "'.");
                if (s[i] != close) sb.Append(s[i]);
                else if (i + 1 < s.Length && s[i + 1] == close) sb.Append(s[i++]);
                else { i++; return sb.ToString(); }
            }
        }

        private bool IsOp(int i, string op) => i >= 0 && i < T.Count && T[i].Kind == K.Op && T[i].Text == op;
        private bool IsWord(int i, string w) => i >= 0 && i < T.Count && T[i].Kind == K.Word && T[i].Text.Equals(w, IC);
        private bool IsName(int i) => i >= 0 && i < T.Count && (T[i].Kind == K.Word || T[i].Kind == K.QId);
        private string Up(int i) => i >= 0 && i < T.Count && T[i].Kind == K.Word ? T[i].Text.ToUpperInvariant() : "";
        private bool IsHint(int i) => i < T.Count && T[i].Kind == K.Word && Hints.Contains(T[i].Text);
        private static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        private static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
        private static SqlStubException NotServed(string what) => new SqlStubException("The SQL Server stand-in does not serve " + what + ".");

        private int Close(int open)
        {
            for (int j = open, depth = 0; j < T.Count; j++)
                if (IsOp(j, "(")) depth++;
                else if (IsOp(j, ")") && --depth == 0) return j;
            throw new SqlStubException("Incorrect syntax: a '(' is not closed.");
        }

        private int OpenOf(int close)
        {
            for (int j = close, depth = 0; j >= 0; j--)
                if (IsOp(j, ")")) depth++;
                else if (IsOp(j, "(") && --depth == 0) return j;
            return -1;
        }

        /// <summary>The comma-separated parts of [a, b) outside parentheses.</summary>
        private List<(int a, int b)> Split(int a, int b)
        {
            var parts = new List<(int a, int b)>();
            int start = a, depth = 0;
            for (int j = a; j < b; j++)
                if (IsOp(j, "(")) depth++;
                else if (IsOp(j, ")")) depth--;
                else if (depth == 0 && IsOp(j, ",")) { parts.Add((start, j)); start = j + 1; }
            if (b > start) parts.Add((start, b));
            return parts;
        }

        /// <summary>The first w in [a, b) outside parentheses, or b.</summary>
        private int FindWord(int a, int b, string w)
        {
            for (int j = a, depth = 0; j < b; j++)
                if (IsOp(j, "(")) depth++;
                else if (IsOp(j, ")")) depth--;
                else if (depth == 0 && IsWord(j, w)) return j;
            return b;
        }

        /// <summary>A type's text, such as "nvarchar(25)" or "decimal(18,2)".</summary>
        private string TypeText(int a, int b) => string.Concat(T.Skip(a).Take(b - a).Select(t => t.Text)).ToLowerInvariant();

        // ---- names ----------------------------------------------------------------------------------------------

        /// <summary>The parts of the dotted name at p (Catalog..Table gives an empty part); p moves past it.</summary>
        private List<string> NameAt(ref int p)
        {
            var parts = new List<string> { T[p].Text };
            for (p++; IsOp(p, ".");)
                if (IsOp(p + 1, ".")) { parts.Add(""); p++; }
                else if (IsName(p + 1)) { parts.Add(T[p + 1].Text); p += 2; }
                else break;
            return parts;
        }

        /// <summary>A table's SQLite name: schema dbo drops away, another schema stays in it ("GENIUS3.CUSTOMER").</summary>
        private static string Tbl(string schema, string name) => schema.Length == 0 || schema.Equals("dbo", IC) ? name : schema + "." + name;

        private string Db(string catalog)
        {
            if (catalog.Equals(Catalog, IC)) return "main";
            if (attached.Add(catalog))
            {
                try { Meta("ATTACH DATABASE " + Lit(engine.FileOf(catalog)) + " AS " + Q(catalog)); } // binds no variables
                catch { attached.Remove(catalog); throw; }
            }
            return catalog;
        }

        /// <summary>The table named at p (one to three parts, then any table hints); p moves past it.</summary>
        private string TableAt(ref int p, out string db, out string table)
        {
            if (!IsName(p)) throw new SqlStubException("Incorrect syntax: a table name is missing" + (p < T.Count ? " near '" + T[p].Text + "'." : "."));
            var n = NameAt(ref p);
            if (n.Count > 3) throw new SqlStubException("Invalid object name '" + string.Join(".", n) + "'.");
            db = n.Count == 3 ? Db(n[0]) : "main";
            table = n.Count == 1 ? n[0] : Tbl(n[n.Count - 2], n[n.Count - 1]);
            if (IsWord(p, "WITH") && IsOp(p + 1, "(") && IsHint(p + 2)) p = Close(p + 1) + 1;
            else if (IsOp(p, "(") && IsHint(p + 1)) p = Close(p) + 1;
            return Q(db) + "." + Q(table);
        }

        /// <summary>A dotted name in an expression: schema.table, alias.column, catalog.schema.table, ...</summary>
        private string Resolve(List<string> n)
        {
            string first = n[0].ToUpperInvariant();
            switch (n.Count)
            {
                case 1: return Q(n[0]);
                case 2:
                    if (first == "DBO") return Q(n[1]);
                    if (first == "SYS")
                    {
                        if (n[1].Equals("objects", IC)) return SysObjects;
                        throw NotServed(n[0] + "." + n[1]);
                    }
                    return IsSchema(n[0]) ? Q(n[0] + "." + n[1]) : Q(n[0]) + "." + Q(n[1]);
                case 3:
                    if (first == "DBO") return Q(n[1]) + "." + Q(n[2]);
                    if (IsSchema(n[0])) return Q(n[0] + "." + n[1]) + "." + Q(n[2]);
                    return Q(Db(n[0])) + "." + Q(Tbl(n[1], n[2]));
                case 4: return Q(Db(n[0])) + "." + Q(Tbl(n[1], n[2])) + "." + Q(n[3]);
            }
            throw new SqlStubException("Invalid name '" + string.Join(".", n) + "'.");
        }

        /// <summary>Whether the current catalog has tables of this schema (so GENIUS3.X is a table, TH.ID a column).</summary>
        private bool IsSchema(string name)
        {
            if (schemas == null)
            {
                schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (object[] r in Meta("SELECT name FROM main.sqlite_master WHERE type='table' AND name LIKE '%.%'"))
                    schemas.Add(((string)r[0]).Split('.')[0]);
            }
            return schemas.Contains(name);
        }

        private List<Col> Columns(string db, string table)
        {
            string key = (db + "|" + table).ToUpperInvariant();
            if (!columns.TryGetValue(key, out List<Col> cols))
                columns[key] = cols = Meta("PRAGMA " + Q(db) + ".table_info(" + Q(table) + ")").Select(r => new Col
                {
                    Name = (string)r[1],
                    Type = (string)r[2],
                    Identity = Convert.ToInt64(r[5]) > 0 && ((string)r[2]).Equals("INTEGER", IC)
                }).ToList();
            return cols;
        }

        private bool IsTextColumn(string name)
        {
            if (textColumns == null)
            {
                textColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (object[] r in Meta("SELECT name FROM main.sqlite_master WHERE type='table'"))
                    foreach (Col c in Columns("main", (string)r[0]))
                        if (Family(c.Type) == SqlType.NVarChar) textColumns.Add(c.Name);
            }
            return textColumns.Contains(name);
        }

        private void ResetCaches()
        {
            schemas = textColumns = null;
            columns.Clear();
        }

        /// <summary>A table name given as text ('[dbo].[T]', 'GENIUS3.X') as the SQLite table it is, or null.</summary>
        private string TableOf(string text)
        {
            var n = text.Split('.').Select(x => x.Trim().Trim('[', ']', '"')).ToList();
            string name = n.Count == 1 ? n[0] : Tbl(n[n.Count - 2], n[n.Count - 1]);
            var r = Meta("SELECT name FROM main.sqlite_master WHERE type='table' AND name=" + Lit(name) + " COLLATE NOCASE");
            return r.Count == 0 ? null : (string)r[0][0];
        }

        private string VarName(string name)
        {
            string u = name.ToUpperInvariant();
            if (!vars.ContainsKey(u)) throw new SqlStubException("Must declare the scalar variable \"" + name + "\".");
            return u;
        }

        private string VarSql(string name)
        {
            // Only @@TRANCOUNT is served, from the session's own counter. Every other @@ name
            // throws, though SQL Server serves others such as @@ROWCOUNT and @@IDENTITY.
            if (name.Equals("@@TRANCOUNT", IC)) return trancount.ToString();
            if (name.StartsWith("@@")) throw NotServed(name);
            string u = VarName(name);
            used.Add(u);
            return u;
        }

        // ---- expressions ----------------------------------------------------------------------------------------

        /// <summary>Translates the tokens [a, b); a SELECT TOP n in them gets its LIMIT at the end.</summary>
        private string Tr(int a, int b)
        {
            var sb = new StringBuilder();
            string limit = null;
            for (int i = a; i < b; i++)
            {
                Tok t = T[i];
                switch (t.Kind)
                {
                    case K.Str: sb.Append(Lit(t.Text)); break;
                    case K.Num: sb.Append(t.Text); break;
                    case K.Var: sb.Append(VarSql(t.Text)); break;
                    case K.Op:
                        if (t.Text == "(")
                        {
                            int c = Close(i);
                            if (!IsHint(i + 1)) sb.Append('(').Append(Tr(i + 1, c)).Append(')');
                            i = c;
                        }
                        else if (t.Text == "+" && (IsText(i - 1, true) || IsText(i + 1, false))) sb.Append("||");
                        else sb.Append(t.Text);
                        break;
                    default: i = Word(i, sb, ref limit) - 1; break;
                }
                sb.Append(' ');
            }
            if (limit != null) sb.Append("LIMIT ").Append(limit);
            return sb.ToString();
        }

        private int Word(int i, StringBuilder sb, ref string limit)
        {
            string u = Up(i);
            if (u == "SELECT")
            {
                int p = i + 1;
                sb.Append("SELECT ");
                if (IsWord(p, "DISTINCT")) { sb.Append("DISTINCT "); p++; }
                limit = Top(ref p) ?? limit;
                return p;
            }
            if (u == "WITH" && IsOp(i + 1, "(") && IsHint(i + 2)) return Close(i + 1) + 1; // table hints
            int next = i;
            var n = NameAt(ref next);
            string last = n[n.Count - 1];
            if (IsOp(next, "(") && !IsHint(next + 1) && (T[next - 1].Kind == K.Word || last.Equals("fn_KurBul", IC)))
                return Function(last, next, sb);
            sb.Append(n.Count == 1 && T[i].Kind == K.Word ? T[i].Text : Resolve(n));
            return next;
        }

        /// <summary>TOP n (or TOP (n)) at p, as a LIMIT; null when there is none.</summary>
        private string Top(ref int p)
        {
            if (!IsWord(p, "TOP")) return null;
            string n;
            if (IsOp(p + 1, "(")) { int c = Close(p + 1); n = Tr(p + 2, c); p = c + 1; }
            else { n = T[p + 1].Kind == K.Var ? VarSql(T[p + 1].Text) : T[p + 1].Text; p += 2; }
            // TOP ... PERCENT and TOP ... WITH TIES throw here, though SQL Server serves both.
            if (IsWord(p, "PERCENT") || IsWord(p, "WITH") && IsWord(p + 1, "TIES")) throw NotServed("TOP ... " + T[p].Text);
            return n;
        }

        private int Function(string name, int open, StringBuilder sb)
        {
            int c = Close(open);
            var args = Split(open + 1, c);
            string A(int k) => k < args.Count ? Tr(args[k].a, args[k].b) : throw new SqlStubException(name + " needs more arguments.");
            string f = name.ToUpperInvariant();
            switch (f)
            {
                case "ISNULL": sb.Append("IFNULL(").Append(A(0)).Append(',').Append(A(1)).Append(')'); break;
                case "GETDATE": sb.Append(Now); break;
                // last_insert_rowid() counts inserts into any rowid table and gives 0 when there
                // was none. SQL Server's SCOPE_IDENTITY gives NULL when no identity value was made
                // in the scope.
                case "SCOPE_IDENTITY": sb.Append("last_insert_rowid()"); break;
                case "SUBSTRING": sb.Append("substr(").Append(A(0)).Append(',').Append(A(1)).Append(',').Append(A(2)).Append(')'); break;
                case "CONVERT":
                    // A CONVERT with a style argument throws here, though SQL Server accepts
                    // styles.
                    if (args.Count != 2) throw NotServed("CONVERT with a style");
                    sb.Append(ConvertTo(args[0].a, args[0].b, args[1].a, args[1].b));
                    break;
                case "IDENT_CURRENT":
                    // IDENT_CURRENT takes only a string literal here; SQL Server accepts any
                    // string expression.
                    string table = TableOf(TextArg(args, f));
                    bool identity = table != null && Meta("SELECT sql FROM main.sqlite_master WHERE name=" + Lit(table))[0][0].ToString().IndexOf("AUTOINCREMENT", IC) >= 0;
                    sb.Append(identity ? "IFNULL((SELECT seq FROM main.sqlite_sequence WHERE name=" + Lit(table) + "),1)" : "NULL");
                    break;
                case "FN_KURBUL": // Mikro's rate look-up: the latest rate of the currency on or before the date, of the calculation way
                    sb.Append("(SELECT CASE ").Append(A(2)).Append(" WHEN 1 THEN dov_fiyat1 WHEN 2 THEN dov_fiyat2 WHEN 3 THEN dov_fiyat3")
                      .Append(" WHEN 4 THEN dov_fiyat4 END FROM DOVIZ_KURLARI WHERE dov_no=").Append(A(1))
                      .Append(" AND dov_tarih<=TSDATE(").Append(A(0)).Append(") ORDER BY dov_tarih DESC, rowid DESC LIMIT 1)");
                    break;
                default: sb.Append(name).Append('(').Append(Tr(open + 1, c)).Append(')'); break;
            }
            return c + 1;
        }

        private string TextArg(List<(int a, int b)> args, string function)
        {
            if (args.Count == 0 || args[0].b != args[0].a + 1 || T[args[0].a].Kind != K.Str) throw NotServed(function + " of anything but a string literal");
            return T[args[0].a].Text;
        }

        /// <summary>CONVERT of the expression [ea, eb) to the type [ta, tb).</summary>
        private string ConvertTo(int ta, int tb, int ea, int eb)
        {
            string type = TypeText(ta, tb);
            SqlType? f = Family(type);
            if (f == SqlType.NVarChar)
            {
                // a decimal shown as text keeps its scale: CONVERT(NVARCHAR, CONVERT(DECIMAL(18,2), 12.5)) is '12.50'
                int scale = DecimalScale(ea, eb, out int ia, out int ib);
                // The text has no length limit. In SQL Server, CONVERT to NVARCHAR without a
                // length means 30 characters.
                if (scale < 0) return "CAST(" + Tr(ea, eb) + " AS TEXT)";
                return "CASE WHEN " + Tr(ia, ib) + " IS NULL THEN NULL ELSE printf('%." + scale + "f'," + Tr(ia, ib) + ") END";
            }
            string x = Tr(ea, eb);
            switch (f)
            {
                // SQLite's CAST AS INTEGER turns non-numeric text into 0 or its leading number.
                // SQL Server raises a conversion error for such text.
                case SqlType.TinyInt: case SqlType.SmallInt: case SqlType.Int: case SqlType.BigInt: return "CAST(" + x + " AS INTEGER)";
                case SqlType.Bit: return "(CAST(" + x + " AS REAL)<>0)";
                case SqlType.Float: return "CAST(" + x + " AS REAL)";
                // The result is a binary floating value rounded to the scale, not SQL Server's
                // exact decimal.
                case SqlType.Decimal: return "round(CAST(" + x + " AS REAL)," + Scale(type) + ")";
                case SqlType.DateTime: return "TSDATE(" + x + ")";
                case SqlType.UniqueIdentifier: return "TSGUID(" + x + ")";
            }
            throw NotServed("CONVERT to " + type);
        }

        private static int Scale(string type)
        {
            int comma = type.IndexOf(',');
            return comma < 0 ? 0 : int.Parse(type.Substring(comma + 1).TrimEnd(')'));
        }

        /// <summary>When [a, b) is CONVERT to decimal(p,s): s, and the inner expression; else -1.</summary>
        private int DecimalScale(int a, int b, out int ia, out int ib)
        {
            ia = ib = 0;
            if (!IsWord(a, "CONVERT") || !IsOp(a + 1, "(") || Close(a + 1) != b - 1) return -1;
            var args = Split(a + 2, b - 1);
            if (args.Count != 2) return -1;
            string type = TypeText(args[0].a, args[0].b);
            ia = args[1].a;
            ib = args[1].b;
            return Family(type) == SqlType.Decimal ? Scale(type) : -1;
        }

        /// <summary>Whether the operand beside a '+' (left of it: the token before; right: the token after) is text,
        /// making the '+' a concatenation.</summary>
        private bool IsText(int i, bool left)
        {
            if (i < 0 || i >= T.Count) return false;
            Tok t = T[i];
            switch (t.Kind)
            {
                case K.Str: return true;
                case K.Var: return varTypes.TryGetValue(t.Text.ToUpperInvariant(), out string type) && Family(type) == SqlType.NVarChar;
                case K.Op:
                    if (!left || t.Text != ")") return false;
                    int open = OpenOf(i);
                    return open > 0 && IsTextFunction(open - 1);
                case K.Num: return false;
            }
            if (left) return IsTextColumn(t.Text);
            int p = i;
            var n = NameAt(ref p);
            return IsOp(p, "(") ? IsTextFunction(p - 1) : IsTextColumn(n[n.Count - 1]);
        }

        private bool IsTextFunction(int i)
        {
            string f = Up(i);
            if (TextFunctions.Contains(f)) return true;
            if (f == "CONVERT") return Family(Up(i + 2)) == SqlType.NVarChar;
            return (f == "ISNULL" || f == "COALESCE") && IsText(i + 2, false);
        }

        /// <summary>An expression stored into a column: datetime and uniqueidentifier columns get one stored form.</summary>
        private static string Wrap(string columnType, string sql)
        {
            switch (Family(columnType))
            {
                case SqlType.DateTime: return "TSDATE(" + sql + ")";
                case SqlType.UniqueIdentifier: return "TSGUID(" + sql + ")";
                default: return sql;
            }
        }

        // ---- INSERT, UPDATE, CREATE -----------------------------------------------------------------------------

        private string InsertSql(int s, int e)
        {
            int p = IsWord(s + 1, "INTO") ? s + 2 : s + 1;
            string target = TableAt(ref p, out string db, out string table);
            List<Col> cols = Columns(db, table);
            if (cols.Count == 0) throw new SqlStubException("Invalid object name '" + table + "'.");
            List<string> names;
            if (IsOp(p, "(") && !IsWord(p + 1, "SELECT"))
            {
                int c = Close(p);
                names = Split(p + 1, c).Select(r => T[r.b - 1].Text).ToList();
                p = c + 1;
            }
            else names = cols.Where(x => !x.Identity).Select(x => x.Name).ToList();
            var types = names.Select(name => cols.FirstOrDefault(x => x.Name.Equals(name, IC))?.Type).ToList();
            var sb = new StringBuilder("INSERT INTO ").Append(target).Append(" (").Append(string.Join(",", names.Select(Q))).Append(") ");
            if (IsWord(p, "VALUES"))
            {
                sb.Append("VALUES ");
                for (p++; ; p++)
                {
                    if (!IsOp(p, "(")) throw new SqlStubException("Incorrect syntax in the VALUES of the INSERT into " + table + ".");
                    int c = Close(p);
                    var values = Split(p + 1, c);
                    if (values.Count != names.Count)
                        throw new SqlStubException("The INSERT into " + table + " names " + names.Count + " columns but gives " + values.Count + " values.");
                    sb.Append('(').Append(string.Join(",", values.Select((r, k) => Wrap(types[k], Tr(r.a, r.b))))).Append(')');
                    p = c + 1;
                    if (!IsOp(p, ",")) break;
                    sb.Append(',');
                }
                if (p < e) throw new SqlStubException("Incorrect syntax near '" + T[p].Text + "' after the VALUES of the INSERT into " + table + ".");
                return sb.ToString();
            }
            if (!IsWord(p, "SELECT")) throw NotServed("INSERT without VALUES or SELECT");
            int q = p + 1;
            if (IsWord(q, "DISTINCT")) { sb.Append("SELECT DISTINCT "); q++; }
            else sb.Append("SELECT ");
            string top = Top(ref q);
            int from = FindWord(q, e, "FROM");
            var items = Split(q, from);
            if (items.Count == types.Count)
                sb.Append(string.Join(",", items.Select((r, k) => Wrap(types[k], Tr(r.a, IsWord(r.b - 2, "AS") ? r.b - 2 : r.b)))));
            else sb.Append(Tr(q, from));
            return sb.Append(' ').Append(Tr(from, e)).Append(top != null ? " LIMIT " + top : "").ToString();
        }

        private string UpdateSql(int s, int e)
        {
            int p = s + 1;
            string target = TableAt(ref p, out string db, out string table);
            if (!IsWord(p, "SET")) throw NotServed("UPDATE of anything but a table name followed by SET");
            int end = Math.Min(FindWord(p + 1, e, "WHERE"), FindWord(p + 1, e, "FROM"));
            // UPDATE ... FROM throws, though SQL Server supports it.
            if (IsWord(end, "FROM")) throw NotServed("UPDATE ... FROM");
            List<Col> cols = Columns(db, table);
            var sets = Split(p + 1, end).Select(r =>
            {
                int eq = r.a;
                while (eq < r.b && !IsOp(eq, "=")) eq++;
                if (eq >= r.b || T[r.a].Kind == K.Var) throw NotServed("this SET item of an UPDATE (" + Snippet(r.a, r.b) + ")");
                bool compound = T[eq - 1].Kind == K.Op; // col += expr
                string name = T[compound ? eq - 2 : eq - 1].Text;
                string value = compound ? Q(name) + T[eq - 1].Text + "(" + Tr(eq + 1, r.b) + ")" : Tr(eq + 1, r.b);
                return Q(name) + "=" + Wrap(cols.FirstOrDefault(x => x.Name.Equals(name, IC))?.Type, value);
            }).ToList();
            return "UPDATE " + target + " SET " + string.Join(",", sets) + " " + Tr(end, e);
        }

        private void Create(int s, int e)
        {
            int p = s + 1;
            if (IsWord(p, "TABLE"))
            {
                p++;
                string target = TableAt(ref p, out _, out _);
                if (!IsOp(p, "(")) throw NotServed("CREATE TABLE without its column list");
                int c = Close(p);
                bool hasIdentity = false;
                for (int k = p; k < c; k++) hasIdentity |= IsWord(k, "IDENTITY");
                var defs = new List<string>();
                string identity = null;
                foreach (var r in Split(p + 1, c))
                {
                    int q = IsWord(r.a, "CONSTRAINT") ? r.a + 2 : r.a;
                    string w = Up(q);
                    if (w == "PRIMARY" || w == "UNIQUE")
                    {
                        while (q < r.b && !IsOp(q, "(")) q++;
                        var keys = Split(q + 1, Close(q)).Select(k => T[k.a].Text).ToList();
                        if (w == "PRIMARY" && identity != null && keys.Count == 1 && keys[0].Equals(identity, IC)) continue;
                        // On a table with an IDENTITY column, a PRIMARY KEY constraint becomes
                        // UNIQUE, because the identity column takes SQLite's primary key. SQL
                        // Server keeps it as the primary key.
                        defs.Add((w == "PRIMARY" && !hasIdentity ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(",", keys.Select(Q)) + ")");
                    }
                    else if (w != "INDEX" && w != "CHECK" && w != "FOREIGN")
                    {
                        defs.Add(ColumnDef(r.a, r.b, hasIdentity, out bool isIdentity));
                        if (isIdentity) identity = T[r.a].Text;
                    }
                }
                Run("CREATE TABLE " + target + " (" + string.Join(", ", defs) + ")");
            }
            else throw NotServed("CREATE " + T[s + 1].Text);
            ResetCaches();
        }

        /// <summary>One column of CREATE TABLE. An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY
        /// AUTOINCREMENT; the others keep their T-SQL type as declared type; text columns compare case-insensitively.</summary>
        private string ColumnDef(int a, int b, bool hasIdentity, out bool identity)
        {
            string name = T[a].Text;
            int q = a + 2;
            if (IsOp(q, "(")) q = Close(q) + 1;
            string type = TypeText(a + 1, q);
            if (Family(type) == null) throw NotServed("the column type '" + type + "' (column " + name + ")");
            bool notNull = false, key = false, unique = false;
            string dflt = null;
            identity = false;
            while (q < b)
            {
                string w = Up(q);
                // IDENTITY's seed and increment are skipped. AUTOINCREMENT always starts at 1 and
                // steps by 1, whereas SQL Server honours IDENTITY(seed, increment).
                if (w == "IDENTITY") { identity = true; q = IsOp(q + 1, "(") ? Close(q + 1) + 1 : q + 1; }
                else if (w == "NOT" && IsWord(q + 1, "NULL")) { notNull = true; q += 2; }
                else if (w == "PRIMARY" && IsWord(q + 1, "KEY")) { key = true; q += 2; }
                else if (w == "UNIQUE") { unique = true; q++; }
                else if (w == "CONSTRAINT" || w == "COLLATE") q += 2;
                else if (w == "NULL" || w == "CLUSTERED" || w == "NONCLUSTERED" || w == "ROWGUIDCOL" || w == "SPARSE") q++;
                else if (w == "DEFAULT")
                {
                    int d = ++q;
                    if (IsOp(q, "(")) q = Close(q) + 1;
                    else
                    {
                        if (IsOp(q, "-")) q++;
                        q++;
                        if (IsOp(q, "(")) q = Close(q) + 1;
                    }
                    dflt = Wrap(type, Tr(d, q));
                }
                else throw NotServed("'" + T[q].Text + "' in the definition of column " + name);
            }
            if (identity) return Q(name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            return Q(name) + " " + type + (key ? hasIdentity ? " UNIQUE" : " PRIMARY KEY" : "") + (unique ? " UNIQUE" : "") +
                   (notNull ? " NOT NULL" : "") + (dflt != null ? " DEFAULT (" + dflt + ")" : "") +
                   (Family(type) == SqlType.NVarChar ? " COLLATE NOCASE" : "");
        }
    }
}
