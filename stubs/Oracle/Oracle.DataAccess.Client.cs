// Stand-in for ODP.NET (Oracle.DataAccess.Client), with the members that oraddlscript
// calls; PostgreSQL takes the Oracle server's place.
using Npgsql;
using OracleStandIn;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Add returns an NpgsqlParameter in this stub, where ODP.NET's Add returns an OracleParameter.
    /// </summary>
    public class OracleConnection : StandInConnection
    {
        public OracleConnection(string sConnectionString)
            : base(sConnectionString)
        {
        }
    }

    public class OracleCommand : StandInCommand
    {
        public OracleCommand(string sSql, OracleConnection cn)
            : base(sSql, cn)
        {
        }

        public new OracleParameterCollection Parameters
        {
            get { return new OracleParameterCollection(base.Parameters); }
        }
    }

    public class OracleParameterCollection
    {
        private NpgsqlParameterCollection parameters;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public NpgsqlParameter Add(string sName, object oValue)
        {
            return parameters.AddWithValue(sName, oValue);
        }

        public NpgsqlParameter this[string sName]
        {
            get { return parameters[sName]; }
        }
    }
}
