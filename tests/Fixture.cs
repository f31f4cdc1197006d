using System.Data;
using Wrench_DataContract.AccessControl;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Wrench_Utilities;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Wrench_Tests
{
    /// <summary>
    /// Gives each test class instance a database file of its own and a folder that takes the
    /// mails sent (Mails), and the helpers that every module's tests share.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected readonly string Mails = Directory.CreateTempSubdirectory().FullName;

        protected DatabaseTest()
        {
            Environment.SetEnvironmentVariable("WRENCH_DB", "Data Source=" + Path.Combine(Path.GetTempPath(), "wrench-test-" + Guid.NewGuid().ToString("N") + ".db"));
            Environment.SetEnvironmentVariable("WRENCH_SMTP", Mails);
        }

        protected static int Sql(string sql, Dictionary<string, object> parameters = null) => new CDataAccess().Execute(sql, parameters);

        protected static DataTable Query(string sql) => new CDataAccess().GetDataSet(sql).Tables[0];

        /// <summary>Signs in as the given user (default: the seeded administrator) and gives the token.</summary>
        protected static string SignIn(string user = "admin", string password = "Admin@123") =>
            new AccessControl().Login(new LoginRequest { UserName = user, Password = password }).Token;

        /// <summary>A read request with the token and the filters given as name, value, ...</summary>
        protected static DataRequest Request(string token, params object[] filters) => new DataRequest { Token = token,
            objectProperties = filters.Chunk(2).Select(x => new ObjectProperty { PROPERTY = (string)x[0], PROPERTY_VALUE = x[1] }).ToList() };

        /// <summary>Adds a user with the administrator's password.</summary>
        protected static void AddUser(string user, string email = null, string mobile = null) =>
            Sql("INSERT INTO USERS (USER_NAME, PASSWORD_HASH, PASSWORD_SALT, EMAIL, MOBILE_NUMBER) SELECT @NAME, PASSWORD_HASH, PASSWORD_SALT, @EMAIL, @MOBILE FROM USERS WHERE USER_ID = 1",
                new Dictionary<string, object> { { "@NAME", user }, { "@EMAIL", email }, { "@MOBILE", mobile } });

        /// <summary>The status of the single process of a call.</summary>
        protected static int Status(List<ProcessDetail> details) => details.Single().ProcessStatus;

        /// <summary>A field of the single row of a table of a read.</summary>
        protected static object Field(DataResponse response, string table, string field) =>
            response.DataList[table].Single().Single(x => x.FieldName == field).Value;

        /// <summary>The text of every mail sent so far, in the order they were sent.</summary>
        protected string[] SentMails() => Directory.GetFiles(Mails).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText).ToArray();
    }
}
