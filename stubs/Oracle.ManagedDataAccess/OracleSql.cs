// Part of the Oracle client stand-in (see OracleClient.cs): the general rules that bridge Oracle
// SQL and ODP.NET's binding to PostgreSQL + orafce. Each rule is one small general rewrite; none
// is written for one query.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        internal sealed class Statement
        {
            public string Sql;
            public List<string> Placeholders = new List<string>();
        }

        internal static bool SameName(string tcLeft, string tcRight)
            => string.Equals((tcLeft ?? "").TrimStart(':'), (tcRight ?? "").TrimStart(':'), StringComparison.OrdinalIgnoreCase);

        // Splits the SQL into code and quoted parts, rewrites the code parts by the rules below and
        // numbers each :name placeholder as \u0001<occurrence>\u0001 until Bind gives it its $n.
        internal static Statement Translate(string tcSql)
        {
            var loStatement = new Statement();
            var loOut = new StringBuilder();
            var loCode = new StringBuilder();
            int i = 0;
            string lcSql = tcSql ?? string.Empty;
            while (i < lcSql.Length)
            {
                char c = lcSql[i];
                int lnEnd = -1;
                if (c == '\'' || c == '"')
                {
                    lnEnd = i + 1;
                    while (lnEnd < lcSql.Length)
                    {
                        if (lcSql[lnEnd] == c)
                        {
                            if (lnEnd + 1 < lcSql.Length && lcSql[lnEnd + 1] == c) { lnEnd += 2; continue; }
                            break;
                        }
                        lnEnd++;
                    }
                    lnEnd = Math.Min(lnEnd + 1, lcSql.Length);
                }
                else if (c == '-' && i + 1 < lcSql.Length && lcSql[i + 1] == '-')
                {
                    lnEnd = lcSql.IndexOf('\n', i);
                    if (lnEnd < 0) lnEnd = lcSql.Length;
                }
                else if (c == '/' && i + 1 < lcSql.Length && lcSql[i + 1] == '*')
                {
                    lnEnd = lcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? lcSql.Length : lnEnd + 2;
                }
                if (lnEnd < 0)
                {
                    loCode.Append(c);
                    i++;
                    continue;
                }
                loOut.Append(RewriteCode(loCode.ToString(), loStatement));
                loCode.Clear();
                string lcQuoted = lcSql.Substring(i, lnEnd - i);
                // Oracle reads '' as NULL (spaced, as in ''ALIAS).
                loOut.Append(lcQuoted == "''" ? " NULL " : lcQuoted);
                i = lnEnd;
            }
            loOut.Append(RewriteCode(loCode.ToString(), loStatement));
            loStatement.Sql = OracleCalls(AliasDerivedTables(PlaceLimits(OuterJoins(Hierarchies(moRegexpNull.Replace(loOut.ToString(), "$1 '')"))))));
            return loStatement;
        }

        private static readonly Regex moPlaceholder = new Regex(@"(?<![:\w])[:](?![=:])([A-Za-z_][A-Za-z0-9_$#]*|\d+)", RegexOptions.Compiled);
        private static readonly Regex moSysdate = new Regex(@"\b(sysdate|systimestamp)\b(?!\s*\()", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static string RewriteCode(string tcCode, Statement toStatement)
        {
            if (tcCode.Length == 0) return tcCode;
            // Bare SYSDATE / SYSTIMESTAMP are orafce's functions.
            string lcCode = moSysdate.Replace(tcCode, m => m.Value + "()");
            lcCode = moRownum.Replace(lcCode, m => m.Groups[1].Value == ">" || m.Groups[1].Value == ">=" ? "1=1"
                : "1=1\u0002" + (int.Parse(m.Groups[2].Value) - (m.Groups[1].Value == "<" ? 1 : 0)) + "\u0002");
            // Further rules, one a line:
            lcCode = moTableCollection.Replace(lcCode, "$1$2ROWS FROM (");
            lcCode = moPackageCall.Replace(lcCode, "$1");
            lcCode = moSetAlias.Replace(lcCode, "$1$2");
            lcCode = moUntypedBind.Replace(lcCode, m => "CAST(" + m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + " AS varchar)");
            lcCode = moXmltype.Replace(lcCode, "XMLPARSE(DOCUMENT ");
            lcCode = moIntegerDivision.Replace(lcCode, "$1.0");

            return moPlaceholder.Replace(lcCode, m =>
            {
                toStatement.Placeholders.Add(m.Groups[1].Value);
                return "\u0001" + (toStatement.Placeholders.Count - 1) + "\u0001";
            });
        }

        // A call owner.package.function( reaches the package's function: a package is a schema of
        // its own here. TABLE(function()) in FROM reads the rows a set-returning function gives.
        private static readonly Regex moPackageCall = new Regex(@"(?<![\w.$#])[A-Za-z_][\w$#]*\.([A-Za-z_][\w$#]*\.[A-Za-z_][\w$#]*\s*\()", RegexOptions.Compiled);
        private static readonly Regex moTableCollection = new Regex(@"(\bfrom|\bjoin|,)(\s*)table\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Oracle lets UPDATE ... SET (and MERGE's) name a column with the table's alias; PostgreSQL
        // takes the bare column.
        private static readonly Regex moSetAlias = new Regex(@"(\bset\s+|,\s*)[A-Za-z_]\w*\.([A-Za-z_]\w*\s*=(?!=))", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // A bind with no type context (IS [NOT] NULL, TO_CHAR's only argument, NVL's first beside a
        // quoted literal, where the code part ends) is text to Oracle, as its value goes;
        // PostgreSQL can't type it alone.
        private static readonly Regex moUntypedBind = new Regex(@"\bto_char\s*\(\s*(:[A-Za-z_]\w*)\s*\)|(?<![:\w])(:[A-Za-z_]\w*)(?=\s+is\s+(?:not\s+)?null\b)|(?<=\bnvl\s*\(\s*)(:[A-Za-z_]\w*)(?=\s*,\s*\z)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Oracle's REGEXP_REPLACE with a NULL ('') replacement removes every match; PostgreSQL's
        // gives NULL. Runs on the whole statement, once '' is NULL.
        private static readonly Regex moRegexpNull = new Regex(@"(\bregexp_replace\s*\((?:[^()']|'(?:[^']|'')*')*?,)\s*NULL\s*\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // Oracle's NVL turns its second argument into the first one's type, so NVL(text, 0) is
        // valid there: a numeric literal as the last argument goes untyped ('0'), and PostgreSQL
        // then gives it the first argument's type.
        private static readonly Regex moNvl = new Regex(@"\bnvl\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // ROWNUM = n, <= n or < n stops its query level after so many rows: the mark left in its
        // place becomes a LIMIT at the end of that level (the closing parenthesis or the end).
        private static readonly Regex moRownum = new Regex(@"\brownum\s*(<=|>=|=|<|>)\s*(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static string PlaceLimits(string tcSql)
        {
            int lnMark;
            while ((lnMark = tcSql.IndexOf('\u0002')) >= 0)
            {
                int lnMarkEnd = tcSql.IndexOf('\u0002', lnMark + 1);
                string lcLimit = " LIMIT " + tcSql.Substring(lnMark + 1, lnMarkEnd - lnMark - 1) + " ";
                tcSql = tcSql.Remove(lnMark, lnMarkEnd - lnMark + 1);
                tcSql = tcSql.Insert(LevelEnd(tcSql, lnMark, null), lcLimit);
            }
            return tcSql;
        }

        // Where the level that runs from tnFrom ends: at the parenthesis that closes it, or at the
        // end. Quoted text is skipped; the level's own commas go into toCommas.
        private static int LevelEnd(string tcSql, int tnFrom, List<int> toCommas)
        {
            int lnDepth = 0, i = tnFrom;
            char lcQuote = '\0';
            for (; i < tcSql.Length; i++)
            {
                char c = tcSql[i];
                if (lcQuote != '\0') { if (c == lcQuote) lcQuote = '\0'; }
                else if (c == '\'' || c == '"') lcQuote = c;
                else if (c == '(') lnDepth++;
                else if (c == ')' && lnDepth-- == 0) break;
                else if (c == ',' && lnDepth == 0) toCommas?.Add(i);
            }
            return i;
        }

        // Oracle lets a derived table in FROM go without an alias; PostgreSQL 15 wants one.
        private static readonly Regex moAfterDerived = new Regex(@"\G\s*($|[),;]|(where|group|order|union|minus|intersect|except|having|connect|start|join|inner|left|right|full|cross|on|natural|limit|fetch)\b)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex moBeforeDerived = new Regex(@"(\bfrom|\bjoin|,)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);

        private static string AliasDerivedTables(string tcSql)
        {
            var loOpen = new Stack<bool>();
            var loOut = new StringBuilder();
            int lnAlias = 0;
            char lcQuote = '\0';
            for (int i = 0; i < tcSql.Length; i++)
            {
                char c = tcSql[i];
                loOut.Append(c);
                if (lcQuote != '\0') { if (c == lcQuote) lcQuote = '\0'; continue; }
                if (c == '\'' || c == '"') lcQuote = c;
                else if (c == '(')
                {
                    loOpen.Push(moBeforeDerived.IsMatch(loOut.ToString(0, loOut.Length - 1))
                        && Regex.IsMatch(tcSql.Substring(i + 1), @"^(\s|--[^\n]*\n)*select\b", RegexOptions.IgnoreCase));
                }
                else if (c == ')' && loOpen.Count > 0 && loOpen.Pop() && moAfterDerived.IsMatch(tcSql, i + 1))
                {
                    loOut.Append(" ora_dt" + ++lnAlias);
                }
            }
            return loOut.ToString();
        }

        // Oracle divides whole numbers exactly (50 / 100 is 0.5); PostgreSQL's integers truncate.
        private static readonly Regex moIntegerDivision = new Regex(@"(?<![\w.$])(\d+)(?=\s*/(?![*/]))", RegexOptions.Compiled);

        // XMLTYPE(text) parses the text as an XML document.
        private static readonly Regex moXmltype = new Regex(@"\bxmltype\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // EXTRACTVALUE(xml, path) is the text of the node that the path finds, or NULL: PostgreSQL's
        // xpath() takes the two the other way round.
        private static readonly Regex moExtractvalue = new Regex(@"\bextractvalue\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // DECODE(e, s1, r1, ..., default) matches NULL to NULL and takes results of mixed number
        // types, which orafce's decode() does not: a CASE does both.
        private static readonly Regex moDecode = new Regex(@"\bdecode\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // SYS_EXTRACT_UTC(x) is x as a timestamp with time zone, read at UTC.
        private static readonly Regex moSysextractutc = new Regex(@"\bsys_extract_utc\s*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static string OracleCalls(string tcSql)
        {
            tcSql = RewriteCalls(tcSql, moNvl, a => a.Count == 2 && Regex.IsMatch(a[1].Trim(), @"^-?\d+(\.\d+)?$") ? "nvl(" + a[0] + ", '" + a[1].Trim() + "')" : null);
            tcSql = RewriteCalls(tcSql, moSysextractutc, a => a.Count != 1 ? null : "pg_catalog.timezone('UTC', CAST(" + a[0] + " AS timestamptz))");
            tcSql = RewriteCalls(tcSql, moExtractvalue, a => a.Count != 2 ? null : "(xpath((" + a[1] + ") || '/text()', " + a[0] + "))[1]::text");
            return RewriteCalls(tcSql, moDecode, a =>
            {
                if (a.Count < 3) return null;
                var loCase = new StringBuilder("CASE");
                for (int i = 1; i + 1 < a.Count; i += 2) loCase.Append(" WHEN (" + a[0] + ") IS NOT DISTINCT FROM (" + a[i] + ") THEN " + a[i + 1]);
                return loCase + " ELSE " + (a.Count % 2 == 0 ? a[a.Count - 1] : "NULL") + " END";
            });
        }

        // Hands the top-level arguments of each call outside quotes to tfRewrite, the last call first
        // so that inner calls are done before the outer; null leaves the call as it is.
        private static string RewriteCalls(string tcSql, Regex toCall, Func<List<string>, string> tfRewrite)
        {
            foreach (Match loMatch in toCall.Matches(tcSql).Cast<Match>().Reverse())
            {
                if (tcSql.Substring(0, loMatch.Index).Count(c => c == '\'') % 2 == 1) continue;
                var loArgs = new List<string>();
                var loCommas = new List<int>();
                int lnArg = loMatch.Index + loMatch.Length, i = LevelEnd(tcSql, lnArg, loCommas);
                foreach (int lnComma in loCommas.Concat(new[] { i }))
                {
                    loArgs.Add(tcSql.Substring(lnArg, lnComma - lnArg));
                    lnArg = lnComma + 1;
                }
                string lcCall = i < tcSql.Length ? tfRewrite(loArgs) : null;
                if (lcCall != null) tcSql = tcSql.Substring(0, loMatch.Index) + lcCall + tcSql.Substring(i + 1);
            }
            return tcSql;
        }

        // Marks the characters that stand inside quotes, which the statement-level rules skip.
        private static bool[] Quoted(string tcSql)
        {
            var laQuoted = new bool[tcSql.Length];
            char lcQuote = '\0';
            for (int i = 0; i < tcSql.Length; i++)
            {
                if (lcQuote != '\0') { laQuoted[i] = true; if (tcSql[i] == lcQuote) lcQuote = '\0'; }
                else if (tcSql[i] == '\'' || tcSql[i] == '"') { laQuoted[i] = true; lcQuote = tcSql[i]; }
            }
            return laQuoted;
        }

        // Oracle's hierarchical query SELECT … FROM t [a] [WHERE w] START WITH s CONNECT BY c, where c
        // names the parent row's columns with PRIOR, reads t as a recursive WITH of whole rows: the
        // rows meeting s, then the rows of t that c joins to a row found, repeated. WHERE w filters
        // the result, as Oracle applies it after the hierarchy is built.
        private static readonly Regex moStartWith = new Regex(@"\bstart\s+with\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex moConnectBy = new Regex(@"\bconnect\s+by\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex moPrior = new Regex(@"\bprior\s+(?:" + mcName + @"\s*\.\s*)?(" + mcName + ")", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex moHierarchyFrom = new Regex(@"^\s*(?<t>" + mcName + @"(?:\s*\.\s*" + mcName + @")?)(?:\s+(?!where\b)(?<a>" + mcName + @"))?\s*(?:\bwhere\b(?<w>.*))?$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static string Hierarchies(string tcSql)
        {
            while (true)
            {
                bool[] laQuoted = Quoted(tcSql);
                Match loStart = moStartWith.Matches(tcSql).Cast<Match>().FirstOrDefault(m => !laQuoted[m.Index]);
                if (loStart == null) return tcSql;
                int lnFrom = FromOf(tcSql, laQuoted, loStart.Index), lnEnd = LevelEnd(tcSql, loStart.Index, null);
                Match loConnect = moConnectBy.Matches(tcSql.Substring(0, lnEnd), loStart.Index).Cast<Match>().FirstOrDefault(m => !laQuoted[m.Index]);
                Match loTable = lnFrom < 0 ? Match.Empty : moHierarchyFrom.Match(tcSql.Substring(lnFrom + 4, loStart.Index - lnFrom - 4));
                if (loConnect == null || !loTable.Success) return tcSql;
                string lcAlias = loTable.Groups["a"].Success ? loTable.Groups["a"].Value : Regex.Match(loTable.Groups["t"].Value, mcName + @"$").Value;
                string lcStart = tcSql.Substring(loStart.Index + loStart.Length, loConnect.Index - loStart.Index - loStart.Length);
                string lcConnect = moPrior.Replace(tcSql.Substring(loConnect.Index + loConnect.Length, lnEnd - loConnect.Index - loConnect.Length),
                    m => laQuoted[loConnect.Index + loConnect.Length + m.Index] ? m.Value : "(ora_h.ora_p)." + m.Groups[1].Value);
                string lcTable = loTable.Groups["t"].Value + " " + lcAlias;
                tcSql = tcSql.Substring(0, lnFrom + 4) + " (WITH RECURSIVE ora_h(ora_p) AS (SELECT " + lcAlias + " FROM " + lcTable + " WHERE " + lcStart
                    + " UNION ALL SELECT " + lcAlias + " FROM ora_h, " + lcTable + " WHERE " + lcConnect + ") SELECT (ora_p).* FROM ora_h) " + lcAlias
                    + (loTable.Groups["w"].Success ? " WHERE" + loTable.Groups["w"].Value : "") + " " + tcSql.Substring(lnEnd);
            }
        }

        // Oracle's (+) outer join: each "x = t.c(+)" (or "t.c(+) = x") becomes 1=1 where it stood, and
        // the table t leaves its query level's FROM list for a LEFT JOIN t ON (x = t.c) at the list's
        // end; the other entries are joined by CROSS JOIN, so that ON may name any of them.
        private const string mcName = @"(?:[A-Za-z_][\w$#]*|""[^""]+"")";
        private const string mcOperand = @"(?:" + mcName + @"(?:\s*\.\s*" + mcName + @")*|'(?:[^']|'')*'|-?\d+(?:\.\d+)?|\u0001\d+\u0001)";
        private static readonly Regex moOuterjoin = new Regex(@"(?<x>" + mcOperand + @")\s*(?<op>=|<>|!=|<=|>=|<|>)\s*(?<t>" + mcName + @")\s*\.\s*(?<c>" + mcName + @")\s*\(\+\)"
            + @"|(?<t>" + mcName + @")\s*\.\s*(?<c>" + mcName + @")\s*\(\+\)\s*(?<op>=|<>|!=|<=|>=|<|>)\s*(?<x>" + mcOperand + ")", RegexOptions.Compiled);
        private static readonly Regex moPlus = new Regex(@"\s*\(\+\)(?=\s*(=|<>|!=|<=|>=|<|>|$))", RegexOptions.Compiled);
        private static readonly Regex moFromEnd = new Regex(@"\G(where|group|order|having|union|minus|intersect|except|connect|start|fetch|limit|for)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static string OuterJoins(string tcSql)
        {
            while (true)
            {
                bool[] laQuoted = Quoted(tcSql);
                var loMatches = moOuterjoin.Matches(tcSql).Cast<Match>().Where(m => !laQuoted[m.Index + m.Value.IndexOf("(+)", StringComparison.Ordinal)]).ToList();
                if (loMatches.Count == 0) return tcSql;
                int lnFrom = FromOf(tcSql, laQuoted, loMatches[0].Index);
                if (lnFrom < 0) return tcSql;
                loMatches = loMatches.Where(m => FromOf(tcSql, laQuoted, m.Index) == lnFrom).ToList();
                // The FROM list runs to its level's WHERE (or the like), closing parenthesis or end.
                int lnEnd = lnFrom + 4, lnDepth = 0;
                var loCommas = new List<int>();
                for (; lnEnd < tcSql.Length; lnEnd++)
                {
                    if (laQuoted[lnEnd]) continue;
                    char c = tcSql[lnEnd];
                    if (c == '(') lnDepth++;
                    else if (c == ')' && lnDepth-- == 0) break;
                    else if (lnDepth == 0 && c == ',') loCommas.Add(lnEnd);
                    else if (lnDepth == 0 && !char.IsLetterOrDigit(tcSql[lnEnd - 1]) && tcSql[lnEnd - 1] != '_' && moFromEnd.IsMatch(tcSql, lnEnd)) break;
                }
                if (loMatches.Any(m => m.Index < lnEnd)) return tcSql;
                var loItems = new List<string>();
                int lnStart = lnFrom + 4;
                foreach (int lnComma in loCommas.Concat(new[] { lnEnd }))
                {
                    loItems.Add(tcSql.Substring(lnStart, lnComma - lnStart).Trim());
                    lnStart = lnComma + 1;
                }
                var loJoins = new List<string>();
                foreach (var loGroup in loMatches.GroupBy(m => m.Groups["t"].Value.Trim('"').ToUpperInvariant()))
                {
                    string lcItem = loItems.FirstOrDefault(x => Regex.Match(x, mcName + @"\s*$").Value.Trim('"').ToUpperInvariant() == loGroup.Key);
                    if (lcItem == null) return tcSql;
                    loItems.Remove(lcItem);
                    loJoins.Add(" LEFT JOIN " + lcItem + " ON (" + string.Join(" AND ", loGroup.Select(m => moPlus.Replace(m.Value, "", 1))) + ")");
                }
                var loOut = new StringBuilder(tcSql);
                foreach (Match m in loMatches.OrderByDescending(m => m.Index)) loOut.Remove(m.Index, m.Length).Insert(m.Index, "1=1");
                loOut.Remove(lnFrom + 4, lnEnd - lnFrom - 4).Insert(lnFrom + 4, " " + string.Join(" CROSS JOIN ", loItems) + string.Concat(loJoins) + " ");
                tcSql = loOut.ToString();
            }
        }

        // The FROM of the query level that holds position tnAt: the nearest one before it that is
        // not inside a parenthesis closed before tnAt.
        private static int FromOf(string tcSql, bool[] laQuoted, int tnAt)
        {
            int lnDepth = 0;
            for (int i = tnAt - 1; i >= 0; i--)
            {
                if (laQuoted[i]) continue;
                if (tcSql[i] == ')') lnDepth++;
                else if (tcSql[i] == '(') lnDepth = Math.Max(lnDepth - 1, 0);
                else if (lnDepth == 0 && string.Compare(tcSql, i, "from", 0, 4, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !char.IsLetterOrDigit(tcSql[i - 1]) && tcSql[i - 1] != '_')
                    && (i + 4 == tcSql.Length || !char.IsLetterOrDigit(tcSql[i + 4]) && tcSql[i + 4] != '_')) return i;
            }
            return -1;
        }

        // ODP.NET binds by position unless BindByName is set: a positional statement with more
        // parameters than placeholders fails with ORA-01036, one with fewer with ORA-01008.
        internal static List<OracleParameter> Bind(Statement toStatement, List<OracleParameter> toParameters, bool tlBindByName)
        {
            var loBound = new List<OracleParameter>();
            var loNumbers = new string[toStatement.Placeholders.Count];
            if (!tlBindByName && toParameters.Count > loNumbers.Length)
            {
                throw new OracleException(1036, "ORA-01036: illegal variable name/number", null);
            }
            if (!tlBindByName && toParameters.Count < loNumbers.Length)
            {
                throw new OracleException(1008, "ORA-01008: not all variables bound", null);
            }
            for (int i = 0; i < loNumbers.Length; i++)
            {
                OracleParameter loParameter;
                if (tlBindByName)
                {
                    loParameter = toParameters.FirstOrDefault(p => SameName(p.ParameterName, toStatement.Placeholders[i]));
                    if (loParameter == null)
                    {
                        throw new OracleException(1008, "ORA-01008: not all variables bound: " + toStatement.Placeholders[i], null);
                    }
                }
                else
                {
                    loParameter = toParameters[i];
                }
                // Each place gets its own $n, as PostgreSQL types each place by its context.
                loBound.Add(loParameter);
                loNumbers[i] = "$" + loBound.Count;
            }
            toStatement.Sql = Regex.Replace(toStatement.Sql, "\u0001(\\d+)\u0001", m => loNumbers[int.Parse(m.Groups[1].Value)]);
            return loBound;
        }

        // Values go untyped, as text, so PostgreSQL casts them by context as Oracle converts them;
        // Oracle's empty string is NULL.
        internal static NpgsqlParameter ToNpgsql(object toValue)
        {
            var loParameter = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown };
            string lcText;
            switch (toValue)
            {
                case null: lcText = null; break;
                case DBNull _: lcText = null; break;
                case DateTime ldDate: lcText = ldDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                case bool llFlag: lcText = llFlag ? "1" : "0"; break;
                case IFormattable loNumber: lcText = loNumber.ToString(null, CultureInfo.InvariantCulture); break;
                default: lcText = Convert.ToString(toValue, CultureInfo.InvariantCulture); break;
            }
            loParameter.Value = string.IsNullOrEmpty(lcText) ? (object)DBNull.Value : lcText;
            return loParameter;
        }
    }
}
