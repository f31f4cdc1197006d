/*
 * Exercises the UICustomization gateway against the test database: saving custom layouts, renaming
 * them, reading them back, and linking objects to a layout. Two helpers wrap each request around a
 * single entry with PROCESS_ID 1. Each test signs in first and passes that token to every call.
 * Every rejected case is expected to come back with status -1 rather than throw.
 */
using Wrench_DataContract.UICustomization;
using Wrench_DataContract.Utilities;
using Wrench_Gateway;
using Xunit;

namespace Wrench_Tests
{
    public class UICustomizationTests : DatabaseTest
    {
        private readonly UICustomization gateway = new UICustomization();

        /// <summary>
        /// Sends one layout with an empty JSON object as its content. A null id creates a new
        /// layout, whose id comes back in ObjectInfo, and a given id renames that layout.
        /// </summary>
        private ProcessResponse Save(string token, int? id, string name) => gateway.ManageCustomUI(new CustomUIRequest
        {
            Token = token,
            customUIs = [new CustomUI { PROCESS_ID = 1, LAYOUT = "{}", uiHeaderInfo = new UIHeaderInfo { UI_ID = id, UI_NAME = name } }]
        });

        private ProcessResponse Link(string token, int id, params UIObject[] objects) =>
            gateway.ManageUIObjectLInks(new UIObjectLinkRequest { Token = token, uiS = [new UIObjectLinks { PROCESS_ID = 1, UI_ID = id, uiObjects = [.. objects] }] });

        [Fact]
        public void LayoutsAreSavedChangedAndListed()
        {
            string token = SignIn();
            int id = Save(token, null, "Grid").ObjectInfo.Single().ObjectId;
            Assert.Equal(1, Status(Save(token, id, "Wide grid").ProcessDetails));
            Assert.Equal("Wide grid", Field(gateway.GetUIList(Request(token, "UI_ID", (long)id)), "CUSTOM_UI", "UI_NAME"));

            // No layout 99 exists, so the rename is refused, and a name of only spaces is refused
            // too.
            Assert.Equal(-1, Status(Save(token, 99, "Lost").ProcessDetails));
            Assert.Equal(-1, Status(Save(token, null, " ").ProcessDetails));
        }

        [Fact]
        public void LinksReplaceTheLayoutsObjectsAndShowInItsDetails()
        {
            string token = SignIn();
            int id = Save(token, null, "Grid").ObjectInfo.Single().ObjectId;
            Link(token, id, new UIObject { OBJECT_TYPE = "RFI", OBJECT_ID = 1 }, new UIObject { OBJECT_TYPE = "RFI", OBJECT_ID = 2 });
            // The second call sends only object 2, and the details then show object 2, so the call
            // replaces the links rather than adding to them.
            Assert.Equal(1, Status(Link(token, id, new UIObject { OBJECT_TYPE = "RFI", OBJECT_ID = 2 }).ProcessDetails));
            DataResponse details = gateway.GetUIDetails(Request(token, "UI_ID", (long)id));
            Assert.Equal("{}", Field(details, "CUSTOM_UI", "LAYOUT"));
            Assert.Equal(2L, Field(details, "UI_OBJECT_LINK", "OBJECT_ID"));

            // Linking no objects to an unknown layout fails, as does an object with no OBJECT_ID.
            Assert.Equal(-1, Status(Link(token, 99).ProcessDetails));
            Assert.Equal(-1, Status(Link(token, id, new UIObject { OBJECT_TYPE = "RFI" }).ProcessDetails));
            Assert.Equal(-1, Status(gateway.GetUIDetails(Request(token, "UI_ID", 99L)).ProcessDetails));
        }
    }
}
