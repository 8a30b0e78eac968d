// Stand-in for Microsoft SQL Server (see README): the boundary between the TDS listener (TdsServer)
// and the T-SQL engine over SQLite (Engine). One ISession per client connection.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    public enum SqlType { Int, SmallInt, BigInt, Bit, Float, DateTime, NVarChar }

    public sealed class Column
    {
        public string Name;
        public SqlType Type;
    }

    /// <summary>Rows hold null (NULL), int, short, long, bool, double, DateTime or string.</summary>
    public sealed class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>One statement's outcome: a result set (SELECT) or a count of rows affected (-1 when none applies).</summary>
    public sealed class StatementResult
    {
        public ResultSet Rows;
        public int RowsAffected = -1;
    }

    public sealed class Parameter
    {
        public string Name;   // with the leading @
        public object Value;  // null for NULL
        public SqlType Type;
    }

    public sealed class SqlErrorException : Exception
    {
        public int Number { get; }
        public SqlErrorException(string message, int number = 50000) : base(message) { Number = number; }
    }

    public interface ISession : IDisposable
    {
        List<StatementResult> Execute(string batch, IReadOnlyList<Parameter> parameters);
        void BeginTransaction();
        void Commit();
        void Rollback();
        bool InTransaction { get; }
        /// <summary>The reset of a pooled connection: rolls back an open transaction and drops the temporary tables.</summary>
        void Reset();
    }
}
