/*
 * Runs SQL and stored functions against PostgreSQL with positional parameters. Outside a
 * transaction each call uses its own connection; inside one, all calls share a single connection.
 * beginTransaction opens the connection and transaction that later calls reuse until commitTrans
 * or rollBackTrans disposes both. Every query path goes through Run, which picks the connection
 * according to whether a transaction is open.
 */
using System;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace PgConn
{
    /// <summary>
    /// The PostgreSQL wrapper every service creates. @1 … @n in the SQL bind prm[0] … prm[n-1].
    /// Outside a transaction each call takes a pooled connection and gives it back.
    /// </summary>
    public class ClsPgConn
    {
        private readonly string cnnString;
        private NpgsqlConnection cnn;
        private NpgsqlTransaction trans;

        public ClsPgConn(string connectionString)
        {
            cnnString = connectionString;
        }

        public void beginTransaction(IsolationLevel level)
        {
            // Starting a new transaction first rolls back and closes any one still open, so
            // unfinished work is not joined to the new unit.
            rollBackTrans();
            cnn = new NpgsqlConnection(cnnString);
            cnn.Open();
            trans = cnn.BeginTransaction(level);
        }

        public void commitTrans()
        {
            if (trans == null) return;
            try { trans.Commit(); }
            finally { EndTrans(); }
        }

        public void rollBackTrans()
        {
            if (trans == null) return;
            try { trans.Rollback(); }
            finally { EndTrans(); }
        }

        private void EndTrans()
        {
            trans.Dispose();
            trans = null;
            cnn.Dispose();
            cnn = null;
        }

        public DataTable execSQL(string sql, params object[] prm)
        {
            return Run(sql, prm, cmd =>
            {
                DataTable dt = new DataTable();
                using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(cmd)) da.Fill(dt);
                return dt;
            });
        }

        public void execUpdateSQL(string sql, params object[] prm)
        {
            Run(sql, prm, cmd => cmd.ExecuteNonQuery());
        }

        public object execScalar(string fn, params object[] prm)
        {
            // The function is wrapped in a SELECT. A null scalar result comes back as
            // DBNull.Value, so callers can treat both alike.
            return Run(CallSql(fn, prm), prm, cmd => cmd.ExecuteScalar() ?? DBNull.Value);
        }

        public void execUpdate(string fn, params object[] prm)
        {
            execScalar(fn, prm);
        }

        private static string CallSql(string fn, object[] prm)
        {
            string[] args = new string[prm == null ? 0 : prm.Length];
            for (int i = 0; i < args.Length; i++) args[i] = "@" + (i + 1);
            // For fn "f" with two values this gives "SELECT f(@1,@2)"; with no values it gives
            // "SELECT f()".
            return "SELECT " + fn + "(" + string.Join(",", args) + ")";
        }

        private T Run<T>(string sql, object[] prm, Func<NpgsqlCommand, T> work)
        {
            NpgsqlConnection c = trans != null ? cnn : new NpgsqlConnection(cnnString);
            try
            {
                if (trans == null) c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c, trans))
                {
                    for (int i = 0; prm != null && i < prm.Length; i++)
                    {
                        NpgsqlParameter p = new NpgsqlParameter((i + 1).ToString(), prm[i] ?? DBNull.Value);
                        // Strings and nulls are sent untyped so the server infers their type from
                        // the SQL around the placeholder.
                        if (prm[i] == null || prm[i] is DBNull || prm[i] is string) p.NpgsqlDbType = NpgsqlDbType.Unknown;
                        cmd.Parameters.Add(p);
                    }
                    return work(cmd);
                }
            }
            finally
            {
                // Only a connection opened here is disposed; the transaction's connection stays
                // open for the next call.
                if (trans == null) c.Dispose();
            }
        }
    }
}
