// Stand-in for Microsoft SQL Server, which these machines cannot run: the storage side.
// It reads the CREATE TYPE / CREATE TABLE statements of a schema file, keeps rows in memory,
// converts values to the declared column types and runs the statements that the database
// classes build (the sys.table_types column query, INSERT ... SELECT ... FROM @rows and
// UPDATE / SELECT / DELETE joined to a table-valued parameter). Anything else is a SQL error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class SqlError : Exception
    {
        public SqlError(int number, byte severity, string message) : base(message)
        {
            Number = number;
            Severity = severity;
        }

        public int Number { get; }
        public byte Severity { get; }
    }

    public class Column
    {
        public string Name;
        public string Type;        // bigint, int, bit, decimal, date, nvarchar
        public int Length = -1;    // nvarchar length, -1 for max
        public byte Precision = 18;
        public byte Scale;
        public bool PrimaryKey;
    }

    public class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();

        public int Ordinal(string column)
        {
            int ordinal = Columns.FindIndex(q => string.Equals(q.Name, column, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new SqlError(207, 16, $"Invalid column name '{column}'.");
            return ordinal;
        }
    }

    public class Result
    {
        public List<Column> Columns;   // null when the statement gives no result set
        public List<object[]> Rows = new List<object[]>();
        public long RowCount;
    }

    public class Database
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Join = @"FROM\s+(?<table>\S+)\s+(?<ta>\w+)\s+INNER\s+JOIN\s+(?<var>@\w+)\s+(?<va>\w+)\s+ON\s+(?<left>\S+)\s*=\s*(?<right>\S+?)\s*;?\s*$";
        private static readonly Regex TableTypesQuery = new Regex(@"^\s*SELECT\s+c\.name\s+AS\s+ColumnName\s+FROM\s+sys\.table_types\s", Options);
        private static readonly Regex InsertSelect = new Regex(@"^\s*INSERT\s+INTO\s+(?<table>\S+)\s*\((?<cols>[^)]*)\)\s*SELECT\s+(?<src>.+?)\s+FROM\s+(?<var>@\w+)\s*;?\s*$", Options);
        private static readonly Regex UpdateJoin = new Regex(@"^\s*UPDATE\s+(?<target>\w+)\s+SET\s+(?<sets>.+?)\s+" + Join, Options);
        private static readonly Regex SelectJoin = new Regex(@"^\s*SELECT\s+(?<cols>.+?)\s+" + Join, Options);
        private static readonly Regex DeleteJoin = new Regex(@"^\s*DELETE\s+(?<target>\w+)\s+" + Join, Options);
        private static readonly Regex CreateObject = new Regex(@"CREATE\s+(?<kind>TYPE|TABLE)\s+(?<name>\S+)\s+(AS\s+TABLE\s*)?\(", Options);
        private static readonly Regex ColumnDefinition = new Regex(@"^\s*(?<name>\[[^\]]+\]|\w+)\s+(?<type>\w+)\s*(\((?<args>[^)]*)\))?(?<rest>.*)$", Options);

        private readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Table> _types = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public readonly object Sync = new object();

        public static Database Load(string schemaPath)
        {
            var database = new Database();
            string text = Regex.Replace(File.ReadAllText(schemaPath), @"--[^\n]*", "");
            foreach (Match match in CreateObject.Matches(text))
            {
                int start = match.Index + match.Length, depth = 1, end = start;
                while (depth > 0)
                {
                    depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
                    end++;
                }
                var table = new Table { Name = ObjectName(match.Groups["name"].Value) };
                foreach (string definition in SplitTopLevel(text.Substring(start, end - 1 - start)))
                    table.Columns.Add(ParseColumn(definition));
                (match.Groups["kind"].Value.ToUpper() == "TYPE" ? database._types : database._tables)[table.Name] = table;
            }
            return database;
        }

        public Table TableType(string schema, string name)
        {
            if (_types.TryGetValue(schema + "." + name, out Table type))
                return type;
            throw new SqlError(2715, 16, $"Column, parameter, or variable: cannot find data type {schema}.{name}.");
        }

        public Result Execute(string sql, Dictionary<string, object> parameters, List<Action> undo)
        {
            lock (Sync)
            {
                Match match;
                if (TableTypesQuery.IsMatch(sql))
                {
                    Table type = TableType((string)Parameter(parameters, "@schemaName"), (string)Parameter(parameters, "@tableTypeName"));
                    var result = new Result { Columns = new List<Column> { new Column { Name = "ColumnName", Type = "nvarchar", Length = 128 } } };
                    result.Rows.AddRange(type.Columns.Select(q => new object[] { q.Name }));
                    result.RowCount = result.Rows.Count;
                    return result;
                }
                if ((match = InsertSelect.Match(sql)).Success)
                    return Insert(match, parameters, undo);
                if ((match = UpdateJoin.Match(sql)).Success)
                    return Update(match, parameters, undo);
                if ((match = SelectJoin.Match(sql)).Success)
                    return Select(match, parameters);
                if ((match = DeleteJoin.Match(sql)).Success)
                    return Delete(match, parameters, undo);
                throw new SqlError(102, 15, "Incorrect syntax: this server runs only the statements of the form database classes.");
            }
        }

        private Result Insert(Match match, Dictionary<string, object> parameters, List<Action> undo)
        {
            Table table = GetTable(match.Groups["table"].Value);
            Table rows = (Table)Parameter(parameters, match.Groups["var"].Value);
            int[] targets = SplitTopLevel(match.Groups["cols"].Value).Select(q => table.Ordinal(ObjectName(q))).ToArray();
            int[] sources = SplitTopLevel(match.Groups["src"].Value).Select(q => rows.Ordinal(ObjectName(q))).ToArray();
            if (targets.Length != sources.Length)
                throw new SqlError(120, 15, "The select list for the INSERT statement contains a different number of items than the insert list.");
            int key = table.Columns.FindIndex(q => q.PrimaryKey);
            var keys = new HashSet<object>(key < 0 ? new object[0] : table.Rows.Select(q => q[key]));
            var added = new List<object[]>();
            foreach (object[] source in rows.Rows)
            {
                var row = new object[table.Columns.Count];
                for (int i = 0; i < targets.Length; i++)
                    row[targets[i]] = Convert(source[sources[i]], table.Columns[targets[i]]);
                if (key >= 0 && row[key] == null)
                    throw new SqlError(515, 16, $"Cannot insert the value NULL into column '{table.Columns[key].Name}', table '{table.Name}'; column does not allow nulls. INSERT fails.");
                if (key >= 0 && !keys.Add(row[key]))
                    throw new SqlError(2627, 14, $"Violation of PRIMARY KEY constraint 'PK_{table.Name}'. Cannot insert duplicate key in object '{table.Name}'. The duplicate key value is ({row[key]}).");
                added.Add(row);
            }
            table.Rows.AddRange(added);
            undo.Add(() => table.Rows.RemoveAll(q => added.Contains(q)));
            return new Result { RowCount = added.Count };
        }

        private Result Update(Match match, Dictionary<string, object> parameters, List<Action> undo)
        {
            var join = new JoinedRows(this, match, parameters);
            if (!match.Groups["target"].Value.Equals(join.TableAlias, StringComparison.OrdinalIgnoreCase))
                throw new SqlError(4104, 16, $"The multi-part identifier \"{match.Groups["target"].Value}\" could not be bound.");
            var assignments = SplitTopLevel(match.Groups["sets"].Value).Select(q => q.Split('=')).Select(q => (Target: join.Reference(q[0]), Source: join.Reference(q[1]))).ToList();
            var updated = new Dictionary<object[], object[]>();
            Action restore = () =>
            {
                foreach (var pair in updated)
                    Array.Copy(pair.Value, pair.Key, pair.Key.Length);
            };
            try
            {
                foreach (var (tableRow, parameterRow) in join.Pairs())
                {
                    if (!updated.ContainsKey(tableRow))
                        updated[tableRow] = (object[])tableRow.Clone();
                    foreach (var (target, source) in assignments)
                        tableRow[target.Ordinal] = Convert(join.Value(source, tableRow, parameterRow), join.Table.Columns[target.Ordinal]);
                }
            }
            catch
            {
                restore();
                throw;
            }
            undo.Add(restore);
            return new Result { RowCount = updated.Count };
        }

        private Result Select(Match match, Dictionary<string, object> parameters)
        {
            var join = new JoinedRows(this, match, parameters);
            var columns = SplitTopLevel(match.Groups["cols"].Value).Select(join.Reference).ToList();
            var result = new Result { Columns = columns.Select(q => q.Column).ToList() };
            foreach (var (tableRow, parameterRow) in join.Pairs())
                result.Rows.Add(columns.Select(q => join.Value(q, tableRow, parameterRow)).ToArray());
            result.RowCount = result.Rows.Count;
            return result;
        }

        private Result Delete(Match match, Dictionary<string, object> parameters, List<Action> undo)
        {
            var join = new JoinedRows(this, match, parameters);
            var deleted = join.Pairs().Select(q => q.TableRow).Distinct().ToList();
            join.Table.Rows.RemoveAll(q => deleted.Contains(q));
            undo.Add(() => join.Table.Rows.AddRange(deleted));
            return new Result { RowCount = deleted.Count };
        }

        // Converts a value to the type of a column, as SQL Server converts on assignment.
        public static object Convert(object value, Column column)
        {
            if (value == null || value is DBNull)
                return null;
            string text = value as string;
            switch (column.Type)
            {
                case "bigint":
                case "int":
                    // In this stub, int and bigint are both held as long with no 32-bit range
                    // check, unlike SQL Server, which raises an arithmetic overflow error for an
                    // int value outside that range.
                    return text != null ? long.Parse(text.Trim(), CultureInfo.InvariantCulture) : System.Convert.ToInt64(value);
                case "bit":
                    if (text == null)
                        return System.Convert.ToBoolean(value);
                    text = text.Trim();
                    // In this stub, a string other than 0, 1, true or false makes bool.Parse throw
                    // FormatException, whereas SQL Server converts a nonzero numeric string such
                    // as '2' to 1.
                    return text == "1" || (text != "0" && bool.Parse(text));
                case "decimal":
                    decimal number = text != null ? decimal.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(value);
                    number = Math.Round(number, column.Scale, MidpointRounding.AwayFromZero);
                    if (Math.Abs(number) >= (decimal)Math.Pow(10, column.Precision - column.Scale))
                        throw new SqlError(8115, 16, $"Arithmetic overflow error converting to data type decimal({column.Precision}, {column.Scale}).");
                    return number;
                case "date":
                    if (text == null)
                        return ((DateTime)value).Date;
                    if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)
                        || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        return date.Date;
                    throw new SqlError(241, 16, "Conversion failed when converting date and/or time from character string.");
                default:
                    text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                    if (column.Length >= 0 && text.Length > column.Length)
                        throw new SqlError(8152, 16, $"String or binary data would be truncated in column '{column.Name}'.");
                    return text;
            }
        }

        private Table GetTable(string name)
        {
            if (_tables.TryGetValue(ObjectName(name), out Table table))
                return table;
            throw new SqlError(208, 16, $"Invalid object name '{name}'.");
        }

        private static object Parameter(Dictionary<string, object> parameters, string name)
        {
            if (parameters.TryGetValue(name, out object value))
                return value;
            throw new SqlError(137, 15, $"Must declare the scalar variable \"{name}\".");
        }

        private static string ObjectName(string name)
        {
            return string.Join(".", name.Trim().Split('.').Select(q => q.Trim().Trim('[', ']')));
        }

        private static List<string> SplitTopLevel(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    if (text.Substring(start, i - start).Trim().Length > 0)
                        parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else
                    depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
            }
            return parts;
        }

        /// <summary>
        /// Only PRIMARY KEY is read from the rest of a column definition, and NOT NULL, IDENTITY,
        /// DEFAULT and CHECK are ignored. So here only the key column refuses NULL, while SQL
        /// Server enforces each of those.
        /// </summary>
        private static Column ParseColumn(string definition)
        {
            Match match = ColumnDefinition.Match(definition);
            var column = new Column
            {
                Name = ObjectName(match.Groups["name"].Value),
                Type = match.Groups["type"].Value.ToLowerInvariant(),
                PrimaryKey = Regex.IsMatch(match.Groups["rest"].Value, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase)
            };
            string[] args = match.Groups["args"].Value.Split(',').Select(q => q.Trim()).ToArray();
            if (column.Type == "nvarchar")
                column.Length = args[0].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(args[0]);
            if (column.Type == "decimal" && args[0].Length > 0)
            {
                column.Precision = byte.Parse(args[0]);
                column.Scale = args.Length > 1 ? byte.Parse(args[1]) : (byte)0;
            }
            return column;
        }

        // A table joined to a table-valued parameter: FROM [t] a INNER JOIN @rows b ON a.[x] = b.y
        private class JoinedRows
        {
            public readonly Table Table;
            public readonly string TableAlias;
            private readonly Table _rows;
            private readonly string _rowsAlias;
            private readonly (bool OnTable, int Ordinal, Column Column) _left;
            private readonly (bool OnTable, int Ordinal, Column Column) _right;

            public JoinedRows(Database database, Match match, Dictionary<string, object> parameters)
            {
                Table = database.GetTable(match.Groups["table"].Value);
                TableAlias = match.Groups["ta"].Value;
                _rows = (Table)Parameter(parameters, match.Groups["var"].Value);
                _rowsAlias = match.Groups["va"].Value;
                _left = Reference(match.Groups["left"].Value);
                _right = Reference(match.Groups["right"].Value);
            }

            public (bool OnTable, int Ordinal, Column Column) Reference(string text)
            {
                string[] parts = text.Trim().Split('.', 2);
                bool onTable = parts.Length == 2 && parts[0].Equals(TableAlias, StringComparison.OrdinalIgnoreCase);
                if (parts.Length != 2 || (!onTable && !parts[0].Equals(_rowsAlias, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(4104, 16, $"The multi-part identifier \"{text.Trim()}\" could not be bound.");
                Table source = onTable ? Table : _rows;
                int ordinal = source.Ordinal(ObjectName(parts[1]));
                return (onTable, ordinal, source.Columns[ordinal]);
            }

            public object Value((bool OnTable, int Ordinal, Column Column) reference, object[] tableRow, object[] parameterRow)
            {
                return (reference.OnTable ? tableRow : parameterRow)[reference.Ordinal];
            }

            public IEnumerable<(object[] TableRow, object[] ParameterRow)> Pairs()
            {
                var pairs = new List<(object[], object[])>();
                foreach (object[] parameterRow in _rows.Rows)
                    foreach (object[] tableRow in Table.Rows)
                    {
                        object left = Value(_left, tableRow, parameterRow), right = Value(_right, tableRow, parameterRow);
                        // String keys are compared with Equals, so trailing spaces and case count.
                        // SQL Server's = ignores trailing spaces and, under a case-insensitive
                        // collation, case.
                        if (left != null && right != null && left.Equals(Convert(right, _left.Column)))
                            pairs.Add((tableRow, parameterRow));
                    }
                return pairs;
            }
        }
    }
}
