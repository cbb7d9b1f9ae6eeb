// Stand-in for the Oracle providers' connection and command, shared by DDTek.Oracle and
// Oracle.DataAccess.Client: PostgreSQL, through Npgsql, takes the Oracle server's place.
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace OracleStandIn
{
    public class StandInConnection
    {
        internal NpgsqlConnection Connection;

        /// <summary>
        /// Reads host, port, service name (the PostgreSQL database), user and password from
        /// either provider's connection string. Data Source is a descriptor with (HOST=..)
        /// (PORT=..) (SERVICE_NAME=..), or else host[:port][/service].
        /// </summary>
        protected StandInConnection(string sConnectionString)
        {
            DbConnectionStringBuilder cs = new DbConnectionStringBuilder();
            cs.ConnectionString = sConnectionString;
            string sHost = Value(cs, "Host");
            string sPort = Value(cs, "Port");
            string sService = Value(cs, "Service Name");
            string sDataSource = Value(cs, "Data Source");
            if (sDataSource.StartsWith("("))
            {
                sHost = Regex.Match(sDataSource, @"\(HOST=([^)]*)\)", RegexOptions.IgnoreCase).Groups[1].Value;
                sPort = Regex.Match(sDataSource, @"\(PORT=([^)]*)\)", RegexOptions.IgnoreCase).Groups[1].Value;
                sService = Regex.Match(sDataSource, @"\(SERVICE_NAME=([^)]*)\)", RegexOptions.IgnoreCase).Groups[1].Value;
            }
            else if (!String.IsNullOrEmpty(sDataSource))
            {
                Match m = Regex.Match(sDataSource, @"^([^:/]*)(?::([^/]*))?(?:/(.*))?$");
                sHost = m.Groups[1].Value;
                sPort = m.Groups[2].Value;
                sService = m.Groups[3].Value;
            }

            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
            pg.Host = sHost;
            if (!String.IsNullOrEmpty(sPort))
                pg.Port = Int32.Parse(sPort);
            if (!String.IsNullOrEmpty(sService))
                pg.Database = sService;
            pg.Username = Value(cs, "User ID");
            pg.Password = Value(cs, "Password");
            Connection = new NpgsqlConnection(pg.ConnectionString);
        }

        private static string Value(DbConnectionStringBuilder cs, string sKey)
        {
            object o;
            return cs.TryGetValue(sKey, out o) ? o.ToString() : "";
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }
    }

    public class StandInCommand : NpgsqlCommand
    {
        protected StandInCommand(string sSql, StandInConnection cn)
            : base(sSql, cn.Connection)
        {
        }

        /// <summary>
        /// The Oracle text as PostgreSQL runs it. An anonymous block BEGIN ... END; runs as a
        /// DO block whose statements are PERFORMed; its label and constant stand for the
        /// package constant DBMS_METADATA.SESSION_TRANSFORM.
        /// </summary>
        protected virtual string Translate(string sSql)
        {
            Match m = Regex.Match(sSql, @"^\s*BEGIN\s+(.*)\bEND;\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!m.Success)
                return sSql;
            StringBuilder sb = new StringBuilder("DO $$ <<dbms_metadata>> DECLARE session_transform integer := -1; BEGIN ");
            foreach (string sStatement in m.Groups[1].Value.Split(';'))
            {
                if (sStatement.Trim() != "")
                    sb.Append("PERFORM " + sStatement.Trim() + "; ");
            }
            return sb.Append("END $$").ToString();
        }

        public override int ExecuteNonQuery()
        {
            CommandText = Translate(CommandText);
            return base.ExecuteNonQuery();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            CommandText = Translate(CommandText);
            return base.ExecuteDbDataReader(behavior);
        }
    }
}
