using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Wrench_DataContract.Utilities;

namespace Wrench_Utilities
{
    /// <summary>
    /// The one data-access class of the back end: parameterised SQL in, a DataSet or a value out.
    /// The connection string comes from the setting WRENCH_DB (default: wrench.db beside the
    /// program); the embedded schema is applied on the first use of each database.
    /// </summary>
    public class CDataAccess
    {
        private static readonly HashSet<string> moReady = new HashSet<string>();

        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("WRENCH_DB") ?? "Data Source=" + Path.Combine(AppContext.BaseDirectory, "wrench.db");

        /// <summary>Opens a connection, applying the schema first if this database has not had it.</summary>
        public SqliteConnection Open()
        {
            SqliteConnection oConnection = new SqliteConnection(ConnectionString);
            oConnection.Open();
            lock (moReady)
            {
                if (moReady.Add(ConnectionString))
                {
                    using Stream oStream = typeof(CDataAccess).Assembly.GetManifestResourceStream("Wrench.Schema.sql");
                    using SqliteCommand oCommand = oConnection.CreateCommand();
                    oCommand.CommandText = new StreamReader(oStream).ReadToEnd();
                    oCommand.ExecuteNonQuery();
                }
            }
            return oConnection;
        }

        private static SqliteCommand Command(SqliteConnection oConnection, string sSql, Dictionary<string, object> dicParameters)
        {
            SqliteCommand oCommand = oConnection.CreateCommand();
            oCommand.CommandText = sSql;
            foreach (KeyValuePair<string, object> oParameter in dicParameters ?? new Dictionary<string, object>())
            {
                oCommand.Parameters.AddWithValue(oParameter.Key, oParameter.Value ?? DBNull.Value);
            }
            return oCommand;
        }

        /// <summary>Runs a query; each result set becomes a table, named in order by sTableNames.</summary>
        public DataSet GetDataSet(string sSql, Dictionary<string, object> dicParameters = null, params string[] sTableNames)
        {
            DataSet dsResult = new DataSet();
            using SqliteConnection oConnection = Open();
            using SqliteCommand oCommand = Command(oConnection, sSql, dicParameters);
            using SqliteDataReader oReader = oCommand.ExecuteReader();
            do
            {
                DataTable dtResult = new DataTable(dsResult.Tables.Count < sTableNames.Length ? sTableNames[dsResult.Tables.Count] : "TABLE" + dsResult.Tables.Count);
                for (int iField = 0; iField < oReader.FieldCount; iField++)
                {
                    dtResult.Columns.Add(oReader.GetName(iField), typeof(object));
                }
                while (oReader.Read())
                {
                    object[] arrValues = new object[oReader.FieldCount];
                    oReader.GetValues(arrValues);
                    dtResult.Rows.Add(arrValues);
                }
                dsResult.Tables.Add(dtResult);
            } while (oReader.NextResult());
            return dsResult;
        }

        /// <summary>
        /// Reads sSql as a table named sTableName, keeping the rows that match every filter. A
        /// filter names a column of the query; its value goes in as a parameter.
        /// </summary>
        public DataSet GetFiltered(string sSql, string sTableName, List<ObjectProperty> lstFilters, Dictionary<string, object> dicParameters = null)
        {
            dicParameters = new Dictionary<string, object>(dicParameters ?? new Dictionary<string, object>());
            List<string> lstColumns = GetDataSet("SELECT * FROM (" + sSql + ") LIMIT 0", dicParameters).Tables[0].Columns
                .Cast<DataColumn>().Select(x => x.ColumnName).ToList();
            List<string> lstConditions = new List<string>();
            foreach (ObjectProperty oFilter in lstFilters ?? new List<ObjectProperty>())
            {
                string sColumn = lstColumns.FirstOrDefault(x => string.Equals(x, oFilter.PROPERTY, StringComparison.OrdinalIgnoreCase));
                if (sColumn == null)
                {
                    throw new ArgumentException("Unknown filter " + oFilter.PROPERTY + ".");
                }
                lstConditions.Add("\"" + sColumn + "\" = @F" + lstConditions.Count);
                dicParameters["@F" + (lstConditions.Count - 1)] = oFilter.PROPERTY_VALUE;
            }
            string sWhere = lstConditions.Count > 0 ? " WHERE " + string.Join(" AND ", lstConditions) : "";
            return GetDataSet("SELECT * FROM (" + sSql + ")" + sWhere, dicParameters, sTableName);
        }

        /// <summary>Runs sSql and gives the first column of its first row (null when there is none), e.g. an id from INSERT ... RETURNING.</summary>
        public object GetValue(string sSql, Dictionary<string, object> dicParameters = null)
        {
            using SqliteConnection oConnection = Open();
            using SqliteCommand oCommand = Command(oConnection, sSql, dicParameters);
            object oValue = oCommand.ExecuteScalar();
            return oValue == DBNull.Value ? null : oValue;
        }

        /// <summary>Runs a statement and gives the number of rows it changed.</summary>
        public int Execute(string sSql, Dictionary<string, object> dicParameters = null)
        {
            using SqliteConnection oConnection = Open();
            using SqliteCommand oCommand = Command(oConnection, sSql, dicParameters);
            return oCommand.ExecuteNonQuery();
        }
    }
}
