using System;
using System.IO;
using HelperSQLite;

namespace SpeechCourse.Tests
{
    // Test classes run in parallel; those that share a static of the library (the current SQLite
    // connection and the log, the store's root, the scoring parser's last result) share a collection.

    /// <summary>A fresh database file under a temporary folder, registered under its own name.</summary>
    public static class TestDb
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "speechcourse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Connects a new empty file and runs the schema file's statements one by one.</summary>
        public static string Create(string schemaFile = null)
        {
            string file = Path.Combine(NewFolder(), "test.db");
            File.WriteAllBytes(file, new byte[0]);
            string name = "db" + Guid.NewGuid().ToString("N");
            VHelperSQLite.vmConnect(name, file);
            VHelperSQLite.vmSwithConnection(name);
            if (schemaFile != null)
            {
                string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, schemaFile));
                foreach (string statement in schema.Split(';'))
                {
                    if (statement.Trim().Length > 0)
                        VHelperSQLite.vmExecuteNonQuery(statement, name);
                }
            }
            return name;
        }
    }
}
