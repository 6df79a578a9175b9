/*
 * Checks where log lines go and what the SQLite helper does when it fails. Standard error is
 * captured by swapping Console.Error, and the log file in the working directory's log folder is
 * read back as text. A new GUID in each message stops lines from earlier runs from matching. The
 * collection keeps these tests sequential with other tests that open SQLite connections.
 */
using System;
using System.IO;
using HelperSQLite;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("SQLite connections")]
    public class LogTests
    {
        private static string LogFile
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "log", "log.txt"); }
        }

        private static string LogText()
        {
            // An absent log file reads as empty, so DoesNotContain checks pass and Contains checks
            // fail instead of throwing.
            return File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
        }

        private static string StandardError(Action action)
        {
            TextWriter saved = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            // The finally restores the saved writer even when the action throws, so later output
            // goes back to the real standard error.
            try { action(); }
            finally { Console.SetError(saved); }
            return writer.ToString();
        }

        [Fact]
        public void EachModeWritesOneLineToItsTarget()
        {
            string id = Guid.NewGuid().ToString("N");
            string error = StandardError(() =>
            {
                VLog.vmLogInfo("info " + id, LogMode.FileOnly);
                VLog.vmLogWarning("warning " + id, LogMode.DebugOnly);
                VLog.vmLogError("error " + id);
            });

            // Expected routing: FileOnly writes only to the file, DebugOnly writes only to
            // standard error, and vmLogError with no mode writes to both.
            Assert.Contains("Info: info " + id, LogText());
            Assert.DoesNotContain("warning " + id, LogText());
            Assert.Contains("Error: error " + id, LogText());
            Assert.DoesNotContain("info " + id, error);
            Assert.Contains("Warning: warning " + id, error);
            Assert.Contains("Error: error " + id, error);
        }

        [Fact]
        public void MissingFileAndUnknownConnectionThrow()
        {
            // A database path that does not exist throws its own exception instead of creating a
            // file, and switching to a connection name never opened throws another.
            Assert.Throws<ExceptionDBFileNotExists>(() => VHelperSQLite.vmConnect("x" + Guid.NewGuid(), Path.Combine(TestDb.NewFolder(), "none.db")));
            Assert.Throws<ExceptionDBConnectionMissing>(() => VHelperSQLite.vmSwithConnection("unknown"));
        }

        [Fact]
        public void FailingStatementsReturnTheDocumentedValueAndAreLogged()
        {
            string db = TestDb.Create();
            var columns = new VHelperSQLite.VTableColumnCollection();
            columns.Add("a", 1);
            StandardError(() =>
            {
                // Each failure is expected to return a sentinel instead of throwing: -1 for insert
                // and non-query, null for a query, including when the connection name is unknown.
                Assert.Equal(-1L, VHelperSQLite.vmInsert("missing_table", columns, null, db));
                Assert.Null(VHelperSQLite.vmExecuteQuery("SELECT * FROM missing_query", db));
                Assert.Equal(-1, VHelperSQLite.vmExecuteNonQuery("DELETE FROM missing_delete", db));
                Assert.Equal(-1, VHelperSQLite.vmExecuteNonQuery("DELETE FROM t", "unknown"));
            });

            string log = LogText();
            // The logged SQL shows the insert text built from the column collection, with one ?
            // placeholder for its single column.
            Assert.Contains("vmInsert : no such table: missing_table. SQL[INSERT  INTO missing_table (a) VALUES (?)]", log);
            Assert.Contains("SQL[SELECT * FROM missing_query]", log);
            Assert.Contains("SQL[DELETE FROM missing_delete]", log);
            Assert.Contains("Connection is missing in list of Connection: unknown", log);
        }
    }
}
