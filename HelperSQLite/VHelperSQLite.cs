/*
 * Wraps SQLite database files behind named, reference-counted connections held in a static
 * registry, and offers insert, query and non-query helpers over them. A connection is registered
 * with vmConnect, made current with vmSwithConnection, and every helper opens it through vmBegin
 * and closes it through vmEnd, so nested users share one native connection that closes when the
 * last of them ends. Queries return a VDataReader that holds its own connection reference until it
 * is closed. Insert and non-query helpers log failures and return -1 instead of throwing, and
 * vmExecuteQuery returns null on failure.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using SQLite4Unity3d;

namespace HelperSQLite {
    #region Exception
    /// <summary>
    /// Thrown by vmConnect when the database path does not exist; it derives from
    /// ArgumentException, so callers catching that type also catch this one.
    /// </summary>
    public class ExceptionDBFileNotExists : System.ArgumentException {
        public ExceptionDBFileNotExists(string aMessage) : base(aMessage) { }
    }
    /// <summary>
    /// Thrown when no current connection has been chosen or a requested connection name is not
    /// registered.
    /// </summary>
    public class ExceptionDBConnectionMissing : System.ArgumentException {
        public ExceptionDBConnectionMissing(string aMessage) : base(aMessage) { }
    }
    #endregion

    /// <summary>
    /// Members without explicit values count up from zero, so StringFixedLength is 23; Xml is
    /// pinned to 25, leaving 24 unused, and DateTime2 and DateTimeOffset follow as 26 and 27.
    /// </summary>
    public enum DbType {
        AnsiString, 
        Binary,
        Byte,
        Boolean,
        Currency,
        Date,
        DateTime,
        Decimal,
        Double,
        Guid,
        Int16,
        Int32,
        Int64,
        Object,
        SByte,
        Single,
        String,
        Time,
        UInt16,
        UInt32,
        UInt64,
        VarNumeric,
        AnsiStringFixedLength,
        StringFixedLength,
        Xml = 25,
        DateTime2,
        DateTimeOffset
    }

    #region class VHelperSQLite
    public static class VHelperSQLite {
        #region class VTableColumn
        /// <summary>
        /// A column name paired with the value to write, consumed by vmInsert, which uses the name
        /// verbatim in the SQL text and binds the value as a parameter.
        /// </summary>
        public class VTableColumn {
            private object _Value;
            private string _ColumnName;
            public object Value { get{ return _Value; } set{ _Value = value; } }
            public string ColumnName { get{ return _ColumnName; } set{ _ColumnName = value; } }
            public VTableColumn(string name, object val) {
                this.Value = val;
                this.ColumnName = name;
            }
        }
        #endregion class VTableColumn
        #region class VTableColumnCollection
        /// <summary>
        /// Ordered list of columns; vmInsert emits columns and parameters in this order.
        /// </summary>
        public class VTableColumnCollection : System.Collections.CollectionBase {
            public virtual void Add(VTableColumn aColumn) {
                base.List.Add(aColumn);
            }
            public virtual void Add(string aColumnName, object aValue) {
                this.Add( new VTableColumn(aColumnName, aValue) );
            }
            public virtual VTableColumn this[int index] {
                get { return (VTableColumn)base.List[index]; }
            }
        }
        #endregion class VTableColumnCollection
        #region class VDBConnection
        /// <summary>
        /// Reference-counted owner of one SQLite connection: m_Connection exists only while
        /// m_UpdateCount is above zero, and every vmBegin must be paired with one vmEnd.
        /// </summary>
        public class VDBConnection {
            private int m_UpdateCount = 0;
            public  string vpName = "";
            public  string vpFileName = "";

            internal SQLiteConnection m_Connection = null;

            /// <summary>
            /// Only the first of nested calls opens the file; for example, two vmBegin calls leave
            /// the count at 2 with one shared connection.
            /// </summary>
            public void vmBegin() { 
                if (m_UpdateCount==0) m_Connection 
                    = new SQLiteConnection( vpFileName, 
                                            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, 
                                            storeDateTimeAsTicks: false );
                m_UpdateCount++;
            }
            public void vmEnd() { 
                // The connection is disposed only when the last holder ends, that is when the
                // count goes from 1 to 0; with a count of 2, one vmEnd leaves it open.
                if (m_UpdateCount==1) {
                    if (m_Connection != null) m_Connection.Dispose();
                    m_Connection = null;
                }
                // The guard keeps an unpaired vmEnd from driving the count below zero.
                if (m_UpdateCount>0) m_UpdateCount--;
            }
            /// <summary>
            /// Holds the connection open for the whole transaction and releases it even when the
            /// action throws.
            /// </summary>
            public void vmRunInTransaction(Action action) {
                this.vmBegin();
                try {
                    this.m_Connection.RunInTransaction(action);
                } finally {
                    this.vmEnd();
                }
            }
        }
        #endregion class VDBConnection
        #region class VDataReader
        /// <summary>
        /// Forward-only reader over one prepared statement, shaped like ADO.NET's data reader; it
        /// must be closed or disposed to finalize the statement and release its connection
        /// reference.
        /// </summary>
        public class VDataReader : IDisposable {
			/// <summary>
			/// Read state: -1 means the constructor already stepped to a first row that Read has
			/// not yet returned, 0 means rows are being stepped, and 1 means the set is exhausted.
			/// </summary>
			private int IsFirstRead = -1;
			private IntPtr Db = IntPtr.Zero;
			private IntPtr Stmt = IntPtr.Zero;
			private VDBConnection Conn = null;
			private int m_FieldCount = -1;
			private List<SQLite3.ColType> m_FieldType = new List<SQLite3.ColType>();
			private List<string> m_FieldNameBase = new List<string>();
			private List<string> m_FieldNameCheck = new List<string>();

            /// <summary>
            /// The statement is stepped once here so that column names and types can be taken from
            /// the first row; those types are stored once and reused for every later row.
            /// </summary>
            public VDataReader(IntPtr db, string query) {
				Db = db;
				Stmt = SQLite3.Prepare2 (db, query);
				var _ret = SQLite3.Step (Stmt);
				if (_ret != SQLite3.Result.Row) {
					// If the query returned no rows, HasRows becomes false and the first Read
					// returns false. Any other result throws.
					if (_ret==SQLite3.Result.Done) IsFirstRead = 1;
					ReadCheckResult (_ret);
				}

				string name = "";
				SQLite3.ColType type = SQLite3.ColType.Null;
				int cols = FieldCount;
				for (int i = 0; i < cols; i++) {
					name = SQLite3.ColumnName16(Stmt, i);
					type = SQLite3.ColumnType(Stmt, i);

					m_FieldType.Add(type);
					m_FieldNameBase.Add (name);
					m_FieldNameCheck.Add (name.ToLower ());
				}
			}
			/// <summary>
			/// The chained constructor runs first and reads conn.m_Connection.Handle, so the
			/// connection must already be open; vmBegin then keeps it open for the reader's
			/// lifetime, and if the chained constructor throws, vmBegin is never reached.
			/// </summary>
			public VDataReader(VDBConnection conn, string query) : this(conn.m_Connection.Handle, query) {
				Conn = conn;
				Conn.vmBegin ();
			}

			#region --------------- PUBLIC -------------
			[EditorBrowsable(EditorBrowsableState.Never)]
			public void Dispose() 
			{
				this.Close();
			}
			
			/// <summary>
			/// Clearing Conn after vmEnd makes a second Close release nothing more, so Dispose
			/// after Close does not lower the count twice.
			/// </summary>
			public virtual void Close()
			{
				SQLite3.Finalize(Stmt);
				Stmt = IntPtr.Zero;

				m_FieldNameBase.Clear ();
				m_FieldNameCheck.Clear ();
				m_FieldType.Clear ();
				m_FieldCount = -1;

				if (Conn!=null) Conn.vmEnd ();
				Conn = null;
			}

			public virtual int FieldCount
			{
				get
				{
						// The count is read from the statement once and cached; Close resets it to
						// -1.
						if (m_FieldCount==-1) m_FieldCount = SQLite3.ColumnCount(Stmt);
						return m_FieldCount;
				}
			}

			public virtual bool Read()
			{
				var _ret = SQLite3.Result.Done;
				// The first row was fetched by the constructor, so the first Read returns true
				// without stepping.
				if (IsFirstRead==-1) { IsFirstRead=0; return true; }
				else if
					(	IsFirstRead==0 
						&& ((_ret=SQLite3.Step (Stmt)) == SQLite3.Result.Row)
					)
				{
					return true;
				}
				else {
					// Done ends the set quietly. Any other result is handed to ReadCheckResult,
					// which throws.
					if (_ret != SQLite3.Result.Done) ReadCheckResult (_ret);
					// After the set ends, later calls skip Step, because the state check
					// short-circuits, and keep returning false.
					IsFirstRead = 1;
					return false;
				}

			}

			private void ReadCheckResult(SQLite3.Result _ret)
			{

				// The statement is finalized before the message is read, and cleared so that Close
				// does not finalize it again. The message comes from the database handle, not from
				// the statement. Every result other than Row and Done throws.
				if (_ret == SQLite3.Result.Error) {
					SQLite3.Finalize (Stmt);
					Stmt = IntPtr.Zero;
					string errMessage = SQLite3.GetErrmsg (Db);
					throw SQLiteException.New (_ret, errMessage);
				} else if (_ret == SQLite3.Result.Constraint) {
					SQLite3.Finalize (Stmt);
					Stmt = IntPtr.Zero;
					if (SQLite3.ExtendedErrCode (Db) == SQLite3.ExtendedResult.ConstraintNotNull) {
						throw NotNullConstraintViolationException.New (_ret, SQLite3.GetErrmsg (Db));
					}
					throw SQLiteException.New (_ret, SQLite3.GetErrmsg (Db));
				} else if (_ret != SQLite3.Result.Done) {
					SQLite3.Finalize (Stmt);
					Stmt = IntPtr.Zero;
					throw SQLiteException.New (_ret, SQLite3.GetErrmsg (Db));
				}
			}

			public virtual bool HasRows
			{
				// This also turns false once Read has returned false, not only when the query
				// produced no rows.
				get { return (IsFirstRead!=1);  }
			}
			public virtual bool IsClosed {
				// Also true after ReadCheckResult has finalized the statement on an error.
				get { return (Stmt==IntPtr.Zero); }
			}

			public virtual bool IsDBNull(int i)
			{
				// Reads through the string path, so this returns true when the column's stored
				// type is Null.
				return this.GetString(i) == null;
			}

			public virtual string GetName(int i)
			{
				if (i < 0 || i>= m_FieldNameBase.Count) 
					throw SQLiteException.New(SQLite3.Result.Error, String.Format("Field not found form index({0})!", i));
				// Returns the name as reported by SQLite, with its original casing.
				return m_FieldNameBase [i];
			}

			public virtual object this[int i] {
				get { return GetValue(i); }
			}
			public virtual object this[string name] {
				get { return GetValue(GetOrdinal(name)); }
			}

			public virtual int GetOrdinal(string name)
			{
				// Lookup is case-insensitive against the lowered names; for duplicate column names
				// IndexOf returns the first one.
				int idx = m_FieldNameCheck.IndexOf (name.ToLower());
				if (idx >= 0)	
					return idx;
				throw SQLiteException.New(SQLite3.Result.Error, String.Format("Field name \"{0}\" not found!", name));
			}

			public virtual object GetValue(int i)
			{
				return ReadFieldValue (i);
			}

			public virtual Type GetFieldType(int i)
			{
				if (i < 0 || i >= m_FieldType.Count) 
					throw SQLiteException.New(SQLite3.Result.Error, String.Format("Field not found form index({0})!", i));
				return GetFieldTypeCur(m_FieldType[i],i);
			}
			/// <summary>
			/// Maps SQLite storage classes to CLR types: Integer to long, Text to string, Float to
			/// double, Blob to byte array, and Null to a null Type.
			/// </summary>
			private Type GetFieldTypeCur(SQLite3.ColType type, int index)
			{
				Type retType;
				if      (type == SQLite3.ColType.Null)    retType = null;
                else if (type == SQLite3.ColType.Integer) retType = typeof(long);
                else if (type == SQLite3.ColType.Text)    retType = typeof(string);
                else if (type == SQLite3.ColType.Float)   retType = typeof(double);
                else if (type == SQLite3.ColType.Blob)    retType = typeof(Byte[]);
                else throw new NotSupportedException(String.Format("Don't know how supported type from field({0})", index));
				return retType;
			}

			/// <summary>
			/// clrType lets the typed getters choose the conversion; when it is null, the type is
			/// derived from the column's stored storage class.
			/// </summary>
			private object ReadFieldValue(int index, Type clrType = null)
			{
				SQLite3.ColType type = SQLite3.ColType.Null;
				if (index < 0 || index >= m_FieldType.Count) 
					throw SQLiteException.New(SQLite3.Result.Error, String.Format("Field not found form index({0})!", index));
				type = m_FieldType[index];

				// A column whose stored type is Null returns null whatever clrType was requested.
				if (type == SQLite3.ColType.Null)
				{
					return null;
				}
				else
				{
					if (clrType==null) clrType = GetFieldTypeCur(type, index);
					if (clrType == typeof(String))
					{
						return SQLite3.ColumnString(Stmt, index);
					}
					else if (clrType == typeof(Int32))
					{
						return SQLite3.ColumnInt (Stmt, index);
					}
					else if (clrType == typeof(Boolean))
					{
						// Only the value 1 maps to true; a stored 2 or -1 reads as false.
						return SQLite3.ColumnInt (Stmt, index)==1;
					}
					else if (clrType == typeof(double))
					{
						return SQLite3.ColumnDouble (Stmt, index);
					}
					else if (clrType == typeof(float))
					{
						return (float)SQLite3.ColumnDouble (Stmt, index);
					}
					else if (clrType == typeof(TimeSpan))
					{
						return new TimeSpan (SQLite3.ColumnInt64 (Stmt, index));
					}
					else if (clrType == typeof(DateTime))
					{
						// This field defaults to true, independent of the storeDateTimeAsTicks
						// setting used when VDBConnection opens the file, so it must be set to
						// match how dates were written.
						if (this.StoreDateTimeAsTicks) {
							return new DateTime(SQLite3.ColumnInt64 (Stmt, index));
						} else {
							var text = SQLite3.ColumnString(Stmt, index);
							return DateTime.Parse (text);
						}
					}
					else if (clrType == typeof(DateTimeOffset))
					{
						return new DateTimeOffset(SQLite3.ColumnInt64 (Stmt, index), TimeSpan.Zero);
					}
					else if (clrType.IsEnum)
					{
						// Enums are returned as the raw int, not as an enum value.
						return SQLite3.ColumnInt(Stmt, index);
					}
					else if (clrType == typeof(Int64))
					{
						return SQLite3.ColumnInt64(Stmt, index);
					}
					else if (clrType == typeof(UInt32))
					{
						return (uint)SQLite3.ColumnInt64 (Stmt, index);
					}
					else if (clrType == typeof(decimal))
					{
						return (decimal)SQLite3.ColumnDouble (Stmt, index);
					}
					else if (clrType == typeof(Byte))
					{
						return (byte)SQLite3.ColumnInt (Stmt, index);
					}
					else if (clrType == typeof(UInt16))
					{
						return (ushort)SQLite3.ColumnInt (Stmt, index);
					}
					else if (clrType == typeof(Int16))
					{
						return (short)SQLite3.ColumnInt (Stmt, index);
					}
					else if (clrType == typeof(sbyte))
					{
						return (sbyte)SQLite3.ColumnInt (Stmt, index);
					}
					else if (clrType == typeof(byte[]))
					{
						return SQLite3.ColumnByteArray (Stmt, index);
					}
					else if (clrType == typeof(Guid))
					{
						var text = SQLite3.ColumnString(Stmt, index);
						return new Guid(text);
					}
					else
					{
						throw new NotSupportedException("Don't know how to read " + clrType);
					}
				}
			}

			/// <summary>
			/// Fills at most the array's length: with 5 columns and an array of 3, positions 0 to 2
			/// are filled and 3 is returned.
			/// </summary>
			public virtual int GetValues(object[] values)
			{
				int count = FieldCount;
				if (values.Length < count) count = values.Length;
				for (int i = 0; i < count; i++) {
					values[i] = this.GetValue (i);
				}
				return count;
			}
			/// <summary>
			/// The value is cast straight to bool, so a Null column, which yields null, throws on
			/// unboxing.
			/// </summary>
			public virtual bool GetBoolean(int i) { return (bool)this.ReadFieldValue(i, typeof(Boolean)); }
			public virtual double GetDouble(int i) { return (double)this.ReadFieldValue(i, typeof(Double)); }
			public virtual string GetString(int i) { return (string)this.ReadFieldValue(i, typeof(String)); }
			#endregion --------------- PUBLIC -------------
			/// <summary>
			/// Governs the DateTime branch of ReadFieldValue: ticks as a 64-bit integer when true,
			/// parsed text when false.
			/// </summary>
			public bool StoreDateTimeAsTicks = true;

        }
        #endregion class VDataReader

        /// <summary>
        /// The connection that helpers fall back to when they are given a null or empty name; set
        /// only by vmSwithConnection.
        /// </summary>
        private static VDBConnection m_dbConnectionCurrent = null;
        /// <summary>
        /// Registry of connections keyed by the exact name passed to vmConnect.
        /// </summary>
        private static Dictionary<string,VDBConnection> m_dbConnectionList = new Dictionary<string,VDBConnection>();

        public static VDBConnection vpDbConnection
        { 
            get {
                // Stays unset until vmSwithConnection has been called, even after vmConnect.
                if (m_dbConnectionCurrent==null) throw new ExceptionDBConnectionMissing("dbConnection is null. You have to use vmSwitchConnection");
                return m_dbConnectionCurrent;
            }
        }

        #region Connecting
        public static void vmConnect(string aConnectionName, string aFileDB) {
            // The file must already exist, even though opening uses the Create flag.
            if (!File.Exists(aFileDB)) throw new ExceptionDBFileNotExists(string.Format("File of DataBase is missing: {0}!", aFileDB));
            try {
                VDBConnection lvDBConnection = new VDBConnection();
                lvDBConnection.vpName = aConnectionName;
                lvDBConnection.vpFileName = aFileDB;
                // Opening and closing once makes a bad file fail here, before the connection is
                // registered.
                lvDBConnection.vmBegin();
                lvDBConnection.vmEnd();
                // Dictionary.Add throws ArgumentException on a duplicate name; it is not caught
                // below and so reaches the caller.
                m_dbConnectionList.Add(aConnectionName, lvDBConnection);
            }
            catch (SQLiteException ex) {
                throw new System.Runtime.InteropServices.ExternalException(string.Format("DATABASE: ERROR!: DataSource: {0}. ErrorMessage: {1} : {2} ", aFileDB, ex.Message, ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }
        public static VDBConnection vmGetConnection(string aConnectionName, bool isDefault = true) {
            // A null or empty name falls back to the current connection. With no current
            // connection a null name reaches ContainsKey, which throws ArgumentNullException.
            if (isDefault && String.IsNullOrEmpty(aConnectionName) && m_dbConnectionCurrent != null) aConnectionName = m_dbConnectionCurrent.vpName;
            if (m_dbConnectionList.ContainsKey(aConnectionName)) return m_dbConnectionList[aConnectionName];
            else throw new ExceptionDBConnectionMissing(String.Format("vmGetConnection: Connection is missing in list of Connection: {0}!", aConnectionName) );
        }
        public static void vmSwithConnection(string aConnectionName) {
            // The fallback is disabled, so a registered name must be given explicitly.
            m_dbConnectionCurrent = VHelperSQLite.vmGetConnection(aConnectionName, isDefault: false);
        }
        #endregion Connecting

        #region vmInsert
        public static long vmInsert(string aTablename, VTableColumnCollection aColumns)
                    { return vmInsert(aTablename, aColumns, null); }
        public static long vmInsert(string aTablename, VTableColumnCollection aColumns, string aOR)
                    { return vmInsert(aTablename, aColumns, aOR, null); }
        public static long vmInsert(string aTablename, VTableColumnCollection aColumns, string aOR, string aConnectionName)
                    { return vmInsert(aTablename, aColumns, aOR, aConnectionName, false); }
        /// <summary>
        /// Returns -1 on any failure, the number of changed rows otherwise, or the new rowid when
        /// aRowID is true and exactly one row was inserted.
        /// </summary>
        public static long vmInsert(string aTablename, VTableColumnCollection aColumns, string aOR, string aConnectionName, bool aRowID)
        {
            VDBConnection lvDBConnection = null;
            string  lvSQL    = "";
            object[] lvParam = new object[aColumns.Count];
            StringBuilder lvCB = new StringBuilder("(");
            StringBuilder lvVAL = new StringBuilder("(");
            int i = 0;
            bool isFirst = true;
            foreach (VTableColumn et in aColumns) {
                // Values are bound as parameters, while column names, the table name and aOR go
                // into the SQL text verbatim.
                lvParam[i] = ( Convert.IsDBNull(et.Value) ? DBNull.Value : et.Value );
                if (!isFirst) {
                    lvCB.Append(", ");
                    lvVAL.Append(", ");
                }
                else isFirst = false;
                lvCB.Append(et.ColumnName);
                lvVAL.Append("?");
                i++;
            }
            lvCB.Append(")");
            lvVAL.Append(")");
            // For columns a and b with aOR "OR REPLACE" this yields "INSERT OR REPLACE INTO T (a,
            // b) VALUES (?, ?)"; a null aOR leaves only an extra space.
            lvSQL = String.Format("INSERT {0} INTO {1} {2} VALUES {3}", aOR ?? "", aTablename, lvCB, lvVAL);
            long lvResult = -1;
            try {
                // A null aConnectionName uses the current connection through vmGetConnection's
                // fallback.
                lvDBConnection = VHelperSQLite.vmGetConnection(aConnectionName);
                lvDBConnection.vmBegin();
                try {
                    // The insert and the rowid query run in one transaction on one open
                    // connection, so last_insert_rowid reflects this insert.
                    lvDBConnection.m_Connection.RunInTransaction(()
                        => {
                            lvResult = lvDBConnection.m_Connection.Execute(lvSQL, lvParam);
                            if ((lvResult == 1L) && aRowID) {
                                lvSQL = "SELECT last_insert_rowid()";
                                // The rowid is read as int before being widened to long.
                                lvResult = lvDBConnection.m_Connection.ExecuteScalar<int>(lvSQL);
                            }
                        }
                    );
                }
                finally {
                    lvDBConnection.vmEnd();
                }
            }
            catch (Exception ex) {
                // Errors are logged, not rethrown; the SQL text is added only when a connection
                // was found, and after a rowid query it is that query's text.
                string lvErrors = String.Format("ERROR: SQLite: vmInsert : {0}.", ex.Message);
                if (lvDBConnection != null) {
                    lvErrors += String.Format(" SQL[{0}].", lvSQL);
                }
                VLog.vmLogError(lvErrors);
            }
            return lvResult;
        }
        #endregion vmInsert
        #region ExecuteQuery
        public static VDataReader vmExecuteQuery(string aQuery) { return vmExecuteQuery(aQuery, null);  }
        /// <summary>
        /// The caller owns the returned reader and must close it; until then the connection stays
        /// open.
        /// </summary>
        public static VDataReader vmExecuteQuery(string aQuery, string aConnectionName) {
            VDBConnection lvDBConnection = null;
            try {
                lvDBConnection = VHelperSQLite.vmGetConnection(aConnectionName);
                // This outer hold keeps m_Connection open while the reader's constructor reads its
                // handle. Its vmEnd runs after the reader has taken its own hold, so the count
                // goes 0, 1, 2, then 1, and the reader's Close brings it to 0.
                lvDBConnection.vmBegin();
                try {
                    return new VDataReader(lvDBConnection, aQuery);
                }
                finally {
                    lvDBConnection.vmEnd();
                }

            } catch (Exception ex) {
                String lvErrors = String.Format("ERROR: SQLite: vmExecuteQuery : {0}.", ex.Message);
                if (lvDBConnection != null) {
                    lvErrors += String.Format(" SQL[{0}].", aQuery);
                }
                VLog.vmLogError(lvErrors);
            }
            // Reached only after an error was logged, so callers must test for null.
            return null;
        }
        #endregion ExecuteQuery
        #region ExecuteNonQuery
        /// <summary>
        /// These overloads pass no bound arguments, so the SQL must be complete as written.
        /// </summary>
        public static int vmExecuteNonQuery(string aSQL) { return vmExecuteNonQuery(aSQL, (string)null, true);  }
        public static int vmExecuteNonQuery(string aSQL, string aConnectionName) { return vmExecuteNonQuery(aSQL, aConnectionName, true);  }
        /// <summary>
        /// Returns -1 when the connection cannot be found or execution fails.
        /// </summary>
        public static int vmExecuteNonQuery(string aSQL, string aConnectionName, bool doCreateNewCommand) {
            int lvResult = -1;
            VDBConnection lvDBConnection = null;
            try {
                // A missing connection is caught here and logged, leaving the result at -1.
                lvDBConnection = VHelperSQLite.vmGetConnection(aConnectionName);
                lvResult = vmExecuteNonQuery(aSQL, lvDBConnection, doCreateNewCommand);
            } catch (Exception ex) {
                String lvErrors = String.Format("ERROR: SQLite: vmExecuteNonQuery : {0}.", ex.Message);
                if (lvDBConnection != null) {
                    lvErrors += String.Format(" SQL[{0}].", aSQL);
                }
                VLog.vmLogError(lvErrors);
            }
            return lvResult;
        }
        /// <summary>
        /// Opens the connection only for the duration of this statement, unless an outer vmBegin is
        /// already holding it open. Returns -1 when execution fails.
        /// </summary>
        public static int vmExecuteNonQuery(string aSQL, VDBConnection aConnection, bool doCreateNewCommand, params object[] aArgs) {
            int lvResult = -1;
            try {
                // Thrown inside the try so it is logged like any other failure and the method
                // returns -1.
                if (aConnection == null) throw new ExceptionDBConnectionMissing(String.Format("Connection is null!"));
                aConnection.vmBegin();
                try {
                    // aArgs are bound to the statement's placeholders in order.
                    lvResult = aConnection.m_Connection.Execute(aSQL, aArgs);
                }
                finally {
                    aConnection.vmEnd();
                }
            } catch (Exception ex) {
                String lvErrors = String.Format("ERROR: SQLite: vmExecuteNonQuery : {0}.", ex.Message);
                if (aConnection != null) {
                    lvErrors += String.Format(" SQL[{0}].", aSQL);
                }
                VLog.vmLogError(lvErrors);
            }
            return lvResult;
        }
        #endregion ExecuteNonQuery
    }
    #endregion class VHelperSQLite
}
