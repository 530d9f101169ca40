// Stand-in for SQL Server: runs T-SQL batches on one in-memory SQLite database. It rewrites the
// pieces of T-SQL that SQLite reads otherwise, keeps the batch's variables itself and registers the
// T-SQL functions that its callers use.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public record Result(string[] Columns, List<object[]> Rows);

public class TSql
{
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly CultureInfo English = CultureInfo.InvariantCulture;
    /// <summary>
    /// Dates are kept as text, and ParseDate accepts only these five forms, throwing on any other.
    /// SQL Server reads many more date formats.
    /// </summary>
    static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyyMMdd HH:mm:ss", "HH:mm:ss" };
    static readonly Dictionary<long, string> Styles = new() { [23] = "yyyy-MM-dd", [108] = "HH:mm:ss", [112] = "yyyyMMdd" };
    static readonly Regex StatementStart = new(@"\G[ \t]*(DECLARE|SET|DROP|CREATE|INSERT)\b", Options);
    static readonly (Regex Pattern, string Replacement)[] Rewrites =
    {
        (new(@"\[dbo\]\.|\bdbo\.", Options), ""),
        (new(@"#(\w+)", Options), "temp.$1"),
        (new(@"\bISNULL\s*\(", Options), "IFNULL("),
        (new(@"\bDATENAME\s*\(\s*(\w+)\s*,", Options), "DATENAME('$1',"),
        (new(@"\bCONVERT\s*\(\s*(\w+)(\s*\(\s*\d+\s*\))?\s*,", Options), "CONVERT('$1',"),
        (new(@"\bCAST\s*\(((?:[^()]|\((?<d>)|\)(?<-d>))*?(?(d)(?!)))\s+AS\s+DATE\s*\)", Options), "CONVERT('DATE', $1)"),
        (new(@"\+(?=\s*')|(?<='\s*)\+", Options), "||"),
    };

    readonly SqliteConnection connection = new("Data Source=:memory:");

    public TSql()
    {
        connection.Open();
        // This returns local time as text in the first DateFormats form, where SQL Server returns
        // a datetime value.
        connection.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormats[0]), isDeterministic: false);
        connection.CreateFunction("YEAR", (object d) => d is DBNull ? null : (long?)ParseDate(d).Year);
        connection.CreateFunction("MONTH", (object d) => d is DBNull ? null : (long?)ParseDate(d).Month);
        // Only the MONTH part is supported, and any other part throws, while SQL Server's DATENAME
        // accepts every date part.
        connection.CreateFunction("DATENAME", (string part, object d) => d is DBNull ? null
            : part.Equals("MONTH", StringComparison.OrdinalIgnoreCase) ? ParseDate(d).ToString("MMMM", English)
            : throw new NotSupportedException("DATENAME(" + part + ")"));
        connection.CreateFunction("FORMAT", (object value, string format) => value is DBNull ? null
            : value is string ? ParseDate(value).ToString(format, English)
            : Convert.ToDecimal(value).ToString(format, English));
        connection.CreateFunction("CONVERT", (string type, object value) => ConvertTo(type, value, null));
        connection.CreateFunction("CONVERT", (string type, object value, long style) => ConvertTo(type, value, style));
    }

    /// <summary>
    /// Runs a batch with the given variables, which the batch's own DECLAREs join, and returns the
    /// result set of each statement that returns rows.
    /// </summary>
    public List<Result> Execute(string batch, Dictionary<string, object> variables)
    {
        var results = new List<Result>();
        lock (connection)
        {
            foreach (string statement in Split(batch))
            {
                string sql = Translate(statement);
                Match m;
                if ((m = Regex.Match(sql, @"^\s*DECLARE\s+(@\w+)", Options)).Success)
                    variables[m.Groups[1].Value] = null;
                else if ((m = Regex.Match(sql, @"^\s*SET\s+(@\w+)\s*=(.*)$", Options)).Success)
                    variables[m.Groups[1].Value] = Query("SELECT " + m.Groups[2].Value, variables).Rows[0][0];
                else if ((m = Regex.Match(sql, @"^\s*SELECT\s+(@\w+)\s*=(.*)$", Options)).Success)
                    foreach (object[] row in Query("SELECT " + m.Groups[2].Value, variables).Rows)
                        variables[m.Groups[1].Value] = row[0];
                else if (Query(sql, variables) is { Columns.Length: > 0 } result)
                    results.Add(result);
            }
        }
        return results;
    }

    /// <summary>
    /// Splits a batch at each ';', and before a line that starts a new statement, outside strings
    /// and brackets. Comments are dropped.
    /// </summary>
    static IEnumerable<string> Split(string batch)
    {
        var current = new StringBuilder();
        bool quoted = false;
        int depth = 0;
        for (int i = 0; i < batch.Length; i++)
        {
            char c = batch[i];
            if (!quoted && c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
            {
                int end = batch.IndexOf('\n', i);
                if (end < 0)
                    break;
                i = end - 1;
                continue;
            }
            if (c == '\'')
                quoted = !quoted;
            else if (!quoted && c == '(')
                depth++;
            else if (!quoted && c == ')')
                depth--;
            if (!quoted && depth == 0 && (c == ';' || c == '\n' && StatementStart.IsMatch(batch, i + 1)))
            {
                if (current.ToString().Trim().Length > 0)
                    yield return current.ToString();
                current.Clear();
            }
            if (c != ';' || quoted)
                current.Append(c);
        }
        if (current.ToString().Trim().Length > 0)
            yield return current.ToString();
    }

    /// <summary>
    /// The NOCASE collation added to CREATE TABLE text columns folds only ASCII letters, unlike SQL
    /// Server's default collation.
    /// </summary>
    static string Translate(string sql)
    {
        foreach (var (pattern, replacement) in Rewrites)
            sql = pattern.Replace(sql, replacement);
        // SQL Server's default collation compares text without regard to case.
        if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE", Options))
            sql = Regex.Replace(sql, @"\bn?(var)?char\s*(\(\s*\w+\s*\))?", "$0 COLLATE NOCASE", Options);
        return sql;
    }

    Result Query(string sql, Dictionary<string, object> variables)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (string name in Regex.Matches(sql, @"@\w+").Select(p => p.Value).Distinct())
            command.Parameters.AddWithValue(name, variables.GetValueOrDefault(name) ?? DBNull.Value);
        using var reader = command.ExecuteReader();
        var result = new Result(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), new List<object[]>());
        while (reader.Read())
            result.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
        return result;
    }

    static DateTime ParseDate(object value) =>
        DateTime.ParseExact(Convert.ToString(value, English), DateFormats, English, DateTimeStyles.None);

    static object ConvertTo(string type, object value, long? style)
    {
        if (value is DBNull)
            return null;
        if (type.Equals("DATE", StringComparison.OrdinalIgnoreCase))
            return ParseDate(value).ToString(Styles[23]);
        if (type.Equals("DATETIME", StringComparison.OrdinalIgnoreCase))
            return ParseDate(value).ToString(DateFormats[0]);
        // Styles exist only for 23, 108 and 112, and they apply only to dates. Any other style
        // throws KeyNotFoundException.
        return style is long s ? ParseDate(value).ToString(Styles[s], English) : Convert.ToString(value, English);
    }
}
