/*
 * Wraps a single SQLite connection with a stored SQL text and an optional transaction, exposing
 * connect, query, non-query and commit/rollback calls. The connection string comes from the
 * constructor or SetConnectionString, and Open must run before Begin, Select or UPDATE, since they
 * use the connection field as it stands. SQL passed to UPDATE replaces the stored text for later
 * calls, while SQL passed to Select applies to that call only. Dispose releases the transaction
 * first, then closes and releases the connection.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace SQLiteMaintenance.Lib
{
    public class ClsDbSql : IDisposable
    {
        private bool _disposed;   //Disposedが複数回呼ばれた時のメッセージ表示予防用
        private SQLiteConnection _con;
        private SQLiteCommand _sqlcmd;
        private string _strSQL;
        /// <summary>
        /// Holds the transaction from the latest Begin call. Commit and Rollback act on it only
        /// when it is non-null, and neither clears it afterwards.
        /// </summary>
        private SQLiteTransaction _transaction;
        private string _connectionString;

        /// <summary>
        /// Exposed only through pTable. Select and Select_Tran build and return their own new
        /// tables and never fill this one.
        /// </summary>
        private DataTable _table = new DataTable();

        //コンストラクタ
        public ClsDbSql(string ConnectionString, string strSQL = "")
        {
            _connectionString = ConnectionString;
            _strSQL = strSQL;
        }

        //接続文字列 登録
        public void SetConnectionString(string ConnectionString)
        {
            _connectionString = ConnectionString;
        }

        //リソースの解放
        protected void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                if (disposing)
                {
                    // The transaction is released before the connection is closed, so it is not
                    // left tied to a closed connection.
                    if (_transaction != null) _transaction.Dispose();
                    if (_con != null)
                    {
                        Close();
                        _con.Dispose();
                    }
                }

                // Dispose()が呼び出された
                _disposed = true;
            }
        }

        //Disposeで呼び出されるSub
        public void Dispose()
        {
            //ガーベージ・コレクタからこのオブジェクトのファイナライザを呼び出す必要がないことを伝える
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //切断
        public void Close()
        {
            try
            {
                if (_con != null && _con.State == ConnectionState.Open)
                {

                    _con.Close();
                }

            }
            catch
            {
                throw;
            }
        }

        //トランザクション開始
        public SQLiteTransaction Begin()
        {
            try
            {
                _transaction = _con.BeginTransaction();
            }
            catch
            {
                throw;
            }

            return _transaction;
        }

        //接続
        public void Open()
        {
            try
            {
                // A connection is created only when none exists, so one assigned through pConn is
                // reused rather than replaced.
                if (_con == null)
                {
                    _con = new SQLiteConnection();
                }

                // The connection string is applied only while the connection is closed. A string
                // set after Open takes effect only after Close and a new Open.
                if (_con.State == ConnectionState.Closed)
                {
                    _con.ConnectionString = _connectionString;
                    _con.Open();
                }

            }
            catch
            {
                throw;
            }
        }

        //読込みSQL文　設定
        public void Set(string strSQL)
        {
            _strSQL = strSQL;
        }

        //SQL Connection取得
        public SQLiteConnection pConn
        {
            get
            {
                return _con;
            }
            set
            {
                _con = value;
            }
        }

        //読込Table取得・設定
        public DataTable pTable
        {
            get
            {
                return _table;
            }
            set
            {
                _table = value;
            }
        }

        //SQL 読込み
        public DataTable Select(string strSQL = null)
        {
            // Starts from the stored SQL text. A non-empty argument overrides it for this call
            // only and, unlike UPDATE, is not stored.
            SQLiteCommand cmd = new SQLiteCommand(_strSQL, _con);

            if (strSQL != null && strSQL != "")
            {
                cmd.CommandText = strSQL;
            }

            DataTable Table = new DataTable();

            SQLiteDataAdapter sqliteAdapter = new SQLiteDataAdapter(cmd);

            try
            {
                sqliteAdapter.Fill(Table);

            }
            catch
            {
                throw;
            }
            finally
            {
                cmd.Dispose();
                sqliteAdapter.Dispose();
            }

            return Table;
        }

        /// <summary>
        /// Same result as Select. The only difference is that the command is released through a
        /// using block.
        /// </summary>
        public DataTable Select_Tran(string strSQL = null)
        {
            DataTable Table = new DataTable();

            using (SQLiteCommand cmd = new SQLiteCommand(_strSQL, _con))
            {
                if (strSQL != null && strSQL != "")
                {
                    cmd.CommandText = strSQL;
                }

                SQLiteDataAdapter sqliteAdapter = new SQLiteDataAdapter(cmd);

                try
                {
                    sqliteAdapter.Fill(Table);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    sqliteAdapter.Dispose();
                }
            }

            return Table;
        }

        //SQL UPDATE/INSERT/DELETE
        public int UPDATE(string strSQL = "")
        {
            int rtn = 0;

            // A non-empty argument replaces the stored SQL, so a later UPDATE() with no argument
            // runs that same statement again.
            if (strSQL != null && strSQL != "")
            {
                _strSQL = strSQL;
            }

            using (SQLiteCommand cmd = new SQLiteCommand(_con))
            {
                try
                {
                    cmd.CommandText = _strSQL;
                    // ExecuteNonQuery returns the number of rows affected, which becomes the
                    // method's result; rtn stays 0 only if the call itself returns 0.
                    rtn = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return rtn;
        }

        /// <summary>
        /// Same logic as UPDATE, including overwriting the stored SQL text.
        /// </summary>
        public int UPDATE_Tran(string strSQL = "")
        {
            int rtn = 0;

            if (strSQL != null && strSQL != "")
            {
                _strSQL = strSQL;
            }

            using (SQLiteCommand cmd = new SQLiteCommand(_con))
            {
                try
                {
                    cmd.CommandText = _strSQL;
                    rtn = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return rtn;
        }

        public static string SqlEescape(string val)
        {
            // Wraps the value in single quotes and doubles each embedded quote, so O'Brien becomes
            // 'O''Brien'. A null value throws at Replace.
            return "'" + val.Replace("'", "''") + "'";
        }

        public void Commit()
        {
            try
            {
                // Without a prior Begin, Commit does nothing, and Rollback behaves the same way.
                if (_transaction != null)
                {
                    _transaction.Commit();
                }
            }
            catch
            {
                throw;
            }
        }

        public void Rollback()
        {
            try
            {
                if (_transaction != null)
                {
                    _transaction.Rollback();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
