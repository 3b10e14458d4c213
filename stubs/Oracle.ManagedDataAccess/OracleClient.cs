// Stand-in for the Oracle client (Oracle.ManagedDataAccess.Client), written for this project.
// No Oracle server runs here, so it stands in for the database too: every statement is handed to
// PostgreSQL 15 with the orafce extension through Npgsql. Only the members the code calls exist.
// OracleSql.cs holds the small general rules that bridge what PostgreSQL + orafce can't take.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Char, NChar, Varchar2, Int64, Int, Double, Date }

    public class OracleException : DbException
    {
        public OracleException(int number, string message, Exception inner) : base(message, inner)
        {
            Number = number;
        }

        public int Number { get; }

        // Maps PostgreSQL's SQLSTATE to the ORA number the code tests.
        internal static Exception From(Exception ex)
        {
            if (ex is PostgresException pg)
            {
                switch (pg.SqlState)
                {
                    case "28P01": case "28000": return new OracleException(1017, "ORA-01017: invalid username/password; logon denied", ex);
                    case "53300": return new OracleException(19, "ORA-00019: maximum number of session licenses exceeded", ex);
                    case "57P03": return new OracleException(1033, "ORA-01033: ORACLE initialization or shutdown in progress", ex);
                    case "23505": return new OracleException(1, "ORA-00001: unique constraint violated: " + pg.MessageText, ex);
                    case "42P01": return new OracleException(942, "ORA-00942: table or view does not exist: " + pg.MessageText, ex);
                    // Any other server error gets Number 0 and its SQLSTATE in the message, where
                    // ODP.NET carries the matching ORA code.
                    default: return new OracleException(0, pg.SqlState + ": " + pg.MessageText, ex);
                }
            }
            if (ex is NpgsqlException)
            {
                // Every client-side Npgsql failure reads as ORA-12541 here, whatever its cause,
                // unlike ODP.NET, whose number follows the actual error.
                return new OracleException(12541, "ORA-12541: TNS:no listener: " + ex.Message, ex);
            }
            return ex;
        }
    }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource { get => Convert.ToString(this["Data Source"]); set => this["Data Source"] = value; }
        public string UserID { get => Convert.ToString(this["User Id"]); set => this["User Id"] = value; }
        public string Password { get => Convert.ToString(this["Password"]); set => this["Password"] = value; }
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        private string mcConnectionString = string.Empty;

        public OracleConnection() { }

        public OracleConnection(string tcConnectionString)
        {
            ConnectionString = tcConnectionString;
        }

        // "Data Source=host[:port]/database;User Id=..;Password=.." becomes Npgsql's form.
        public override string ConnectionString
        {
            get => mcConnectionString;
            set
            {
                mcConnectionString = value ?? string.Empty;
                // Dates given as text read day first, as the session's NLS date format (DD/MM/YYYY).
                var loBuilder = new NpgsqlConnectionStringBuilder { Pooling = false, Timezone = "UTC", Options = "-c DateStyle=ISO,DMY" };
                var loParts = new DbConnectionStringBuilder { ConnectionString = mcConnectionString };
                // Only data source, user id and password are read. Any other key, pooling and
                // timeouts included, is dropped and pooling stays off, whereas ODP.NET applies
                // such keys and pools by default.
                foreach (string lcPart in loParts.Keys)
                {
                    string lcKey = lcPart.ToLowerInvariant().Replace(" ", "");
                    string lcValue = Convert.ToString(loParts[lcPart]);
                    if (lcKey == "datasource")
                    {
                        string lcHost = lcValue;
                        int lnSlash = lcHost.IndexOf('/');
                        if (lnSlash >= 0)
                        {
                            // The part after the slash names an Oracle service in ODP.NET but
                            // becomes the PostgreSQL database here: "dbhost:5432/appdb" gives host
                            // dbhost, port 5432 and database appdb.
                            loBuilder.Database = lcHost.Substring(lnSlash + 1);
                            lcHost = lcHost.Substring(0, lnSlash);
                        }
                        int lnColon = lcHost.LastIndexOf(':');
                        if (lnColon >= 0)
                        {
                            loBuilder.Port = int.Parse(lcHost.Substring(lnColon + 1), CultureInfo.InvariantCulture);
                            lcHost = lcHost.Substring(0, lnColon);
                        }
                        loBuilder.Host = lcHost;
                    }
                    else if (lcKey == "userid") loBuilder.Username = lcValue;
                    else if (lcKey == "password") loBuilder.Password = lcValue;
                }
                Inner.ConnectionString = loBuilder.ConnectionString;
            }
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        /// <summary>
        /// Reports the PostgreSQL server's version string, not an Oracle release.
        /// </summary>
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (Exception ex)
            {
                throw OracleException.From(ex);
            }
        }

        public override void Close() => Inner.Close();

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public new OracleTransaction BeginTransaction() => new OracleTransaction(this, Inner.BeginTransaction());

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction();

        public new OracleCommand CreateCommand() => new OracleCommand(string.Empty, this);

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection moConnection;
        internal readonly NpgsqlTransaction Inner;

        internal OracleTransaction(OracleConnection toConnection, NpgsqlTransaction toInner)
        {
            moConnection = toConnection;
            Inner = toInner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => moConnection;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }

        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public OracleParameter(string tcName, OracleDbType tnType)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
        }

        public OracleParameter(string tcName, OracleDbType tnType, ParameterDirection tnDirection)
            : this(tcName, tnType, null, tnDirection) { }

        public OracleParameter(string tcName, OracleDbType tnType, object toValue, ParameterDirection tnDirection)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
            Value = toValue;
            Direction = tnDirection;
        }

        /// <summary>
        /// Not used when the value is sent, because ToNpgsql converts by the value's own type,
        /// where ODP.NET converts by this type.
        /// </summary>
        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;
        public override DbType DbType { get; set; } = DbType.String;
        /// <summary>
        /// Output and return-value parameters are never written back after execution here, unlike
        /// ODP.NET, which sets their Value.
        /// </summary>
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter toParameter)
        {
            Items.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));

        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, tnType));

        public void AddRange(OracleParameter[] taParameters) => Items.AddRange(taParameters);

        public new OracleParameter this[int index] => Items[index];

        public override int Count => Items.Count;
        public override object SyncRoot => Items;
        public override int Add(object value) { Items.Add((OracleParameter)value); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => Items.Clear();
        public override bool Contains(object value) => Items.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => Items.GetEnumerator();
        public override int IndexOf(object value) => Items.IndexOf((OracleParameter)value);
        public override int IndexOf(string parameterName) => Items.FindIndex(p => OracleSql.SameName(p.ParameterName, parameterName));
        public override void Insert(int index, object value) => Items.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => Items.Remove((OracleParameter)value);
        public override void RemoveAt(int index) => Items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => Items[index];
        protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => Items[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = (OracleParameter)value;
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection moParameters = new OracleParameterCollection();

        public OracleCommand() { }

        public OracleCommand(string tcCommandText) => CommandText = tcCommandText;

        public OracleCommand(string tcCommandText, OracleConnection toConnection)
        {
            CommandText = tcCommandText;
            Connection = toConnection;
        }

        public override string CommandText { get; set; } = string.Empty;
        /// <summary>
        /// Never passed to the Npgsql commands Build makes, so they keep Npgsql's own timeout,
        /// unlike ODP.NET, where 0 means no limit and other values are enforced.
        /// </summary>
        public override int CommandTimeout { get; set; } = 0;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters => moParameters;

        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => moParameters;
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }

        /// <summary>
        /// Does nothing here, whereas ODP.NET's Cancel asks the server to stop the running
        /// statement.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        // One Npgsql command per array element when ArrayBindCount is set (ODP.NET's array
        // binding), otherwise one.
        private IEnumerable<NpgsqlCommand> Build()
        {
            OracleSql.Statement loStatement = OracleSql.Translate(CommandText);
            List<OracleParameter> loBound = OracleSql.Bind(loStatement, moParameters.Items, BindByName);
            int lnRuns = ArrayBindCount > 0 ? ArrayBindCount : 1;
            for (int lnRow = 0; lnRow < lnRuns; lnRow++)
            {
                var loCommand = new NpgsqlCommand(loStatement.Sql, Connection.Inner);
                foreach (OracleParameter loParameter in loBound)
                {
                    object loValue = loParameter.Value;
                    if (ArrayBindCount > 0 && loValue is Array laValues && !(loValue is byte[]))
                    {
                        loValue = laValues.GetValue(lnRow);
                    }
                    loCommand.Parameters.Add(OracleSql.ToNpgsql(loValue));
                }
                yield return loCommand;
            }
        }

        public override int ExecuteNonQuery()
        {
            int lnTotal = 0;
            try
            {
                foreach (NpgsqlCommand loCommand in Build())
                {
                    using (loCommand)
                    {
                        int lnRows = loCommand.ExecuteNonQuery();
                        lnTotal += Math.Max(lnRows, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw OracleException.From(ex);
            }
            return lnTotal;
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader loReader = ExecuteReader())
            {
                return loReader.Read() ? loReader.GetValue(0) : null;
            }
        }

        // Rows come back in a DataTable whose columns carry Oracle's upper-case names.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var loResult = new DataTable();
            try
            {
                // Only the first array-bound row runs and behavior is ignored. All rows are read
                // into memory before the reader is returned, unlike ODP.NET's reader, which
                // fetches as it reads.
                using (NpgsqlCommand loCommand = Build().First())
                using (NpgsqlDataReader loReader = loCommand.ExecuteReader())
                {
                    for (int i = 0; i < loReader.FieldCount; i++)
                    {
                        string lcName = loReader.GetName(i).ToUpperInvariant();
                        string lcUnique = lcName;
                        // Duplicate names get a number, so two ID columns read as ID and ID1,
                        // where ODP.NET keeps both names as returned.
                        for (int n = 1; loResult.Columns.Contains(lcUnique); n++) lcUnique = lcName + n;
                        Type loType = loReader.GetFieldType(i);
                        loResult.Columns.Add(lcUnique, loType == typeof(DateTimeOffset) ? typeof(DateTime) : loType);
                    }
                    var laValues = new object[loReader.FieldCount];
                    while (loReader.Read())
                    {
                        for (int i = 0; i < laValues.Length; i++)
                        {
                            object loValue = loReader.IsDBNull(i) ? DBNull.Value : loReader.GetValue(i);
                            laValues[i] = loValue is DateTimeOffset ldOffset ? ldOffset.UtcDateTime : loValue;
                        }
                        loResult.Rows.Add(laValues);
                    }
                }
            }
            catch (Exception ex)
            {
                throw OracleException.From(ex);
            }
            return loResult.CreateDataReader();
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand toSelectCommand) => SelectCommand = toSelectCommand;

        public OracleDataAdapter(string tcSelectCommandText, OracleConnection toConnection)
            => SelectCommand = new OracleCommand(tcSelectCommandText, toConnection);

        public new OracleCommand SelectCommand
        {
            get => (OracleCommand)base.SelectCommand;
            set => base.SelectCommand = value;
        }
    }
}
