using System;
using System.Collections.Generic;
using System.Linq;
using Wrench_DataContract.Projects;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;

namespace Wrench_BizLogic
{
    /// <summary>
    /// Settings of projects and orders: the published vendor prequalifications that orders take as
    /// their prequalification templates, the specialisations of orders with the user role and area
    /// usage of each (entries of the predefined lists ORDER_USER_ROLE and ORDER_AREA_USAGE), and the
    /// RFI types that each project uses, with the users who coordinate its RFIs of each type.
    /// </summary>
    public class CProjects
    {
        private const string USER_ROLES = "ORDER_USER_ROLE", AREA_USAGE = "ORDER_AREA_USAGE";
        private const string LOV_SQL = "SELECT 1 FROM PREDEFINED_LOV WHERE LIST_NAME = @LIST AND LOV_ID = @ID";

        private const string SPECIALISATION_SQL = "SELECT S.ORDER_SPECIALISATION_ID, S.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, S.SPECIALISATION_NAME, " +
            "S.USER_ROLE_ID, R.LOV_VALUE AS USER_ROLE, S.AREA_USAGE_ID, A.LOV_VALUE AS AREA_USAGE, S.UPDATED_BY, S.UPDATED_ON FROM ORDER_SPECIALISATION S " +
            "JOIN ORDERS O ON O.ORDER_ID = S.ORDER_ID LEFT JOIN PREDEFINED_LOV R ON R.LOV_ID = S.USER_ROLE_ID LEFT JOIN PREDEFINED_LOV A ON A.LOV_ID = S.AREA_USAGE_ID";

        private CBaton moBaton;
        private CDataAccess moData = new CDataAccess();
        private CTools moTools;

        public CProjects(ref CBaton oBaton)
        {
            moBaton = oBaton;
            moTools = new CTools(ref oBaton);
        }

        #region Order prequalification templates
        /// <summary>
        /// Attaches a published prequalification to an order as one of its templates (attaching it
        /// again changes nothing), or detaches it when OPERATION_ID is 3 (Remove).
        /// </summary>
        public CEnumerator.ReturnCode ManageOrderPrequalificationTemplate(OrderPrequalificationTemplate oTemplate)
        {
            try
            {
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@ORDER_ID", oTemplate.ORDER_ID }, { "@ID", oTemplate.PREQUALIFICATION_ID },
                    { "@USER", moBaton.Session.UserId } };
                if (oTemplate.OPERATION_ID == (int)CEnumerator.Operation.Remove)
                {
                    return moData.Execute("DELETE FROM ORDER_PREQUALIFICATION_TEMPLATE WHERE ORDER_ID = @ORDER_ID AND PREQUALIFICATION_ID = @ID", dicValues) == 0
                        ? moTools.Refuse("The prequalification " + oTemplate.PREQUALIFICATION_ID + " is no template of order " + oTemplate.ORDER_ID + ".")
                        : CEnumerator.ReturnCode.SUCCESS;
                }
                if (!Found("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", "order", "ORDER_ID", oTemplate.ORDER_ID)) return CEnumerator.ReturnCode.FAILURE;
                object oStatus = moData.GetValue("SELECT STATUS FROM VENDOR_PREQUALIFICATION WHERE PREQUALIFICATION_ID = @ID", dicValues);
                if (Convert.ToString(oStatus) != "PUBLISHED")
                {
                    return moTools.Refuse(oStatus == null ? "No prequalification has PREQUALIFICATION_ID " + oTemplate.PREQUALIFICATION_ID + "."
                        : "The prequalification " + oTemplate.PREQUALIFICATION_ID + " is " + oStatus + "; only a published one is a template.");
                }
                moData.Execute("INSERT INTO ORDER_PREQUALIFICATION_TEMPLATE (ORDER_ID, PREQUALIFICATION_ID, ATTACHED_BY, ATTACHED_ON) " +
                    "VALUES (@ORDER_ID, @ID, @USER, datetime('now')) ON CONFLICT DO NOTHING", dicValues);
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The master templates: the published prequalifications, with the number of their questions.</summary>
        public DataResponse GetPrequalificationTemplateList(DataRequest oRequest)
        {
            return moTools.Read("SELECT P.PREQUALIFICATION_ID, P.TITLE, P.DESCRIPTION, P.PUBLISHED_ON, (SELECT COUNT(*) FROM VENDOR_PREQUALIFICATION_DTL D " +
                "WHERE D.PREQUALIFICATION_ID = P.PREQUALIFICATION_ID) AS QUESTION_COUNT FROM VENDOR_PREQUALIFICATION P WHERE P.STATUS = 'PUBLISHED'", "PREQUALIFICATION_TEMPLATE", oRequest);
        }

        /// <summary>The templates attached to orders, by the request's filters (ORDER_ID, PROJECT_ID, ...).</summary>
        public DataResponse GetOrderPrequalificationTemplates(DataRequest oRequest)
        {
            return moTools.Read("SELECT T.ORDER_ID, O.ORDER_NAME, O.PROJECT_ID, T.PREQUALIFICATION_ID, P.TITLE, P.DESCRIPTION, T.ATTACHED_BY, T.ATTACHED_ON " +
                "FROM ORDER_PREQUALIFICATION_TEMPLATE T JOIN ORDERS O ON O.ORDER_ID = T.ORDER_ID JOIN VENDOR_PREQUALIFICATION P ON P.PREQUALIFICATION_ID = T.PREQUALIFICATION_ID",
                "ORDER_PREQUALIFICATION_TEMPLATE", oRequest);
        }
        #endregion

        #region Order specialisations
        /// <summary>
        /// Writes a new specialisation of an order and puts its id in ORDER_SPECIALISATION_ID, or
        /// changes the one that the id names. The user role and area usage are optional.
        /// </summary>
        public CEnumerator.ReturnCode ManageOrderSpecialisation(Specialisation oSpecialisation)
        {
            try
            {
                SpecialisationDetails oDetails = oSpecialisation.specialisationDetails ?? new SpecialisationDetails();
                if (string.IsNullOrWhiteSpace(oDetails.SPECIALISATION_NAME))
                {
                    return moTools.Refuse("SPECIALISATION_NAME is required.");
                }
                if (!Found("SELECT 1 FROM ORDERS WHERE ORDER_ID = @ID", "order", "ORDER_ID", oDetails.ORDER_ID)
                    || oDetails.USER_ROLE_ID != null && !Found(LOV_SQL, "user role", "USER_ROLE_ID", oDetails.USER_ROLE_ID, USER_ROLES)
                    || oDetails.AREA_USAGE_ID != null && !Found(LOV_SQL, "area usage", "AREA_USAGE_ID", oDetails.AREA_USAGE_ID, AREA_USAGE))
                {
                    return CEnumerator.ReturnCode.FAILURE;
                }
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@ID", oDetails.ORDER_SPECIALISATION_ID }, { "@ORDER_ID", oDetails.ORDER_ID },
                    { "@NAME", oDetails.SPECIALISATION_NAME }, { "@ROLE", oDetails.USER_ROLE_ID }, { "@AREA", oDetails.AREA_USAGE_ID }, { "@USER", moBaton.Session.UserId } };
                if (oDetails.ORDER_SPECIALISATION_ID == null)
                {
                    oDetails.ORDER_SPECIALISATION_ID = Convert.ToInt64(moData.GetValue("INSERT INTO ORDER_SPECIALISATION (ORDER_ID, SPECIALISATION_NAME, USER_ROLE_ID, AREA_USAGE_ID, " +
                        "UPDATED_BY, UPDATED_ON) VALUES (@ORDER_ID, @NAME, @ROLE, @AREA, @USER, datetime('now')) RETURNING ORDER_SPECIALISATION_ID", dicValues));
                }
                else if (moData.Execute("UPDATE ORDER_SPECIALISATION SET ORDER_ID = @ORDER_ID, SPECIALISATION_NAME = @NAME, USER_ROLE_ID = @ROLE, AREA_USAGE_ID = @AREA, " +
                    "UPDATED_BY = @USER, UPDATED_ON = datetime('now') WHERE ORDER_SPECIALISATION_ID = @ID", dicValues) == 0)
                {
                    return moTools.Refuse("No order specialisation has ORDER_SPECIALISATION_ID " + oDetails.ORDER_SPECIALISATION_ID + ".");
                }
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The order specialisations, by the request's filters (ORDER_ID, PROJECT_ID, ...).</summary>
        public DataResponse GetOrderSpecialisationList(DataRequest oRequest)
        {
            return moTools.Read(SPECIALISATION_SQL, "ORDER_SPECIALISATION", oRequest);
        }

        /// <summary>The one order specialisation that the request's filters name (ORDER_SPECIALISATION_ID).</summary>
        public DataResponse GetOrderSpecialisationDetails(DataRequest oRequest)
        {
            DataResponse oResponse = moTools.Read(SPECIALISATION_SQL, "ORDER_SPECIALISATION", oRequest);
            int iRows = oResponse.DataList?["ORDER_SPECIALISATION"].Count ?? 1;
            if (iRows != 1)
            {
                moTools.Refuse(iRows == 0 ? "No order specialisation matches the request." : "The request matches " + iRows + " specialisations; name one by its ORDER_SPECIALISATION_ID.");
            }
            return oResponse;
        }

        /// <summary>The user roles that a specialisation may name (the predefined list ORDER_USER_ROLE).</summary>
        public DataResponse GetOrderUserRoles(DataRequest oRequest)
        {
            return moTools.Read("SELECT LOV_ID AS USER_ROLE_ID, LOV_VALUE AS USER_ROLE FROM PREDEFINED_LOV WHERE LIST_NAME = @LIST ORDER BY LOV_VALUE", "USER_ROLE", oRequest,
                new Dictionary<string, object> { { "@LIST", USER_ROLES } });
        }

        /// <summary>The area usages that a specialisation may name (the predefined list ORDER_AREA_USAGE).</summary>
        public DataResponse GetOrderAreaUsage(DataRequest oRequest)
        {
            return moTools.Read("SELECT LOV_ID AS AREA_USAGE_ID, LOV_VALUE AS AREA_USAGE FROM PREDEFINED_LOV WHERE LIST_NAME = @LIST ORDER BY LOV_VALUE", "AREA_USAGE", oRequest,
                new Dictionary<string, object> { { "@LIST", AREA_USAGE } });
        }
        #endregion

        #region Project RFI types
        /// <summary>
        /// Sets an active RFI type of the master on a project, replacing its coordinators when the
        /// item gives them, or takes the type and its coordinators off the project when
        /// OPERATION_ID is 3 (Remove).
        /// </summary>
        public CEnumerator.ReturnCode ManageProjectRFITypes(ProjectRFIType oType)
        {
            try
            {
                ProjectRFITypeDetails oDetails = oType.RFITypeDetails ?? new ProjectRFITypeDetails();
                Dictionary<string, object> dicValues = new Dictionary<string, object> { { "@PROJECT", oDetails.PROJECT_ID }, { "@TYPE", oDetails.RFI_TYPE_ID } };
                if (!Found("SELECT 1 FROM PROJECTS WHERE PROJECT_ID = @ID", "project", "PROJECT_ID", oDetails.PROJECT_ID)) return CEnumerator.ReturnCode.FAILURE;
                if (oType.OPERATION_ID == (int)CEnumerator.Operation.Remove)
                {
                    return moData.Execute("DELETE FROM PROJECT_RFI_TYPES WHERE PROJECT_ID = @PROJECT AND RFI_TYPE_ID = @TYPE; " +
                        "DELETE FROM PROJECT_RFI_COORDINATORS WHERE PROJECT_ID = @PROJECT AND RFI_TYPE_ID = @TYPE", dicValues) == 0
                        ? moTools.Refuse("The project " + oDetails.PROJECT_ID + " does not use the RFI type " + oDetails.RFI_TYPE_ID + ".")
                        : CEnumerator.ReturnCode.SUCCESS;
                }
                if (!Found("SELECT 1 FROM RFI_TYPES WHERE IS_ACTIVE = 1 AND RFI_TYPE_ID = @ID", "active RFI type", "RFI_TYPE_ID", oDetails.RFI_TYPE_ID)
                    || (oDetails.COORDINATORS ?? new List<long>()).Any(x => !Found("SELECT 1 FROM USERS WHERE IS_ACTIVE = 1 AND USER_ID = @ID", "active user", "USER_ID", x)))
                {
                    return CEnumerator.ReturnCode.FAILURE;
                }
                moData.Execute("INSERT INTO PROJECT_RFI_TYPES (PROJECT_ID, RFI_TYPE_ID, UPDATED_ON) VALUES (@PROJECT, @TYPE, datetime('now')) " +
                    "ON CONFLICT DO UPDATE SET UPDATED_ON = excluded.UPDATED_ON", dicValues);
                if (oDetails.COORDINATORS != null)
                {
                    dicValues["@USERS"] = "[" + string.Join(",", oDetails.COORDINATORS) + "]";
                    moData.Execute("DELETE FROM PROJECT_RFI_COORDINATORS WHERE PROJECT_ID = @PROJECT AND RFI_TYPE_ID = @TYPE; INSERT OR IGNORE INTO PROJECT_RFI_COORDINATORS " +
                        "(PROJECT_ID, RFI_TYPE_ID, USER_ID) SELECT @PROJECT, @TYPE, value FROM json_each(@USERS)", dicValues);
                }
                return CEnumerator.ReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                return moTools.Refuse(ex.Message);
            }
        }

        /// <summary>The RFI types that projects use, by the request's filters (PROJECT_ID, ...).</summary>
        public DataResponse GetProjectRFITypes(DataRequest oRequest)
        {
            return moTools.Read("SELECT P.PROJECT_ID, J.PROJECT_NAME, P.RFI_TYPE_ID, T.RFI_TYPE_NAME, T.DESCRIPTION, T.IS_ACTIVE, P.UPDATED_ON FROM PROJECT_RFI_TYPES P " +
                "JOIN PROJECTS J ON J.PROJECT_ID = P.PROJECT_ID JOIN RFI_TYPES T ON T.RFI_TYPE_ID = P.RFI_TYPE_ID", "PROJECT_RFI_TYPE", oRequest);
        }

        /// <summary>The RFI coordinators of projects, by the request's filters (PROJECT_ID, RFI_TYPE_ID, ...).</summary>
        public DataResponse GetProjectRFICoordinator(DataRequest oRequest)
        {
            return moTools.Read("SELECT C.PROJECT_ID, C.RFI_TYPE_ID, T.RFI_TYPE_NAME, C.USER_ID, U.USER_NAME, U.FIRST_NAME, U.LAST_NAME, U.EMAIL FROM PROJECT_RFI_COORDINATORS C " +
                "JOIN RFI_TYPES T ON T.RFI_TYPE_ID = C.RFI_TYPE_ID JOIN USERS U ON U.USER_ID = C.USER_ID", "PROJECT_RFI_COORDINATOR", oRequest);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Refuses unless sSql finds a row for the id (@ID; @LIST is sList), which is required:
        /// sWhat and sColumn name it in the message.
        /// </summary>
        private bool Found(string sSql, string sWhat, string sColumn, object oId, string sList = null)
        {
            if (oId == null)
            {
                moTools.Refuse(sColumn + " is required.");
                return false;
            }
            if (moData.GetValue(sSql, new Dictionary<string, object> { { "@ID", oId }, { "@LIST", sList } }) == null)
            {
                moTools.Refuse("No " + sWhat + " has " + sColumn + " " + oId + ".");
                return false;
            }
            return true;
        }
        #endregion
    }
}
