/*
 * Tests the genealogy gateway, each instance against its own database seeded with three facilities
 * and signed in as the seeded administrator. Keys can only be made for a facility and format once
 * settings for that pair are saved, so most tests save settings first. The key sequence then
 * starts at the configured start number in every test. The private helpers build requests that
 * carry the test's token and PROCESS_ID 1, read a single message, or read one column across the
 * rows of a list.
 */
using Wrench_DataContract.Genealogy;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class GenealogyTests : DatabaseTest
    {
        private readonly Genealogy gateway = new Genealogy();
        private readonly string token;

        /// <summary>
        /// The base constructor has already pointed WRENCH_DB at a new file, so these rows land in
        /// this instance's database. Facility 9 is left out on purpose for the refusal checks.
        /// </summary>
        public GenealogyTests()
        {
            Sql("INSERT INTO FACILITY (FACILITY_ID, FACILITY_NAME) VALUES (1, 'Yard'), (2, 'Site'), (3, 'Shop')");
            token = SignIn();
        }

        /// <summary>
        /// Saves one settings row for a facility and format. Keys are the prefix followed by a
        /// zero-padded number SEQUENCE_LENGTH digits wide, counting from START_NUMBER.
        /// </summary>
        private ProcessResponse Settings(long facility, string format, string prefix, int length, long start) =>
            gateway.SaveGenealogySettings(new GenealogySettingsRequest { Token = token, oGenoSettings = [new GenealogySettingsInfo
                { PROCESS_ID = 1, FACILITY_ID = facility, GENEALOGY_FORMAT = format, PREFIX = prefix, SEQUENCE_LENGTH = length, START_NUMBER = start }] });

        /// <summary>
        /// Asks for QUANTITY new keys in one call. ObjectInfo then holds one entry whose ObjectId
        /// is the first new GENO_KEY, as the next test checks against MIN(GENO_KEY).
        /// </summary>
        private ProcessResponse Create(long facility, string format, int quantity) =>
            gateway.CreateGenealogy(new GenealogyRequest { Token = token, genealogy = [new GenealogyInfo { PROCESS_ID = 1, FACILITY_ID = facility, GENEALOGY_FORMAT = format, QUANTITY = quantity }] });

        /// <summary>
        /// Targets an existing genealogy by GENO_KEY. Update and copy use key as the new
        /// GENEALOGY_KEY, and leaving it null makes update refuse.
        /// </summary>
        private GenealogyRequest Item(long id, string key = null) =>
            new GenealogyRequest { Token = token, genealogy = [new GenealogyInfo { PROCESS_ID = 1, GENO_KEY = id, GENEALOGY_KEY = key }] };

        private DataRequest Filter(string property, long value) =>
            new DataRequest { Token = token, objectProperties = [new ObjectProperty { PROPERTY = property, PROPERTY_VALUE = value }] };

        /// <summary>
        /// Gives one value per row, in the order the list returns its rows.
        /// </summary>
        private static IEnumerable<object> Column(DataResponse response, string table, string field) =>
            response.DataList[table].Select(row => row.Single(x => x.FieldName == field).Value);

        /// <summary>
        /// Assumes the call produced exactly one process detail carrying exactly one message.
        /// </summary>
        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        [Fact]
        public void CreateGenealogyMakesKeysByTheFacilitySettings()
        {
            // With prefix SP-, width 4 and start 7, the first call of 3 makes SP-0007 to SP-0009.
            // The next call of 1 goes on to SP-0010 instead of starting again.
            Assert.Equal(1, Status(Settings(1, "SPOOL", "SP-", 4, 7).ProcessDetails));
            ProcessResponse created = Create(1, "SPOOL", 3);
            Assert.Equal(1, Status(created.ProcessDetails));
            Assert.Equal(Query("SELECT MIN(GENO_KEY) FROM GENEALOGY").Rows[0][0], (long)created.ObjectInfo.Single().ObjectId);
            Create(1, "SPOOL", 1);
            Assert.Equal(["SP-0007", "SP-0008", "SP-0009", "SP-0010"], Column(gateway.GetGenealogyList(Filter("FACILITY_ID", 1)), "GENEALOGY", "GENEALOGY_KEY"));

            // HEAT has no settings in facility 1, so the call fails with status -1 and leaves
            // ObjectInfo null rather than empty.
            ProcessResponse refused = Create(1, "HEAT", 1);
            Assert.Equal(-1, Status(refused.ProcessDetails));
            Assert.Null(refused.ObjectInfo);
            Assert.Contains("no genealogy settings for the format HEAT", Message(refused));
            Assert.Contains("at least 1", Message(Create(1, "SPOOL", 0)));
            Assert.Contains("Facility 9 does not exist", Message(Create(9, "SPOOL", 1)));
        }

        [Fact]
        public void BulkImportStoresGivenKeysAndMakesTheOthers()
        {
            Settings(1, "SPOOL", "SP-", 2, 1);
            // None of these items sets PROCESS_ID. The ProcessId values in ObjectInfo follow each
            // item's position from 1 upward.
            ProcessResponse response = gateway.BulkImportGenealogy(new GenealogyRequest { Token = token, genealogy = [
                new GenealogyInfo { FACILITY_ID = 1, GENEALOGY_FORMAT = "SPOOL", GENEALOGY_KEY = "HEAT-77" },
                new GenealogyInfo { FACILITY_ID = 1, GENEALOGY_FORMAT = "SPOOL", GENEALOGY_KEY = "SP-02" },
                new GenealogyInfo { FACILITY_ID = 1, GENEALOGY_FORMAT = "SPOOL", QUANTITY = 2 },
                new GenealogyInfo { FACILITY_ID = 1, GENEALOGY_FORMAT = "SPOOL", GENEALOGY_KEY = "SP-01" }] });
            Assert.Equal(token, response.Token);
            // Item 1 keeps HEAT-77 even though it lacks the prefix. Item 2 stores SP-02. Item 3
            // generates two keys and skips SP-02 because it is taken, which gives SP-01 and SP-03.
            // Item 4 then asks for SP-01, which item 3 already generated, so it is refused.
            Assert.Equal([1, 1, 1, -1], response.ProcessDetails.Select(x => x.ProcessStatus));
            Assert.Contains("already holds the genealogy key SP-01", response.ProcessDetails[3].Messages.Single());
            Assert.Equal(["1:HEAT-77", "2:SP-02", "3:SP-01", "3:SP-03"], response.ObjectInfo.Select(x => x.ProcessId + ":" + x.Info));
        }

        [Fact]
        public void UpdateRemoveAndCopyKeepTheKeysTraceable()
        {
            Settings(1, "SPOOL", "SP-", 2, 1);
            // Creating two keys gives SP-01 and SP-02. id is the first, and id + 1 is taken to be
            // the second.
            long id = Create(1, "SPOOL", 2).ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(gateway.UpdateGenealogy(Item(id, "SP-X1")).ProcessDetails));
            Assert.Contains("already holds", Message(gateway.UpdateGenealogy(Item(id + 1, "SP-X1"))));
            Assert.Contains("Give the new", Message(gateway.UpdateGenealogy(Item(id))));

            // Copies genealogy id into another facility. A second copy of the same genealogy into
            // the same facility is refused.
            ProcessResponse Copy(long facility) => gateway.CopyGenealogy(new GenealogyCopyRequest { Token = token,
                genealogyCopy = [new GenealogyCopyInfo { PROCESS_ID = 1, GENO_KEY = id, FACILITY_ID = facility }] });
            Assert.Equal(1, Status(Copy(2).ProcessDetails));
            Assert.Equal(-1, Status(Copy(2).ProcessDetails));
            DataResponse copies = gateway.GetGenealogyList(Filter("FACILITY_ID", 2));
            // The copy keeps the key, SP-X1 by this point, and records its source GENO_KEY in
            // COPIED_FROM.
            Assert.Equal("SP-X1", Field(copies, "GENEALOGY", "GENEALOGY_KEY"));
            Assert.Equal(id, Field(copies, "GENEALOGY", "COPIED_FROM"));

            Assert.Equal(1, Status(gateway.RemoveGenealogy(Item(id)).ProcessDetails));
            // A removed genealogy answers "was removed" to further removes and updates, which is
            // distinct from the "does not exist" answer for an id never made.
            Assert.Contains("was removed", Message(gateway.RemoveGenealogy(Item(id))));
            Assert.Contains("was removed", Message(gateway.UpdateGenealogy(Item(id, "SP-X2"))));
            Assert.Contains("does not exist", Message(gateway.RemoveGenealogy(Item(99))));
            // The list of facility 1 leaves out the removed row and shows only the second key.
            Assert.Equal(["SP-02"], Column(gateway.GetGenealogyList(Filter("FACILITY_ID", 1)), "GENEALOGY", "GENEALOGY_KEY"));
        }

        [Fact]
        public void DetailsShowOneGenealogyAndRefuseAnUnknownOne()
        {
            Settings(1, "SPOOL", "SP-", 2, 1);
            long id = Create(1, "SPOOL", 2).ObjectInfo.Single().ObjectId;
            // The details read joins in the facility's name for the GENO_KEY given.
            DataResponse details = gateway.GetGenealogyDetails(Filter("GENO_KEY", id));
            Assert.Equal(token, details.Token);
            Assert.Equal(1, Status(details.ProcessDetails));
            Assert.Equal("Yard", Field(details, "GENEALOGY", "FACILITY_NAME"));

            DataResponse unknown = gateway.GetGenealogyDetails(Filter("GENO_KEY", 99));
            Assert.Equal(token, unknown.Token);
            Assert.Equal("No genealogy matches the request.", unknown.ProcessDetails.Single().Messages.Single());
            // A FACILITY_ID filter alone is refused by the details read, even though facility 1
            // holds two genealogies.
            Assert.Equal(-1, Status(gateway.GetGenealogyDetails(Filter("FACILITY_ID", 1)).ProcessDetails));
        }

        [Fact]
        public void SettingsAreInheritedOrExtendedFromAnotherFacility()
        {
            // Facility 1 has SPOOL and HEAT and facility 2 has SPOOL and WELD, so the two modes
            // give different results.
            Settings(1, "SPOOL", "SP-", 3, 1);
            Settings(1, "HEAT", "H", 2, 5);
            Settings(2, "SPOOL", "S2-", 1, 1);
            Settings(2, "WELD", "W", 1, 1);
            // Hands the settings of the source facility to facility 2. IS_EXTEND chooses between
            // extending and inheriting.
            ProcessResponse Take(long source, bool extend) => gateway.InheritOrExtendGenealogySettings(new GenealogyInheritOrExtendSettingsRequest { Token = token,
                oGenealogyInheritOrExtendSettings = [new GenealogyInheritOrExtendSettingsInfo { PROCESS_ID = 1, SOURCE_FACILITY_ID = source, FACILITY_ID = 2, IS_EXTEND = extend }] });
            // Pairs each format with its prefix and sorts the pairs. This relies on both Column
            // calls returning rows in the same order.
            IEnumerable<string> Formats()
            {
                DataResponse settings = gateway.GetGenealogySettings(Filter("FACILITY_ID", 2));
                return Column(settings, "GENEALOGY_SETTINGS", "GENEALOGY_FORMAT").Zip(Column(settings, "GENEALOGY_SETTINGS", "PREFIX"), (f, p) => f + "=" + p).Order();
            }

            // Extending adds only the formats facility 2 lacks, here HEAT=H, and keeps its own
            // SPOOL prefix and WELD.
            Assert.Equal(1, Status(Take(1, true).ProcessDetails));
            Assert.Equal(["HEAT=H", "SPOOL=S2-", "WELD=W"], Formats());
            // Inheriting replaces the whole set, so facility 2 ends with exactly facility 1's
            // formats and prefixes.
            Assert.Equal(1, Status(Take(1, false).ProcessDetails));
            Assert.Equal(["HEAT=H", "SPOOL=SP-"], Formats());

            // Facility 3 has no settings, and a facility cannot take settings from itself. A
            // sequence length of 0 is refused when saving.
            Assert.Contains("no genealogy settings to hand on", Message(Take(3, false)));
            Assert.Contains("of itself", Message(Take(2, false)));
            Assert.Contains("sequence length", Message(Settings(1, "SPOOL", "SP-", 0, 1)));
        }
    }
}
