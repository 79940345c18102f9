// Stand-in for Oracle's ODP.NET client (Oracle.DataAccess), which no registry serves: the members
// that the program calls, handing its Oracle SQL on to PostgreSQL through Npgsql. The Oracle
// functions that PostgreSQL lacks are in oracle.sql beside this file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
    // 0 stands for a parameter given without a type.
    public enum OracleDbType
    {
        RefCursor = 1
    }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Connection;
        internal NpgsqlTransaction Transaction;

        // USER ID and PASSWORD as given; DATA SOURCE names a connection string of the program's config.
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder();
            oracle.ConnectionString = connectionString;
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[(string)oracle["DATA SOURCE"]].ConnectionString);
            builder.Username = (string)oracle["USER ID"];
            builder.Password = (string)oracle["PASSWORD"];
            Connection = new NpgsqlConnection(builder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        internal bool InTransaction
        {
            get { return Transaction != null && !Transaction.IsCompleted; }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        public OracleTransaction BeginTransaction()
        {
            Transaction = Connection.BeginTransaction();
            return new OracleTransaction(Transaction);
        }
    }

    public class OracleTransaction
    {
        readonly NpgsqlTransaction transaction;

        internal OracleTransaction(NpgsqlTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Rollback()
        {
            transaction.Rollback();
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType oraType, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = oraType;
            Direction = direction;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public OracleDbType OracleDbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
    }

    public class OracleCommand : IDisposable
    {
        readonly string commandText;
        readonly OracleConnection connection;

        public OracleCommand(string cmdText, OracleConnection conn)
        {
            commandText = cmdText;
            connection = conn;
        }

        /// <summary>
        /// Ignored in this stub, which always binds parameters by name, while ODP.NET binds them by
        /// position unless this is set to true.
        /// </summary>
        public bool BindByName { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            if (CommandType != CommandType.StoredProcedure || Parameters.TrueForAll(parameter => parameter.Direction == ParameterDirection.Input))
            {
                return Build().ExecuteNonQuery();
            }
            Call();
            return -1;
        }

        // A stored procedure's reader gives the rows of its output ref cursor, else those of its function.
        public OracleDataReader ExecuteReader()
        {
            if (CommandType != CommandType.StoredProcedure)
            {
                return new OracleDataReader(Build().ExecuteReader());
            }
            DataTable rows = Call();
            foreach (OracleParameter parameter in Parameters)
            {
                if (parameter.Value is OracleRefCursor)
                {
                    rows = ((OracleRefCursor)parameter.Value).Rows;
                }
            }
            return new OracleDataReader(rows.CreateDataReader());
        }

        /// <summary>
        /// Does nothing in this stub and leaves the connection as it is, unlike ODP.NET, whose
        /// command releases its own resources here.
        /// </summary>
        public void Dispose()
        {
        }

        // Inputs go without a type, so that the server converts them as Oracle does.
        internal NpgsqlCommand Build()
        {
            List<string> arguments = new List<string>();
            NpgsqlCommand command = new NpgsqlCommand("", connection.Connection);
            foreach (OracleParameter parameter in Parameters)
            {
                if (parameter.Direction == ParameterDirection.Input)
                {
                    arguments.Add(":" + parameter.ParameterName);
                    command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, NpgsqlDbType.Unknown) { Value = parameter.Value });
                }
            }
            command.CommandText = CommandType == CommandType.StoredProcedure
                ? "SELECT * FROM " + commandText + "(" + string.Join(",", arguments) + ")"
                : Translate(commandText);
            return command;
        }

        // Runs a stored procedure as a PostgreSQL function, whose columns are its output parameters
        // in order. A ref cursor is read before the transaction that PostgreSQL keeps it in ends.
        DataTable Call()
        {
            using (NpgsqlTransaction own = connection.InTransaction ? null : connection.Connection.BeginTransaction())
            {
                DataTable rows = Fill(Build());
                int column = 0;
                foreach (OracleParameter parameter in Parameters)
                {
                    if (parameter.Direction != ParameterDirection.Input)
                    {
                        object value = rows.Rows[0][column++];
                        parameter.Value = parameter.OracleDbType != OracleDbType.RefCursor ? value
                            : new OracleRefCursor(Fill(new NpgsqlCommand("FETCH ALL IN \"" + value + "\"", connection.Connection)));
                    }
                }
                if (own != null)
                {
                    own.Commit();
                }
                return rows;
            }
        }

        static DataTable Fill(NpgsqlCommand command)
        {
            DataTable rows = new DataTable("Table");
            new NpgsqlDataAdapter(command).Fill(rows);
            return rows;
        }

        // The Oracle forms of the program's SQL in PostgreSQL's.
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bSYSDATE\b", "LOCALTIMESTAMP(0)", RegexOptions.IgnoreCase);
            sql = NameDerivedTables(sql);
            return sql.Contains("(+)") ? OuterJoins(sql) : sql;
        }

        // Oracle takes a derived table without an alias; PostgreSQL wants one.
        static string NameDerivedTables(string sql)
        {
            StringBuilder result = new StringBuilder();
            Stack<bool> derived = new Stack<bool>();
            bool quoted = false;
            for (int i = 0; i < sql.Length; i++)
            {
                result.Append(sql[i]);
                if (sql[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && sql[i] == '(')
                {
                    derived.Push(Regex.IsMatch(sql.Substring(0, i), @"\bFROM\s*$", RegexOptions.IgnoreCase));
                }
                else if (!quoted && sql[i] == ')' && derived.Pop()
                    && !Regex.IsMatch(sql.Substring(i + 1), @"^\s*(?!(WHERE|ORDER|GROUP)\b)[A-Z_]", RegexOptions.IgnoreCase))
                {
                    result.Append(" DERIVED" + i);
                }
            }
            return result.ToString();
        }

        // The (+) marks of the last WHERE as LEFT JOIN ... ON of the marked tables in the FROM list.
        static string OuterJoins(string sql)
        {
            Match where = Regex.Match(sql, @"\bWHERE\b((?:(?!\bWHERE\b).)*?)(\bORDER\s+BY\b.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            List<string> kept = new List<string>();
            Dictionary<string, string> joins = new Dictionary<string, string>();
            foreach (string condition in Regex.Split(where.Groups[1].Value, @"\bAND\b", RegexOptions.IgnoreCase))
            {
                Match outer = Regex.Match(condition, @"(\w+)\.\w+\s*\(\+\)");
                if (!outer.Success)
                {
                    kept.Add(condition);
                    continue;
                }
                string alias = outer.Groups[1].Value;
                joins[alias] = (joins.ContainsKey(alias) ? joins[alias] + "AND" : "") + condition.Replace("(+)", "");
            }
            string from = sql.Substring(0, where.Index);
            foreach (KeyValuePair<string, string> join in joins)
            {
                from = Regex.Replace(from, @",\s*(\w+\s+" + join.Key + @")(?=\s*(,|$))", " LEFT JOIN $1 ON" + join.Value);
            }
            return from + "WHERE" + string.Join("AND", kept) + where.Groups[2].Value;
        }
    }

    public class OracleDataAdapter
    {
        readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            command = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection))
        {
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return new NpgsqlDataAdapter(command.Build()).Fill(dataSet, srcTable);
        }

        public int Fill(DataSet dataSet, OracleRefCursor refCursor)
        {
            dataSet.Merge(refCursor.Rows);
            return refCursor.Rows.Rows.Count;
        }
    }

    public class OracleDataReader
    {
        readonly DbDataReader reader;

        internal OracleDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        public object this[int i]
        {
            get { return reader[i]; }
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }
}

namespace Oracle.DataAccess.Types
{
    public class OracleRefCursor
    {
        internal readonly DataTable Rows;

        internal OracleRefCursor(DataTable rows)
        {
            Rows = rows;
        }
    }
}
