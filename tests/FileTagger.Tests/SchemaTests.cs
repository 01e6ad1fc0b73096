/*
 * Each test opens its own copy of the shipped SystemFiles.db3 and runs a statement the program
 * uses against it, checking column names, value types and default values.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace FileTagger.Tests
{
    /// <summary>
    /// The shipped SystemFiles.db3 against the reads and writes of the program's statements.
    /// </summary>
    public class SchemaTests
    {
        /// <summary>
        /// Overwrites a fresh temp file with the database so test writes stay off the shipped file;
        /// FailIfMissing makes the open throw instead of creating an empty database. The caller
        /// disposes the connection.
        /// </summary>
        private static SQLiteConnection OpenCopy()
        {
            string copy = Path.GetTempFileName();
            File.Copy("SystemFiles.db3", copy, true);
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + copy + ";FailIfMissing=True;");
            conn.Open();
            return conn;
        }

        [Fact]
        public void StartReadsEverySettingAsText()
        {
            using (SQLiteConnection conn = OpenCopy())
            {
                SQLiteCommand getSettings = conn.CreateCommand();
                getSettings.CommandText = "SELECT * FROM settings";
                SQLiteDataReader sets = getSettings.ExecuteReader();
                Dictionary<string, string> mySettings = new Dictionary<string, string>();
                while (sets.Read())
                {
                    // The string casts throw if any setting row holds a non-text value, and Add
                    // throws on a duplicate item, so this loop checks both.
                    mySettings.Add((string)sets["item"], (string)sets["value"]);
                }

                Assert.Equal("0", mySettings["start_mini"]);
                Assert.Equal("true", mySettings["minimize"]);
                Assert.Equal("1", mySettings["notify_type"]);
                Assert.Equal("doc pdf odt mp3 jpg png txt", mySettings["extn"]);
            }
        }

        [Fact]
        public void WatchedFileGoesToTheUntaggedListWithADate()
        {
            using (SQLiteConnection conn = OpenCopy())
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // Leaves out indexed and date, so the schema must give both a default for the
                // select below to find this row.
                cmd.CommandText = "INSERT INTO files (name,extension,path,size,drive_id) VALUES(@name,@extension,@path,@size,@driveId);";
                cmd.Parameters.AddWithValue("@name", "a.txt");
                cmd.Parameters.AddWithValue("@extension", ".txt");
                cmd.Parameters.AddWithValue("@path", @"C:\docs");
                cmd.Parameters.AddWithValue("@size", 10L);
                cmd.Parameters.AddWithValue("@driveId", 1);
                cmd.ExecuteNonQuery();

                cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT * FROM files WHERE indexed=0";
                SQLiteDataReader rdr = cmd.ExecuteReader();
                Assert.True(rdr.Read());
                Assert.Equal("a.txt", rdr["name"].ToString());
                // A non-empty date shows that the column default filled it in.
                Assert.NotEqual("", rdr["date"].ToString());
            }
        }
    }
}
