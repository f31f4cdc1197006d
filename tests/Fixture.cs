using System.Data;
using Wrench_Utilities;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Wrench_Tests
{
    /// <summary>Gives each test class instance a database file of its own.</summary>
    public abstract class DatabaseTest
    {
        protected DatabaseTest()
        {
            Environment.SetEnvironmentVariable("WRENCH_DB", "Data Source=" + Path.Combine(Path.GetTempPath(), "wrench-test-" + Guid.NewGuid().ToString("N") + ".db"));
        }

        protected static int Sql(string sql, Dictionary<string, object> parameters = null) => new CDataAccess().Execute(sql, parameters);

        protected static DataTable Query(string sql) => new CDataAccess().GetDataSet(sql).Tables[0];
    }
}
