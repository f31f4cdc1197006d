using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// The personal folders in which each user has filed objects. No job of this program writes
    /// them: they are rows of PERSONAL_FOLDER.
    /// </summary>
    public class CPersonalFolder
    {
        private CBaton moBaton;
        private CTools moTools;

        public CPersonalFolder(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Reads
        /// <summary>
        /// The session user's own folder entries for the object that the filters OBJECT_TYPE and
        /// OBJECT_ID name. With bHandleErrors unset a failure is thrown to the caller, which then
        /// reports it; set, it is put on the baton here.
        /// </summary>
        public DataResponse GetObjectPersonalFolderDetails(DataRequest oRequest, bool bHandleErrors)
        {
            try
            {
                foreach (string sKey in new[] { "OBJECT_TYPE", "OBJECT_ID" })
                {
                    if (!oRequest.objectProperties.Any(x => sKey.Equals(x.PROPERTY, StringComparison.OrdinalIgnoreCase) && x.PROPERTY_VALUE != null))
                    {
                        throw new ArgumentException("Name the object: the filter " + sKey + " is missing.");
                    }
                }
                return new CUtility(ref moBaton).ConvertDataSetToDataResponse(new CDataAccess().GetFiltered(
                    "SELECT ENTRY_ID, FOLDER_NAME, OBJECT_TYPE, OBJECT_ID, ADDED_ON FROM PERSONAL_FOLDER WHERE USER_ID = @USER_ID ORDER BY FOLDER_NAME",
                    "PERSONAL_FOLDER", oRequest.objectProperties, new Dictionary<string, object> { { "@USER_ID", moBaton.Session.UserId } }));
            }
            catch (Exception ex) when (bHandleErrors)
            {
                moTools.Refuse(ex.Message);
                return new DataResponse();
            }
        }
        #endregion
    }
}
