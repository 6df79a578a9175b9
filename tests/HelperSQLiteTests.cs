/*
 * Drives VHelperSQLite against fresh databases from TestDb.Create: it inserts and reads rows,
 * commits and rolls back transactions, and checks that errors while stepping or preparing are
 * thrown or give a null reader. The tests share an xUnit collection with the other SQLite tests,
 * so they never run at the same time.
 */
using System;
using HelperSQLite;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("SQLite connections")]
    public class HelperSQLiteTests
    {
        [Fact]
        public void InsertThenReadBackThroughTheReader()
        {
            string db = TestDb.Create();
            VHelperSQLite.vmExecuteNonQuery("CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT, data BLOB, price REAL)", db);

            var columns = new VHelperSQLite.VTableColumnCollection();
            // The apostrophe has to come back unchanged when the row is read.
            columns.Add("name", "O'Neil");
            columns.Add("data", new byte[] { 1, 2, 3 });
            columns.Add("price", 2.5);
            // id is an INTEGER PRIMARY KEY that is left out of the columns, so SQLite numbers the
            // rows and each call returns the new id: 1, then 2.
            Assert.Equal(1L, VHelperSQLite.vmInsert("t", columns, null, db, true));
            Assert.Equal(2L, VHelperSQLite.vmInsert("t", columns, null, db, true));

            using (VHelperSQLite.VDataReader reader = VHelperSQLite.vmExecuteQuery("SELECT * FROM t ORDER BY id", db))
            {
                Assert.True(reader.Read());
                // The column is asked for as ID though it was created as id, so name lookup
                // ignores case.
                Assert.Equal(1L, reader["ID"]);
                Assert.Equal("O'Neil", reader["name"]);
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])reader["data"]);
                Assert.Equal(2.5, reader.GetDouble(3));
                Assert.True(reader.Read());
                Assert.False(reader.Read());
            }

            // There is no WHERE clause, so both rows change and the count is 2.
            Assert.Equal(2, VHelperSQLite.vmExecuteNonQuery("UPDATE t SET name = NULL", db));
            using (VHelperSQLite.VDataReader reader = VHelperSQLite.vmExecuteQuery("SELECT name FROM t", db))
            {
                Assert.True(reader.Read());
                Assert.True(reader.IsDBNull(0));
            }
        }

        [Fact]
        public void TransactionCommitsOrRollsBackWithNestedInserts()
        {
            string db = TestDb.Create();
            VHelperSQLite.vmExecuteNonQuery("CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT)", db);
            var columns = new VHelperSQLite.VTableColumnCollection();
            columns.Add("id", 1);
            columns.Add("name", "first");
            VHelperSQLite.VDBConnection connection = VHelperSQLite.vmGetConnection(db);

            // The first transaction returns normally and commits row 1 as first.
            connection.vmRunInTransaction(() => VHelperSQLite.vmInsert("t", columns, null, db));
            columns[1].Value = "replaced";
            // The second transaction replaces the same row (the insert returns id 1) and then
            // throws; the rollback restores first, and the exception still reaches the caller.
            Assert.Throws<InvalidOperationException>(() => connection.vmRunInTransaction(() =>
            {
                Assert.Equal(1L, VHelperSQLite.vmInsert("t", columns, "or replace", db));
                throw new InvalidOperationException();
            }));

            using (VHelperSQLite.VDataReader reader = VHelperSQLite.vmExecuteQuery("SELECT name FROM t", db))
            {
                Assert.True(reader.Read());
                Assert.Equal("first", reader.GetString(0));
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void StepErrorsThrowAndReleaseTheStatement()
        {
            string db = TestDb.Create();
            VHelperSQLite.vmExecuteNonQuery("CREATE TABLE n (v INTEGER)", db);
            // The second value is the smallest 64-bit integer, whose absolute value does not fit,
            // so SQLite's abs raises an integer overflow when that row is stepped.
            VHelperSQLite.vmExecuteNonQuery("INSERT INTO n (v) VALUES (1), (-9223372036854775808)", db);
            using (VHelperSQLite.VDataReader reader = VHelperSQLite.vmExecuteQuery("SELECT abs(v) FROM n ORDER BY rowid", db))
            {
                Assert.True(reader.Read());
                Assert.Throws<SQLite4Unity3d.SQLiteException>(() => reader.Read());
                Assert.True(reader.IsClosed);
            }

            // A constraint error, or a database that another connection locked after the
            // schema was read, gives no reader.
            VHelperSQLite.VDBConnection reading = VHelperSQLite.vmGetConnection(db);
            string other = db + "-other";
            // The second name, other, opens the same file, which gives a separate connection that
            // can lock it.
            VHelperSQLite.vmConnect(other, reading.vpFileName);
            VHelperSQLite.VDBConnection locking = VHelperSQLite.vmGetConnection(other);
            reading.vmBegin();
            locking.vmBegin();
            try
            {
                // rowid 1 already exists, so the insert breaks the key.
                Assert.Null(VHelperSQLite.vmExecuteQuery("INSERT INTO n (rowid, v) VALUES (1, 2)", db));
                // other now holds an exclusive lock, so the read through db cannot proceed.
                VHelperSQLite.vmExecuteNonQuery("BEGIN EXCLUSIVE", other);
                Assert.Null(VHelperSQLite.vmExecuteQuery("SELECT v FROM n", db));
                VHelperSQLite.vmExecuteNonQuery("COMMIT", other);
            }
            finally
            {
                // Both connections are ended in reverse order and inside finally, so a failing
                // assertion still ends both.
                locking.vmEnd();
                reading.vmEnd();
            }
        }
    }
}
