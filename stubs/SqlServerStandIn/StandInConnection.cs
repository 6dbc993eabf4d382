// Stand-in for SQL Server: the ADO.NET connection, transaction, command and reader of the stand-in
// provider. Commands keep their T-SQL and SqlParameters as EF and callers give them, and run on SQLite
// rewritten only as far as SQLite needs; readers give back the CLR types of the SQL Server column types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Wraps a SQLite connection, transaction, command and reader behind the ADO.NET base classes.
    /// A command keeps its text and parameters in a SqlCommand, and each execution builds a new
    /// SQLite command on the connection's inner connection, with the text rewritten and each
    /// parameter copied by name. The results come back through a reader that converts each value to
    /// the query's column type or to the column's declared SQL Server type.
    /// </summary>
    public class StandInConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public StandInConnection()
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        protected override DbProviderFactory DbProviderFactory => StandInProviderFactory.Instance;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Close() => Inner.Close();

        public override void Open()
        {
            Inner.Open();
            using (var command = Inner.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new StandInCommand(new SqlCommand()) { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    class StandInTransaction : DbTransaction
    {
        readonly DbConnection _connection;
        internal readonly SqliteTransaction Inner;

        public StandInTransaction(DbConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    class StandInCommand : DbCommand
    {
        readonly SqlCommand _sqlServer;
        readonly Type[] _columnTypes;

        public StandInCommand(SqlCommand sqlServer, Type[] columnTypes = null)
        {
            _sqlServer = sqlServer;
            _columnTypes = columnTypes;
        }

        public override string CommandText { get => _sqlServer.CommandText; set => _sqlServer.CommandText = value; }
        /// <summary>
        /// Stored and never passed on. SqlCommand applies its timeout, which is 30 seconds by
        /// default, while here the value is ignored and the SQLite command keeps its own.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _sqlServer.Parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Both do nothing here. SqlCommand's Cancel tries to stop a running command, and its
        /// Prepare prepares the command on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();

        public override int ExecuteNonQuery() => ToSqlite().ExecuteNonQuery();
        public override object ExecuteScalar() => ToSqlite().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new StandInDataReader(ToSqlite().ExecuteReader(behavior), _columnTypes);

        SqliteCommand ToSqlite()
        {
            var command = ((StandInConnection)DbConnection).Inner.CreateCommand();
            command.CommandText = Rewrite(CommandText);
            command.Transaction = (DbTransaction as StandInTransaction)?.Inner;
            foreach (DbParameter parameter in _sqlServer.Parameters)
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            return command;
        }

        static readonly Regex Top = new Regex(@"SELECT TOP \(([^)]+)\)");

        static string Rewrite(string sql)
        {
            sql = sql.Replace("[dbo].", "");
            if (sql.StartsWith("INSERT ["))
                sql = "INSERT INTO" + sql.Substring(6).Replace("\nSELECT", ";\nSELECT")
                    .Replace("@@ROWCOUNT", "changes()").Replace("scope_identity()", "last_insert_rowid()");

            // SELECT TOP (n) becomes LIMIT n at the end of that same (sub)query.
            for (var top = Top.Match(sql); top.Success; top = Top.Match(sql))
            {
                int end = top.Index + top.Length, depth = 0;
                for (; end < sql.Length && (sql[end] != ')' || depth-- > 0); end++)
                    if (sql[end] == '(') depth++;
                sql = sql.Insert(end, " LIMIT " + top.Groups[1].Value + " ").Remove(top.Index + 6, top.Length - 6);
            }
            return sql;
        }
    }

    class StandInDataReader : DbDataReader
    {
        static readonly Dictionary<string, Type> StoreTypes = SqlProviderServices.Instance.GetProviderManifest("2012").GetStoreTypes()
            .ToDictionary(t => t.Name, t => t.ClrEquivalentType, StringComparer.OrdinalIgnoreCase);

        readonly SqliteDataReader _reader;
        readonly Type[] _columnTypes;

        public StandInDataReader(SqliteDataReader reader, Type[] columnTypes)
        {
            _reader = reader;
            _columnTypes = columnTypes;
        }

        // SQLite gives long, double and text: the query's column type, else the column's declared
        // SQL Server type, says what the caller expects.
        public override object GetValue(int ordinal)
        {
            var type = _columnTypes?[ordinal];
            if (type == null) StoreTypes.TryGetValue(_reader.GetDataTypeName(ordinal), out type);
            return ToType(_reader.GetValue(ordinal), type);
        }

        public override T GetFieldValue<T>(int ordinal) => (T)ToType(GetValue(ordinal), typeof(T));

        static object ToType(object value, Type type)
        {
            if (value is DBNull || type == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _reader.Depth;
        public override int FieldCount => _reader.FieldCount;
        public override bool HasRows => _reader.HasRows;
        public override bool IsClosed => _reader.IsClosed;
        public override int RecordsAffected => _reader.RecordsAffected;
        public override bool GetBoolean(int ordinal) => GetFieldValue<bool>(ordinal);
        public override byte GetByte(int ordinal) => GetFieldValue<byte>(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => GetFieldValue<decimal>(ordinal);
        public override double GetDouble(int ordinal) => GetFieldValue<double>(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        /// <summary>
        /// Reports SQLite's type for the column, which can differ from the type that GetValue
        /// converts to. A SqlDataReader reports the type that its GetValue returns.
        /// </summary>
        public override Type GetFieldType(int ordinal) => _reader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => GetFieldValue<float>(ordinal);
        public override Guid GetGuid(int ordinal) => _reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => GetFieldValue<short>(ordinal);
        public override int GetInt32(int ordinal) => GetFieldValue<int>(ordinal);
        public override long GetInt64(int ordinal) => GetFieldValue<long>(ordinal);
        public override string GetName(int ordinal) => _reader.GetName(ordinal);
        public override int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public override string GetString(int ordinal) => _reader.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);
        public override bool NextResult() => _reader.NextResult();
        public override bool Read() => _reader.Read();

        protected override void Dispose(bool disposing)
        {
            if (disposing) _reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
