/*
 * Exercises the Project gateway on one seeded project with orders 7 and 8. Published vendor
 * prequalifications are attached to and detached from orders. Specialisations take their role and
 * area usage from named predefined lists. Projects use active RFI types with chosen coordinators.
 * Each manage call sends one item, and OPERATION_ID 3 removes. A batch whose second item has no
 * PROCESS_ID is refused as a whole.
 */
using Wrench_DataContract.Projects;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class ProjectTests : DatabaseTest
    {
        private readonly Project gateway = new Project();
        private readonly string token;

        public ProjectTests()
        {
            // Runs before each test, so every test starts with project 1 and its two orders.
            Sql("INSERT INTO PROJECTS (PROJECT_ID, PROJECT_NAME) VALUES (1, 'Bridge'); INSERT INTO ORDERS VALUES (7, 1, 'Piling'), (8, 1, 'Deck')");
            token = SignIn();
        }

        private static string Message(ProcessResponse response) => response.ProcessDetails.Single().Messages.Single();

        /// <summary>
        /// OPERATION_ID null is used to attach and 3 to detach.
        /// </summary>
        private ProcessResponse Template(long order, long prequalification, int? operation = null) => gateway.ManageOrderPrequalificationTemplate(new OrderPrequalificationTemplateRequest
        { Token = token, orderPrequalificationTemplate = [new OrderPrequalificationTemplate { PROCESS_ID = 1, OPERATION_ID = operation, ORDER_ID = order, PREQUALIFICATION_ID = prequalification }] });

        private ProcessResponse Specialisation(SpecialisationDetails details) => gateway.ManageOrderSpecialisation(new SpecialisationRequest
        { Token = token, specialisations = [new Specialisation { PROCESS_ID = 1, specialisationDetails = details }] });

        /// <summary>
        /// COORDINATORS is a list of user ids; left null, it keeps the coordinators already set, as
        /// the test below shows.
        /// </summary>
        private ProcessResponse RFIType(long type, List<long> coordinators = null, int? operation = null) => gateway.ManageProjectRFITypes(new ProjectRFITypeRequest
        { Token = token, projectRFITypes = [new ProjectRFIType { PROCESS_ID = 1, OPERATION_ID = operation, RFITypeDetails = new ProjectRFITypeDetails { PROJECT_ID = 1, RFI_TYPE_ID = type, COORDINATORS = coordinators } }] });

        [Fact]
        public void PublishedPrequalificationsAreAttachedToOrdersAndDetached()
        {
            Sql("INSERT INTO VENDOR_PREQUALIFICATION (PREQUALIFICATION_ID, TITLE, STATUS, CREATED_ON) VALUES (1, 'Safety', 'PUBLISHED', 'x'), (2, 'Quality', 'DRAFT', 'x');" +
                "INSERT INTO VENDOR_PREQUALIFICATION_DTL (PREQUALIFICATION_ID, QUESTION) VALUES (1, 'Accidents last year?'), (1, 'Certified?')");
            DataResponse masters = gateway.GetPrequalificationTemplateList(Request(token));
            Assert.Equal(1, Status(masters.ProcessDetails));
            // QUESTION_COUNT is counted from the detail rows: two questions for "Safety".
            Assert.Equal(2L, Field(masters, "PREQUALIFICATION_TEMPLATE", "QUESTION_COUNT"));

            Assert.Equal(1, Status(Template(7, 1).ProcessDetails));
            // Attaching the same template again still gives status 1, but the third attempt
            // returns no ObjectInfo.
            Assert.Equal(1, Status(Template(7, 1).ProcessDetails));
            DataResponse attached = gateway.GetOrderPrequalificationTemplates(Request(token, "ORDER_ID", 7L));
            Assert.Equal(1, Status(attached.ProcessDetails));
            Assert.Equal("Safety", Field(attached, "ORDER_PREQUALIFICATION_TEMPLATE", "TITLE"));
            Assert.Null(Template(7, 1).ObjectInfo);

            // A DRAFT prequalification cannot be attached; only published ones can.
            Assert.Contains("is DRAFT; only a published one", Message(Template(7, 2)));
            Assert.Contains("No prequalification has PREQUALIFICATION_ID 5", Message(Template(7, 5)));
            Assert.Contains("No order has ORDER_ID 9", Message(Template(9, 1)));
            Assert.Equal(1, Status(Template(7, 1, 3).ProcessDetails));
            // After detaching, the unfiltered read is an empty list, not a refusal.
            Assert.Empty(gateway.GetOrderPrequalificationTemplates(Request(token)).DataList["ORDER_PREQUALIFICATION_TEMPLATE"]);
            Assert.Contains("is no template of order 7", Message(Template(7, 1, 3)));
            // The second item has no PROCESS_ID, and the whole request is expected to end with
            // status -1.
            Assert.Equal(-1, Status(gateway.ManageOrderPrequalificationTemplate(new OrderPrequalificationTemplateRequest { Token = token,
                orderPrequalificationTemplate = [new() { PROCESS_ID = 1, ORDER_ID = 8, PREQUALIFICATION_ID = 1 }, new() { ORDER_ID = 8, PREQUALIFICATION_ID = 1 }] }).ProcessDetails));
        }

        [Fact]
        public void SpecialisationsTakeRolesAndAreaUsageFromTheirLists()
        {
            // The roles and area usages come from the ORDER_USER_ROLE and ORDER_AREA_USAGE lists.
            // Entry 3 belongs to another list.
            Sql("INSERT INTO PREDEFINED_LOV VALUES (1, 'ORDER_USER_ROLE', 'Site engineer'), (2, 'ORDER_AREA_USAGE', 'Parking'), (3, 'Priority', 'High')");
            Assert.Equal("Site engineer", Field(gateway.GetOrderUserRoles(Request(token)), "USER_ROLE", "USER_ROLE"));
            // The area usage id is the LOV_ID of the list entry: 2 for "Parking".
            Assert.Equal(2L, Field(gateway.GetOrderAreaUsage(Request(token)), "AREA_USAGE", "AREA_USAGE_ID"));

            ProcessResponse created = Specialisation(new SpecialisationDetails { ORDER_ID = 7, SPECIALISATION_NAME = "Electrical", USER_ROLE_ID = 1, AREA_USAGE_ID = 2 });
            long id = created.ObjectInfo.Single().ObjectId;
            DataResponse details = gateway.GetOrderSpecialisationDetails(Request(token, "ORDER_SPECIALISATION_ID", id));
            Assert.Equal(1, Status(details.ProcessDetails));
            Assert.Equal("Site engineer", Field(details, "ORDER_SPECIALISATION", "USER_ROLE"));
            // The details resolve both ids to their list values.
            Assert.Equal("Parking", Field(details, "ORDER_SPECIALISATION", "AREA_USAGE"));

            // Passing ORDER_SPECIALISATION_ID updates the existing row, and the same id comes
            // back. This update sends no role, so USER_ROLE reads back as null.
            Assert.Equal(id, Specialisation(new SpecialisationDetails { ORDER_SPECIALISATION_ID = id, ORDER_ID = 8, SPECIALISATION_NAME = "Plumbing" }).ObjectInfo.Single().ObjectId);
            DataResponse list = gateway.GetOrderSpecialisationList(Request(token, "ORDER_ID", 8L));
            Assert.Equal("Plumbing", Field(list, "ORDER_SPECIALISATION", "SPECIALISATION_NAME"));
            Assert.Null(Field(list, "ORDER_SPECIALISATION", "USER_ROLE"));

            // LOV 3 exists but in the Priority list, so it is refused as an area usage.
            Assert.Contains("No area usage has AREA_USAGE_ID 3", Message(Specialisation(new SpecialisationDetails { ORDER_ID = 7, SPECIALISATION_NAME = "HVAC", AREA_USAGE_ID = 3 })));
            Assert.Contains("SPECIALISATION_NAME is required", Message(Specialisation(new SpecialisationDetails { ORDER_ID = 7 })));
            Assert.Contains("ORDER_ID is required", Message(Specialisation(new SpecialisationDetails { SPECIALISATION_NAME = "HVAC" })));
            // An unknown id is refused and gives no ObjectInfo.
            ProcessResponse unknown = Specialisation(new SpecialisationDetails { ORDER_SPECIALISATION_ID = 99, ORDER_ID = 7, SPECIALISATION_NAME = "HVAC" });
            Assert.Contains("No order specialisation has ORDER_SPECIALISATION_ID 99", Message(unknown));
            Assert.Null(unknown.ObjectInfo);
            Assert.Equal(-1, Status(gateway.GetOrderSpecialisationDetails(Request(token, "ORDER_SPECIALISATION_ID", 99L)).ProcessDetails));
            // Filtering on PASSWORD is refused.
            Assert.Equal(-1, Status(gateway.GetOrderSpecialisationList(Request(token, "PASSWORD", "x")).ProcessDetails));
            Assert.Equal(-1, Status(gateway.ManageOrderSpecialisation(new SpecialisationRequest { Token = token, specialisations = [new() { PROCESS_ID = 1,
                specialisationDetails = new() { ORDER_ID = 7, SPECIALISATION_NAME = "HVAC" } }, new() { specialisationDetails = new() { ORDER_ID = 7, SPECIALISATION_NAME = "Gas" } }] }).ProcessDetails));
        }

        [Fact]
        public void ProjectsUseActiveRFITypesWithTheirCoordinators()
        {
            Sql("INSERT INTO RFI_TYPES (RFI_TYPE_ID, RFI_TYPE_NAME, IS_ACTIVE) VALUES (1, 'Design', 1), (2, 'Old', 0)");
            AddUser("ravi");
            // User ravi is the only coordinator, and the response's ObjectId is expected to be 1.
            Assert.Equal(1, RFIType(1, [2]).ObjectInfo.Single().ObjectId);
            DataResponse types = gateway.GetProjectRFITypes(Request(token, "PROJECT_ID", 1L));
            Assert.Equal(1, Status(types.ProcessDetails));
            Assert.Equal("Design", Field(types, "PROJECT_RFI_TYPE", "RFI_TYPE_NAME"));
            Assert.Equal("ravi", Field(gateway.GetProjectRFICoordinator(Request(token, "PROJECT_ID", 1L)), "PROJECT_RFI_COORDINATOR", "USER_NAME"));

            Assert.Equal(1, Status(RFIType(1, [1]).ProcessDetails));
            // Sending no coordinators keeps those from the previous call, so admin is still the
            // coordinator.
            Assert.Equal(1, Status(RFIType(1).ProcessDetails));
            Assert.Equal("admin", Field(gateway.GetProjectRFICoordinator(Request(token, "RFI_TYPE_ID", 1L)), "PROJECT_RFI_COORDINATOR", "USER_NAME"));

            // Type 2 exists but is inactive, so it is refused, as is the unknown user 5.
            Assert.Contains("No active RFI type has RFI_TYPE_ID 2", Message(RFIType(2)));
            Assert.Contains("No active user has USER_ID 5", Message(RFIType(1, [5])));
            Assert.Equal(1, Status(RFIType(1, null, 3).ProcessDetails));
            Assert.Empty(gateway.GetProjectRFITypes(Request(token)).DataList["PROJECT_RFI_TYPE"]);
            Assert.Empty(gateway.GetProjectRFICoordinator(Request(token)).DataList["PROJECT_RFI_COORDINATOR"]);
            // Removing it again is refused, with a message that the project does not use type 1.
            Assert.Contains("does not use the RFI type 1", Message(RFIType(1, null, 3)));
            // Two items for the same type, the second without PROCESS_ID, are expected to give
            // status -1.
            Assert.Equal(-1, Status(gateway.ManageProjectRFITypes(new ProjectRFITypeRequest { Token = token, projectRFITypes = [new() { PROCESS_ID = 1,
                RFITypeDetails = new() { PROJECT_ID = 1, RFI_TYPE_ID = 1 } }, new() { RFITypeDetails = new() { PROJECT_ID = 1, RFI_TYPE_ID = 1 } }] }).ProcessDetails));
        }
    }
}
