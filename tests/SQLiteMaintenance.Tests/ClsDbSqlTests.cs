/*
 * Tests ClsDbSql against real SQLite files in a random temporary folder, which Dispose deletes
 * after each test. They cover opening and switching databases, reading with stored or passed SQL,
 * counted changes, commit and rollback, string quoting, and errors from bad SQL.
 */
using System;
using System.Data.SQLite;
using System.IO;
using SQLiteMaintenance.Lib;
using Xunit;

namespace SQLiteMaintenance.Tests
{
    public class ClsDbSqlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and files
        /// such as items.db never carry over.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ClsDbSqlTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        //テスト用DBの接続文字列
        private string Conn(string name)
        {
            return "Data Source=" + Path.Combine(_folder, name);
        }

        //テーブル items (name) を作って開いたClsDbSqlを返す
        private ClsDbSql OpenItems()
        {
            ClsDbSql db = new ClsDbSql(Conn("items.db"));
            db.Open();
            // IF NOT EXISTS keeps this from failing if items.db already has the table.
            db.UPDATE("CREATE TABLE IF NOT EXISTS items (name TEXT)");
            return db;
        }

        [Fact]
        public void Connect()
        {
            ClsDbSql db = new ClsDbSql(Conn("a.db"));
            // Close before Open, and the double Close below, are expected not to throw.
            db.Close();
            db.Open();
            Assert.True(File.Exists(Path.Combine(_folder, "a.db")));
            db.UPDATE("CREATE TABLE t (x)");

            db.SetConnectionString(Conn("b.db"));
            db.Close();
            db.Close();
            db.Open();
            // An empty sqlite_master shows the reopened connection now points at the new, empty
            // b.db, not a.db.
            Assert.Empty(db.Select("SELECT name FROM sqlite_master").Rows);

            // The inner connection is taken before the two Dispose calls so the test can check it
            // was disposed.
            SQLiteConnection con = db.pConn;
            db.Dispose();
            db.Dispose();
            Assert.Throws<ObjectDisposedException>(() => con.Open());
        }

        [Fact]
        public void Read()
        {
            using (ClsDbSql db = OpenItems())
            {
                db.UPDATE("INSERT INTO items VALUES ('a')");
                db.Set("SELECT name FROM items");
                Assert.Equal("a", db.Select().Rows[0]["name"]);

                // SQLite returns count(*) as a long, hence 1L; the next line checks that passing
                // SQL here leaves the statement stored by Set unchanged.
                Assert.Equal(1L, db.Select("SELECT count(*) FROM items").Rows[0][0]);
                Assert.Equal("a", db.Select().Rows[0]["name"]);
            }

            using (ClsDbSql db = new ClsDbSql(Conn("items.db"), "SELECT name FROM items"))
            {
                db.Open();
                Assert.Single(db.Select().Rows);
            }
        }

        [Fact]
        public void Change()
        {
            using (ClsDbSql db = OpenItems())
            {
                db.UPDATE("INSERT INTO items VALUES ('a'), ('b')");
                Assert.Equal(2, db.UPDATE("UPDATE items SET name = name || 'x'"));
                // The test expects UPDATE() to rerun the last statement, appending another x: 'a'
                // becomes 'axx' and 2 rows change again.
                Assert.Equal(2, db.UPDATE());
                Assert.Equal("axx", db.Select("SELECT name FROM items ORDER BY name").Rows[0]["name"]);
            }
        }

        [Fact]
        public void Transactions()
        {
            using (ClsDbSql db = OpenItems())
            {
                // Commit and Rollback with no open transaction are expected to do nothing.
                db.Commit();
                db.Rollback();

                db.Begin();
                db.UPDATE_Tran("INSERT INTO items VALUES ('gone')");
                // Select_Tran sees the uncommitted row, and the Rollback below removes it.
                Assert.Single(db.Select_Tran("SELECT name FROM items").Rows);
                db.Rollback();
                Assert.Empty(db.Select("SELECT name FROM items").Rows);

                db.Begin();
                db.UPDATE_Tran("INSERT INTO items VALUES ('kept')");
                db.Set("SELECT name FROM items");
                Assert.Equal("kept", db.Select_Tran().Rows[0]["name"]);
                db.Commit();
            }

            // A new connection confirms that 'kept' was written to the file.
            using (ClsDbSql db = new ClsDbSql(Conn("items.db"), "SELECT name FROM items"))
            {
                db.Open();
                Assert.Equal("kept", db.Select().Rows[0]["name"]);
            }
        }

        [Fact]
        public void Quote()
        {
            // SqlEescape adds outer single quotes and doubles each inner quote.
            Assert.Equal("'O''Brien'", ClsDbSql.SqlEescape("O'Brien"));

            using (ClsDbSql db = OpenItems())
            {
                db.UPDATE("INSERT INTO items VALUES (" + ClsDbSql.SqlEescape("O'Brien") + ")");
                Assert.Equal("O'Brien", db.Select("SELECT name FROM items").Rows[0]["name"]);
            }
        }

        [Fact]
        public void BadStatementThrows()
        {
            using (ClsDbSql db = OpenItems())
            {
                // A misspelled keyword and a missing table both raise SQLiteException to the
                // caller.
                Assert.Throws<SQLiteException>(() => db.Select("SELEC name FROM items"));
                Assert.Throws<SQLiteException>(() => db.UPDATE("INSERT INTO missing VALUES (1)"));
            }
        }
    }
}
