// Stand-in for the SQLite4Unity3d binding that HelperSQLite/VHelperSQLite.cs was written
// against. It keeps only the members that file calls and talks to the native SQLite library
// (e_sqlite3) that NuGet's SQLitePCLRaw.lib.e_sqlite3 package ships.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SQLite4Unity3d
{
    /// <summary>
    /// Only ReadWrite and Create exist here; sqlite-net's SQLiteOpenFlags also has ReadOnly and the
    /// mutex and cache flags, with the same values sqlite3_open_v2 takes.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 2,
        Create = 4
    }

    public class SQLiteException : Exception
    {
        /// <summary>
        /// r is dropped here, so only the message survives; sqlite-net's SQLiteException keeps it
        /// in a Result property.
        /// </summary>
        protected SQLiteException(SQLite3.Result r, string message) : base(message)
        {
        }

        public static SQLiteException New(SQLite3.Result r, string message)
        {
            return new SQLiteException(r, message);
        }
    }

    public class NotNullConstraintViolationException : SQLiteException
    {
        /// <summary>
        /// This stub carries no Columns list of the offending columns, which sqlite-net's
        /// NotNullConstraintViolationException fills from the table mapping.
        /// </summary>
        protected NotNullConstraintViolationException(SQLite3.Result r, string message) : base(r, message)
        {
        }

        public static new NotNullConstraintViolationException New(SQLite3.Result r, string message)
        {
            return new NotNullConstraintViolationException(r, message);
        }
    }

    /// <summary>
    /// One open database file. Statements run one at a time; nested RunInTransaction calls become
    /// savepoints inside the outer one.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        private int m_transactionDepth = 0;

        public IntPtr Handle { get; private set; }

        /// <summary>storeDateTimeAsTicks is taken for the caller's sake; no DateTime is stored here.</summary>
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        {
            IntPtr handle;
            SQLite3.Result r = SQLite3.Open(databasePath, out handle, (int)openFlags);
            Handle = handle;
            if (r != SQLite3.Result.OK)
            {
                string message = SQLite3.GetErrmsg(handle);
                Dispose();
                throw SQLiteException.New(r, String.Format("Could not open database file: {0} ({1})", databasePath, message));
            }
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                SQLite3.Close(Handle);
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>Runs the statement and returns the number of rows it changed.</summary>
        public int Execute(string query, params object[] args)
        {
            IntPtr stmt = Prepare(query, args);
            try
            {
                // A statement that yields rows is stepped to its end and the rows are dropped;
                // sqlite-net's Execute steps once and throws when it gets a row.
                SQLite3.Result r = SQLite3.Step(stmt);
                while (r == SQLite3.Result.Row)
                    r = SQLite3.Step(stmt);
                if (r != SQLite3.Result.Done)
                    throw NewError(r);
                return SQLite3.Changes(Handle);
            }
            finally
            {
                SQLite3.Finalize(stmt);
            }
        }

        /// <summary>Runs the query and returns the first column of its first row.</summary>
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            IntPtr stmt = Prepare(query, args);
            try
            {
                SQLite3.Result r = SQLite3.Step(stmt);
                if (r == SQLite3.Result.Done)
                    return default(T);
                if (r != SQLite3.Result.Row)
                    throw NewError(r);
                object value;
                switch (SQLite3.ColumnType(stmt, 0))
                {
                    case SQLite3.ColType.Integer: value = SQLite3.ColumnInt64(stmt, 0); break;
                    case SQLite3.ColType.Float: value = SQLite3.ColumnDouble(stmt, 0); break;
                    case SQLite3.ColType.Blob: value = SQLite3.ColumnByteArray(stmt, 0); break;
                    case SQLite3.ColType.Null: return default(T);
                    default: value = SQLite3.ColumnString(stmt, 0); break;
                }
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(value, type);
            }
            finally
            {
                SQLite3.Finalize(stmt);
            }
        }

        /// <summary>
        /// Commits when the action returns, rolls back and rethrows when it throws.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            string savepoint = "S" + m_transactionDepth;
            Execute("SAVEPOINT " + savepoint);
            m_transactionDepth++;
            try
            {
                action();
            }
            catch
            {
                m_transactionDepth--;
                Execute("ROLLBACK TO " + savepoint);
                Execute("RELEASE " + savepoint);
                throw;
            }
            m_transactionDepth--;
            Execute("RELEASE " + savepoint);
        }

        private IntPtr Prepare(string query, object[] args)
        {
            IntPtr stmt = SQLite3.Prepare2(Handle, query);
            if (args == null)
                return stmt;
            for (int i = 0; i < args.Length; i++)
            {
                SQLite3.Result r = SQLite3.BindParameter(stmt, i + 1, args[i]);
                if (r != SQLite3.Result.OK)
                {
                    SQLite3.Finalize(stmt);
                    throw NewError(r);
                }
            }
            return stmt;
        }

        private SQLiteException NewError(SQLite3.Result r)
        {
            string message = SQLite3.GetErrmsg(Handle);
            if (r == SQLite3.Result.Constraint && SQLite3.ExtendedErrCode(Handle) == SQLite3.ExtendedResult.ConstraintNotNull)
                return NotNullConstraintViolationException.New(r, message);
            return SQLiteException.New(r, message);
        }
    }

    /// <summary>Calls into the native SQLite library.</summary>
    public static class SQLite3
    {
        private const string LibraryPath = "e_sqlite3";
        private static readonly IntPtr Transient = new IntPtr(-1);

        /// <summary>
        /// Only five result codes have names here, so codes such as busy or locked come back as
        /// bare numbers; sqlite-net names every SQLite result code.
        /// </summary>
        public enum Result
        {
            OK = 0,
            Error = 1,
            Constraint = 19,
            Row = 100,
            Done = 101
        }

        public enum ExtendedResult
        {
            ConstraintNotNull = (Result.Constraint | (5 << 8))
        }

        public enum ColType
        {
            Integer = 1,
            Float = 2,
            Text = 3,
            Blob = 4,
            Null = 5
        }

        [DllImport(LibraryPath, EntryPoint = "sqlite3_open_v2")]
        private static extern Result sqlite3_open_v2(byte[] filename, out IntPtr db, int flags, IntPtr zvfs);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_close_v2")]
        private static extern Result sqlite3_close_v2(IntPtr db);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_prepare_v2")]
        private static extern Result sqlite3_prepare_v2(IntPtr db, byte[] sql, int numBytes, out IntPtr stmt, IntPtr pzTail);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_step")]
        private static extern Result sqlite3_step(IntPtr stmt);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_finalize")]
        private static extern Result sqlite3_finalize(IntPtr stmt);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_changes")]
        private static extern int sqlite3_changes(IntPtr db);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_errmsg16")]
        private static extern IntPtr sqlite3_errmsg16(IntPtr db);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_extended_errcode")]
        private static extern ExtendedResult sqlite3_extended_errcode(IntPtr db);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_bind_null")]
        private static extern Result sqlite3_bind_null(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_bind_int64")]
        private static extern Result sqlite3_bind_int64(IntPtr stmt, int index, long value);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_bind_double")]
        private static extern Result sqlite3_bind_double(IntPtr stmt, int index, double value);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_bind_text16", CharSet = CharSet.Unicode)]
        private static extern Result sqlite3_bind_text16(IntPtr stmt, int index, string value, int numBytes, IntPtr free);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_bind_blob")]
        private static extern Result sqlite3_bind_blob(IntPtr stmt, int index, byte[] value, int numBytes, IntPtr free);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_count")]
        private static extern int sqlite3_column_count(IntPtr stmt);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_name16")]
        private static extern IntPtr sqlite3_column_name16(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_type")]
        private static extern ColType sqlite3_column_type(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_int")]
        private static extern int sqlite3_column_int(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_int64")]
        private static extern long sqlite3_column_int64(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_double")]
        private static extern double sqlite3_column_double(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_text16")]
        private static extern IntPtr sqlite3_column_text16(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_blob")]
        private static extern IntPtr sqlite3_column_blob(IntPtr stmt, int index);

        [DllImport(LibraryPath, EntryPoint = "sqlite3_column_bytes")]
        private static extern int sqlite3_column_bytes(IntPtr stmt, int index);

        private static byte[] ToUtf8(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        internal static Result Open(string filename, out IntPtr db, int flags)
        {
            return sqlite3_open_v2(ToUtf8(filename), out db, flags, IntPtr.Zero);
        }

        internal static Result Close(IntPtr db)
        {
            return sqlite3_close_v2(db);
        }

        /// <summary>Compiles one statement; throws with SQLite's message when it can't.</summary>
        public static IntPtr Prepare2(IntPtr db, string query)
        {
            IntPtr stmt;
            Result r = sqlite3_prepare_v2(db, ToUtf8(query), -1, out stmt, IntPtr.Zero);
            if (r != Result.OK)
                throw SQLiteException.New(r, GetErrmsg(db));
            return stmt;
        }

        public static Result Step(IntPtr stmt)
        {
            return sqlite3_step(stmt);
        }

        public static Result Finalize(IntPtr stmt)
        {
            return sqlite3_finalize(stmt);
        }

        internal static int Changes(IntPtr db)
        {
            return sqlite3_changes(db);
        }

        public static string GetErrmsg(IntPtr db)
        {
            return Marshal.PtrToStringUni(sqlite3_errmsg16(db));
        }

        public static ExtendedResult ExtendedErrCode(IntPtr db)
        {
            return sqlite3_extended_errcode(db);
        }

        /// <summary>Binds one value at a 1-based index, by the value's own type.</summary>
        internal static Result BindParameter(IntPtr stmt, int index, object value)
        {
            if (value == null || value is DBNull)
                return sqlite3_bind_null(stmt, index);
            if (value is string)
                return sqlite3_bind_text16(stmt, index, (string)value, -1, Transient);
            if (value is bool)
                return sqlite3_bind_int64(stmt, index, (bool)value ? 1 : 0);
            if (value is int || value is long || value is short || value is byte || value is uint || value is Enum)
                return sqlite3_bind_int64(stmt, index, Convert.ToInt64(value));
            if (value is double || value is float || value is decimal)
                return sqlite3_bind_double(stmt, index, Convert.ToDouble(value));
            if (value is byte[])
                return sqlite3_bind_blob(stmt, index, (byte[])value, ((byte[])value).Length, Transient);
            // DateTime, Guid and TimeSpan values, which sqlite-net binds, reach this
            // NotSupportedException in the stub.
            throw new NotSupportedException("Cannot store type: " + value.GetType());
        }

        public static int ColumnCount(IntPtr stmt)
        {
            return sqlite3_column_count(stmt);
        }

        public static string ColumnName16(IntPtr stmt, int index)
        {
            return Marshal.PtrToStringUni(sqlite3_column_name16(stmt, index));
        }

        public static ColType ColumnType(IntPtr stmt, int index)
        {
            return sqlite3_column_type(stmt, index);
        }

        public static int ColumnInt(IntPtr stmt, int index)
        {
            return sqlite3_column_int(stmt, index);
        }

        public static long ColumnInt64(IntPtr stmt, int index)
        {
            return sqlite3_column_int64(stmt, index);
        }

        public static double ColumnDouble(IntPtr stmt, int index)
        {
            return sqlite3_column_double(stmt, index);
        }

        public static string ColumnString(IntPtr stmt, int index)
        {
            IntPtr text = sqlite3_column_text16(stmt, index);
            return text == IntPtr.Zero ? null : Marshal.PtrToStringUni(text);
        }

        public static byte[] ColumnByteArray(IntPtr stmt, int index)
        {
            IntPtr blob = sqlite3_column_blob(stmt, index);
            int length = sqlite3_column_bytes(stmt, index);
            byte[] result = new byte[length];
            if (length > 0)
                Marshal.Copy(blob, result, 0, length);
            return result;
        }
    }
}
