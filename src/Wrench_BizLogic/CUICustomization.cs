/*
 * Stores and reads custom screen layouts and the list of objects each layout applies to.
 * ManageCustomUI inserts or updates the layout row. ManageUIObjectLInks refuses a layout id with
 * no row, so a layout has to be written before its links. The reads return either a list of
 * layouts without their content, or one layout and its links as two tables. Bad input and caught
 * errors are returned through moTools.Refuse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.UICustomization;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>Custom screen layouts (CUSTOM_UI) and the objects each applies to (UI_OBJECT_LINK).</summary>
    public class CUICustomization
    {
        /// <summary>
        /// Runs the SQL statements here with named parameters; GetUIList instead reads through
        /// moTools.
        /// </summary>
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CUICustomization(ref CBaton oBaton)
        {
            moTools = new CTools(ref oBaton);
        }

        #region Writes
        /// <summary>Writes a new layout, putting its id into the header, or changes the one that the header's UI_ID names.</summary>
        public CEnumerator.ReturnCode ManageCustomUI(CustomUI oCustomUI)
        {
            try
            {
                UIHeaderInfo oHeader = oCustomUI.uiHeaderInfo;
                // The null-conditional check means a missing header and a blank name both stop
                // here, so oHeader is not null below.
                if (string.IsNullOrWhiteSpace(oHeader?.UI_NAME))
                {
                    return moTools.Refuse("The layout needs a name (UI_NAME).");
                }
                // Both branches share this dictionary; the INSERT never references @UI_ID, so that
                // entry only matters for the UPDATE.
                Dictionary<string, object> dicParameters = new Dictionary<string, object>
                {
                    { "@UI_ID", oHeader.UI_ID }, { "@NAME", oHeader.UI_NAME }, { "@SCREEN", oHeader.SCREEN_NAME }, { "@LAYOUT", oCustomUI.LAYOUT }
                };
                // A null UI_ID means a new layout. The id from RETURNING is written back into the
                // caller's header, so the caller can use it for ManageUIObjectLInks.
                if (oHeader.UI_ID == null)
                {
                    oHeader.UI_ID = Convert.ToInt32(moData.GetValue("INSERT INTO CUSTOM_UI (UI_NAME, SCREEN_NAME, LAYOUT, UPDATED_ON) " +
                        "VALUES (@NAME, @SCREEN, @LAYOUT, datetime('now')) RETURNING UI_ID", dicParameters));
                }
                else if (moData.Execute("UPDATE CUSTOM_UI SET UI_NAME = @NAME, SCREEN_NAME = @SCREEN, LAYOUT = @LAYOUT, UPDATED_ON = datetime('now') WHERE UI_ID = @UI_ID", dicParameters) == 0)
                {
                    // Execute reporting zero changed rows means no layout had that UI_ID.
                    return moTools.Refuse("The layout " + oHeader.UI_ID + " does not exist.");
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                // Database errors come back as a refusal carrying the exception message instead of
                // being thrown.
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>Replaces the objects that the layout applies to by the list given.</summary>
        public CEnumerator.ReturnCode ManageUIObjectLInks(UIObjectLinks oLinks)
        {
            try
            {
                Dictionary<string, object> dicParameters = new Dictionary<string, object> { { "@UI_ID", oLinks.UI_ID } };
                // Checked first, so links are never written for a layout with no CUSTOM_UI row.
                if (moData.GetValue("SELECT UI_ID FROM CUSTOM_UI WHERE UI_ID = @UI_ID", dicParameters) == null)
                {
                    return moTools.Refuse("The layout " + oLinks.UI_ID + " does not exist.");
                }
                // This runs before the delete, so a bad entry leaves the existing links untouched.
                // An empty list passes and ends with the layout linked to nothing.
                if (oLinks.uiObjects == null || oLinks.uiObjects.Any(x => string.IsNullOrWhiteSpace(x.OBJECT_TYPE) || x.OBJECT_ID == null))
                {
                    return moTools.Refuse("Give the list of objects (uiObjects), each with OBJECT_TYPE and OBJECT_ID.");
                }
                // Clearing first makes the stored links match the given list exactly instead of
                // merging with the old ones.
                moData.Execute("DELETE FROM UI_OBJECT_LINK WHERE UI_ID = @UI_ID", dicParameters);
                foreach (UIObject oObject in oLinks.uiObjects)
                {
                    // OR IGNORE makes SQLite skip a row that breaks a uniqueness constraint, such
                    // as a repeated pair, instead of failing the call.
                    moData.Execute("INSERT OR IGNORE INTO UI_OBJECT_LINK (UI_ID, OBJECT_TYPE, OBJECT_ID) VALUES (@UI_ID, @TYPE, @ID)",
                        new Dictionary<string, object> { { "@UI_ID", oLinks.UI_ID }, { "@TYPE", oObject.OBJECT_TYPE }, { "@ID", oObject.OBJECT_ID } });
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion

        #region Reads
        /// <summary>Puts the layouts that match the request's filters, without their content, into the response.</summary>
        public CEnumerator.ReturnCode GetUIList(DataRequest oRequest, ref DataResponse oResponse)
        {
            // LAYOUT is left out so the list stays small; moTools.Read applies the request's
            // filters against CUSTOM_UI.
            oResponse.DataList = moTools.Read("SELECT UI_ID, UI_NAME, SCREEN_NAME, UPDATED_ON FROM CUSTOM_UI", "CUSTOM_UI", oRequest).DataList;
            // A null DataList is the only failure signal here.
            return oResponse.DataList == null ? CEnumerator.ReturnCode.FAIL : CEnumerator.ReturnCode.Success;
        }

        /// <summary>Puts the layout that the filter UI_ID names, with its content and object links, into the response.</summary>
        public CEnumerator.ReturnCode GetUIDetails(DataRequest oRequest, ref DataResponse oResponse)
        {
            try
            {
                // The filter name is compared case-insensitively, so "ui_id" also counts, and the
                // first match wins.
                object oUIId = oRequest.objectProperties.FirstOrDefault(x => "UI_ID".Equals(x.PROPERTY, StringComparison.OrdinalIgnoreCase))?.PROPERTY_VALUE;
                if (oUIId == null)
                {
                    return moTools.Refuse("Name the layout: the filter UI_ID is missing.");
                }
                // One batch fills two named tables: the layout row, and its links sorted by type
                // and then id.
                DataSet dsUI = moData.GetDataSet("SELECT UI_ID, UI_NAME, SCREEN_NAME, LAYOUT, UPDATED_ON FROM CUSTOM_UI WHERE UI_ID = @UI_ID; " +
                    "SELECT OBJECT_TYPE, OBJECT_ID FROM UI_OBJECT_LINK WHERE UI_ID = @UI_ID ORDER BY OBJECT_TYPE, OBJECT_ID",
                    new Dictionary<string, object> { { "@UI_ID", oUIId } }, "CUSTOM_UI", "UI_OBJECT_LINK");
                // An unknown id gives an empty layout table, which is refused rather than returned
                // as an empty result.
                if (dsUI.Tables["CUSTOM_UI"].Rows.Count == 0)
                {
                    return moTools.Refuse("The layout " + oUIId + " does not exist.");
                }
                oResponse.DataList = moTools.DataSetToList(dsUI);
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }
        #endregion
    }
}
