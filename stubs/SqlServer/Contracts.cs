// SQL Server stand-in (stubs/SqlServer): the types that join its two halves, the TDS front (TdsServer) and the
// SQLite back (SqlEngine). Not Microsoft code; written from what NormeNo's statements and SqlClient need.
using System.Collections.Generic;

namespace SqlServerStub
{
    /// <summary>SQL Server types the stand-in reads in parameters and writes in result sets.</summary>
    public enum SqlType { TinyInt, SmallInt, Int, BigInt, Bit, Float, Decimal, NVarChar, DateTime, UniqueIdentifier }

    /// <summary>One parameter of an sp_executesql call. Value is DBNull.Value for NULL, else byte, short, int, long,
    /// bool, double, decimal, string, DateTime or Guid, as Type says.</summary>
    public sealed class SqlParam
    {
        public string Name;   // with its leading @
        public SqlType Type;
        public object Value;
    }

    public sealed class ResultColumn
    {
        public string Name;
        public SqlType Type;
    }

    /// <summary>What one statement of a batch gives back.</summary>
    public sealed class StatementResult
    {
        /// <summary>The result set's columns; null when the statement returns no rows (INSERT, UPDATE, DECLARE ...).</summary>
        public List<ResultColumn> Columns;
        /// <summary>Each value is DBNull.Value or of the .NET type of its column's SqlType.</summary>
        public List<object[]> Rows = new List<object[]>();
        /// <summary>Rows affected or returned; -1 when the statement reports no count (DECLARE, SET, IF, ALTER ...).</summary>
        public int RowCount = -1;
    }

    /// <summary>Thrown for any statement the stand-in can't serve or that fails; the TDS front sends its message as
    /// an ERROR token.</summary>
    public sealed class SqlStubException : System.Exception
    {
        public SqlStubException(string message) : base(message) { }
    }
}
