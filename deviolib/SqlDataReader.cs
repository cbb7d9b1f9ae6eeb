using System;
using System.Data;

namespace deviolib
{
    /// <summary>
    /// Reads the rows of a command's query, columns by name. The constructor executes the query,
    /// so a view that the user may not read throws here, before any row is read.
    /// </summary>
    public class SqlDataReader
    {
        private IDataReader dr;

        public SqlDataReader(IDbCommand cm)
        {
            dr = cm.ExecuteReader();
        }

        public bool Read()
        {
            return dr.Read();
        }

        public string GetString(string sColumnName)
        {
            return Convert.ToString(dr[sColumnName]);
        }

        public void Close()
        {
            dr.Close();
        }
    }
}
