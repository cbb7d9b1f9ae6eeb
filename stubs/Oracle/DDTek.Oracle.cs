// Stand-in for DataDirect's Oracle provider (DDTek.Oracle), with the members that
// oraddlscriptdd calls; PostgreSQL takes the Oracle server's place.
using System.Text;
using OracleStandIn;

namespace DDTek.Oracle
{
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

        // DataDirect binds '?' markers by position: each takes the name of its parameter.
        protected override string Translate(string sSql)
        {
            string[] sParts = sSql.Split('?');
            StringBuilder sb = new StringBuilder(sParts[0]);
            for (int i = 1; i < sParts.Length; i++)
                sb.Append(Parameters[i - 1].ParameterName).Append(sParts[i]);
            return base.Translate(sb.ToString());
        }
    }
}
