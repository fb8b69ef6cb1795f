/*
 * Runs the settings methods of Procedures, SqlDataAccess and SQLGenerator against a database file
 * built from schema.sql before each fact. The Procedures methods take the connection string and
 * answer JSON whose message is "Success" or starts with "ERROR: ", and whose data field, for
 * reads, holds more JSON. Results are checked by querying the tables back through the same
 * SqlDataAccess, blocking on its async calls with GetAwaiter().GetResult().
 */
using Library.DataAccess;
using Library.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Generator = Library.SQLGenerator.SQLGenerator;

namespace Library.Tests
{
    /// <summary>
    /// Through the SQL Server stand-in, on a SQLite file made from src/schema.sql.
    /// </summary>
    public class SettingsTests : TestBase
    {
        private readonly string _conn;
        private readonly SqlDataAccess _db;

        public SettingsTests()
        {
            // Data Source points at a file under Work; the same string goes to each Procedures
            // call, so they open the database the facts query.
            _conn = $"Data Source={Path.Combine(Work, "settings.db")};Initial Catalog=eAdapterOutbound2;Integrated Security=True";
            _db = new SqlDataAccess(_conn);
            // schema.sql creates the tables before each fact; a constructor cannot await, so it
            // blocks.
            _db.ExecuteNonQuery<object>(File.ReadAllText("schema.sql"), null).GetAwaiter().GetResult();
        }

        /// <summary>
        /// ToList materializes the rows so assertions can index them.
        /// </summary>
        private List<T> Query<T>(string sql, object parameters = null) => _db.ExecuteQuery<T, object>(sql, parameters).GetAwaiter().GetResult().ToList();

        /// <summary>
        /// One purpose with two FOLDER sends; the second uri contains dbo., and the first fact
        /// checks it is stored unchanged.
        /// </summary>
        private static string Purpose(string recipient, string purpose, string integrationType = "LOCAL")
        {
            return JsonConvert.SerializeObject(new APIRecipientIntegrationModel
            {
                msgpurpose = new tblMessagePurposeConfiguration { ProcedureId = 1, RecipientId = recipient, MessagePurpose = purpose, IsActive = true, IntegrationType = integrationType },
                sends = new List<tblSend> { new tblSend { uri = "/out/a", type = "FOLDER" }, new tblSend { uri = "/out/dbo.b", type = "FOLDER" } },
            });
        }

        [Fact]
        public void CreateMessagesConfigInsertsThePurposeAndItsSendsOnce()
        {
            string first = Procedures.CreateMessagesConfig(Log, Purpose("RECIP1", "CUSTOMS"), _conn);
            string zalveria = Procedures.CreateMessagesConfigZalveria(Log, Purpose("RECIP2", "ORDERS"), _conn);
            // Recipient and purpose differ from the first call only in case; it still answers
            // Success but adds neither a purpose nor sends, so the match ignores case.
            string again = Procedures.CreateMessagesConfig(Log, Purpose("recip1", "customs"), _conn);

            Assert.All(new[] { first, zalveria, again }, answer => Assert.Equal("Success", (string)JObject.Parse(answer)["message"]));
            var purposes = Query<tblMessagePurposeConfiguration>("SELECT * FROM tblMessagePurposeConfiguration ORDER BY Id");
            Assert.Equal(new[] { "RECIP1", "RECIP2" }, purposes.Select(p => p.RecipientId));
            Assert.True(purposes[0].IsActive);
            Assert.Equal(1, purposes[0].ProcedureId);
            var sends = Query<tblSend>("SELECT * FROM tblSend ORDER BY id");
            // Two sends per purpose, linked by msgpurpose_id in insertion order: four rows, not
            // six, since the repeat added none.
            Assert.Equal(new[] { purposes[0].Id, purposes[0].Id, purposes[1].Id, purposes[1].Id }, sends.Select(s => s.msgpurpose_id));
            Assert.Equal("/out/dbo.b", sends[1].uri);
        }

        [Fact]
        public void CreateMessagesConfigThatFailsLeavesNoPurposeBehind()
        {
            // Renaming the sends key leaves the purpose without sends, which makes the call fail.
            string withoutSends = Purpose("RECIP1", "CUSTOMS").Replace(",\"sends\":[", ",\"none\":[");

            string failed = Procedures.CreateMessagesConfig(Log, withoutSends, _conn);
            string retried = Procedures.CreateMessagesConfig(Log, Purpose("RECIP1", "CUSTOMS"), _conn);

            Assert.StartsWith("ERROR: ", (string)JObject.Parse(failed)["message"]);
            Assert.Equal("Success", (string)JObject.Parse(retried)["message"]);
            // After the failure and the retry there is one purpose with two sends, so the failed
            // call left no purpose row behind.
            Assert.Single(Query<tblMessagePurposeConfiguration>("SELECT * FROM tblMessagePurposeConfiguration"));
            Assert.Equal(2, Query<tblSend>("SELECT * FROM tblSend").Count);
        }

        [Fact]
        public void GetIntegrationMessagesConfigListsThePurposesOfTheKnownTypes()
        {
            // Lower-case local still counts as a known integration type; UNKNOWN does not, so the
            // full list holds only RECIP1.
            Procedures.CreateMessagesConfig(Log, Purpose("RECIP1", "CUSTOMS", "local"), _conn);
            Procedures.CreateMessagesConfig(Log, Purpose("RECIP2", "ORDERS", "UNKNOWN"), _conn);
            // A procedure row and a log row for purpose 1, which must come back inside its model.
            _db.ExecuteNonQuery("INSERT INTO tblProcedure (procedureName, dllFile, className) VALUES (@name, 'Library.dll', 'Library.Procedures')", new { name = "eadapter_to_folder" }).GetAwaiter().GetResult();
            _db.ExecuteNonQuery("INSERT INTO tblLogs (logfile, msgpurpose_id, datestamp) VALUES (@file, 1, '2024-01-02 03:04:05')", new { file = "log.txt" }).GetAwaiter().GetResult();

            // data is a JSON string inside the JSON answer, so it is parsed twice.
            var all = JsonConvert.DeserializeObject<List<APIRecipientIntegrationModel>>((string)JObject.Parse(Procedures.getIntegrationMessagesConfig(Log, _conn))["data"]);
            // The id arrives as a JSON string; by id, the purpose with the unknown type is still
            // returned, with both its sends.
            var byId = JsonConvert.DeserializeObject<List<APIRecipientIntegrationModel>>((string)JObject.Parse(Procedures.getIntegrationMessagesConfigByID(Log, "{\"id\":\"2\"}", _conn))["data"]);

            var model = Assert.Single(all);
            Assert.Equal("RECIP1", model.msgpurpose.RecipientId);
            Assert.Equal("eadapter_to_folder", model.procedures.Single().procedureName);
            Assert.Equal(new[] { "/out/a", "/out/dbo.b" }, model.sends.Select(s => s.uri));
            // The stored datestamp text is read back as a DateTime.
            Assert.Equal(new System.DateTime(2024, 1, 2, 3, 4, 5), model.logs.Single().datestamp);
            Assert.Equal("RECIP2", byId.Single().msgpurpose.RecipientId);
            Assert.Equal(2, byId.Single().sends.Count);
        }

        [Fact]
        public void GetIntegrationMessagesLogsByIdReadsTheLogFile()
        {
            string logfile = Path.Combine(Work, "recip.log");
            File.WriteAllText(logfile, "line 1\nline 2");
            _db.ExecuteNonQuery("INSERT INTO tblLogs (logfile, msgpurpose_id) VALUES (@logfile, 1)", new { logfile }).GetAwaiter().GetResult();

            // data is the content of the file named in tblLogs.logfile for purpose 1, encoded as a
            // JSON string.
            string answer = Procedures.getIntegrationMessagesLogsByID(Log, "{\"id\":\"1\"}", _conn);

            Assert.Equal("line 1\nline 2", JsonConvert.DeserializeObject<string>((string)JObject.Parse(answer)["data"]));
        }

        [Fact]
        public void ADatabaseWithoutTheTablesAnswersError()
        {
            // A new file with no tables: both calls answer with an ERROR: message instead of
            // throwing.
            string conn = $"Data Source={Path.Combine(Work, "empty.db")}";

            Assert.StartsWith("ERROR: ", (string)JObject.Parse(Procedures.CreateMessagesConfig(Log, Purpose("R", "P"), conn))["message"]);
            Assert.StartsWith("ERROR: ", (string)JObject.Parse(Procedures.getIntegrationMessagesConfig(Log, conn))["message"]);
        }

        [Fact]
        public void SqlDataAccessRunsQueriesWithParametersAndStoredProcedures()
        {
            // The apostrophe shows values travel as parameters, not as SQL text.
            _db.ExecuteNonQuery("INSERT INTO tblSend (msgpurpose_id, uri) VALUES (@id, @uri)", new { id = 7, uri = "it's" }).GetAwaiter().GetResult();
            // ExecuteStoreProcedure maps the anonymous object's property onto @msgpurpose_id of
            // this procedure.
            _db.ExecuteNonQuery<object>("CREATE PROCEDURE [dbo].[spSendsOf] @msgpurpose_id INT AS SELECT uri FROM [dbo].[tblSend] WHERE msgpurpose_id = @msgpurpose_id", null).GetAwaiter().GetResult();

            Assert.Equal("it's", Query<string>("SELECT uri FROM tblSend WHERE msgpurpose_id = @id", new { id = 7 }).Single());
            Assert.Equal("it's", _db.ExecuteStoreProcedure<string, object>("spSendsOf", new { msgpurpose_id = 7 }).GetAwaiter().GetResult().Single());
            // A purpose with no sends gives an empty result.
            Assert.Empty(_db.ExecuteStoreProcedure<string, object>("spSendsOf", new { msgpurpose_id = 8 }).GetAwaiter().GetResult());
        }

        [Fact]
        public void SqlGeneratorWritesSqlThatDoesWhatItsNameSays()
        {
            // The generator writes values into the SQL text, so O'Brien checks its quoting; the
            // second insert leaves type out.
            var row = new Dictionary<string, object> { { "id", 5 }, { "msgpurpose_id", 1 }, { "uri", "O'Brien" }, { "type", "FTP" } };
            _db.ExecuteNonQuery<object>(Generator.GetInsert("tblSend", row), null).GetAwaiter().GetResult();
            _db.ExecuteNonQuery<object>(Generator.GetInsert("tblSend", new Dictionary<string, object> { { "id", 6 }, { "msgpurpose_id", 2 }, { "uri", "z" } }), null).GetAwaiter().GetResult();

            // Columns id and uri, filtered on uri, highest id first.
            string select = Generator.GenerateSelect("tblSend", new List<string> { "id", "uri" }, new Dictionary<string, string> { { "uri", "O'Brien" } }, new List<string> { "id DESC" });
            Assert.Equal("O'Brien", Query<tblSend>(select).Single().uri);
            // The overload without a filter returns both rows, id descending.
            Assert.Equal(new[] { 6, 5 }, Query<int>(Generator.GenerateSelect("tblSend", new List<string> { "id" }, new List<string> { "id DESC" })));

            row["uri"] = "updated";
            // Updates the row whose id matches, taking the other values from row.
            _db.ExecuteNonQuery<object>(Generator.GetUpdate("tblSend", row, new List<string> { "id" }), null).GetAwaiter().GetResult();
            Assert.Equal("updated", Query<string>("SELECT uri FROM tblSend WHERE id = 5").Single());

            row["uri"] = "forced";
            // The upsert only changes an existing row whose type equals the given value: row 5
            // holds FTP, so with SFTP the uri stays updated, and with FTP it becomes forced.
            _db.ExecuteNonQuery<object>(Generator.GetUpsert("tblSend", row, new List<string> { "id" }, "type", "SFTP"), null).GetAwaiter().GetResult();
            Assert.Equal("updated", Query<string>("SELECT uri FROM tblSend WHERE id = 5").Single());
            _db.ExecuteNonQuery<object>(Generator.GetUpsert("tblSend", row, new List<string> { "id" }, "type", "FTP"), null).GetAwaiter().GetResult();
            Assert.Equal("forced", Query<string>("SELECT uri FROM tblSend WHERE id = 5").Single());
            // With only a key column and no row 9, the upsert inserts.
            _db.ExecuteNonQuery<object>(Generator.GetUpsert("tblSend", new Dictionary<string, object> { { "id", 9 }, { "msgpurpose_id", 3 }, { "uri", "new" } }, "id"), null).GetAwaiter().GetResult();
            Assert.Equal("new", Query<string>("SELECT uri FROM tblSend WHERE id = 9").Single());

            // Deletes only rows matching both pairs, here row 6.
            _db.ExecuteNonQuery<object>(Generator.GetDelete("tblSend", "uri", "z", "msgpurpose_id", "2"), null).GetAwaiter().GetResult();
            // The where clause is appended straight to the table name. Rows left: 5 with FTP and
            // 9, which has no type and is picked by the OR; 6 was deleted.
            Assert.Equal(new[] { 5, 9 }, Query<int>("SELECT id FROM tblSend" + Generator.GetWhereClause(new Dictionary<string, string> { { "type", "FTP" } }) + " OR id = 9 ORDER BY id"));
        }
    }
}
