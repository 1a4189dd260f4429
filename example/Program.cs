/*
 * Runs the SQL statements given after the first argument against the SQLite file named by the
 * first argument, all in one transaction. Statements starting with SELECT print their rows; any
 * other statement prints what UPDATE_Tran returns. The transaction is committed after the last
 * statement.
 */
using System;
using System.Data;
using SQLiteMaintenance.Lib;

namespace SQLiteMaintenance.Example
{
    public class Program
    {
        //引数: <database file> <SQL statement>...
        public static void Main(string[] args)
        {
            using (ClsDbSql db = new ClsDbSql("Data Source=" + args[0]))
            {
                db.Open();
                db.Begin();

                try
                {
                    // Index 0 is the database path, so statements start at 1; with no statements
                    // an empty transaction is committed.
                    for (int i = 1; i < args.Length; i++)
                    {
                        // Leading spaces and letter case are ignored, so " select 1" prints rows,
                        // while a query starting with WITH goes to UPDATE_Tran.
                        if (args[i].TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (DataRow row in db.Select_Tran(args[i]).Rows)
                            {
                                Console.WriteLine(string.Join("|", row.ItemArray));
                            }
                        }
                        else
                        {
                            Console.WriteLine(db.UPDATE_Tran(args[i]));
                        }
                    }
                }
                catch
                {
                    // Nothing of this run is kept when one statement fails.
                    db.Rollback();
                    throw;
                }

                db.Commit();
            }
        }
    }
}
