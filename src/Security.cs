/*
 * Exposes security queries as gateway calls that check the caller's token through CAccessControl,
 * delegate to CSecurity and return a DataResponse. Each call creates a new CBaton and shares it by
 * ref with every helper. In a finally block, each call stops diagnostics and runs the exit
 * handler, so the response carries ProcessDetails even after an early return or an exception.
 */
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_BizLogic;
using System.Collections.Generic;
using System;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway
{
	public class Security
    {
		#region Global Declaration
		/// <summary>
		/// Replaced with a new baton at the start of each method and shared by ref with the helpers
		/// created in that call.
		/// </summary>
		private CBaton moBaton;
        #endregion

        public DataResponse GetSecuirtyOperationLog(DataRequest oDataRequest)
        {
			moBaton = new CBaton();
			bool blnExpireToken = false;
			CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
			DataResponse oDataResponse = new DataResponse();
			CSecurity oCSecurity = new CSecurity(ref moBaton);
			List<string> lstParam = null;
			List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
			string tokenMessage = string.Empty;
			CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
			try
			{
				oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
				oDataResponse.Token = oDataRequest.Token;
				// On login failure, an expired token comes back empty; the early return still runs
				// finally.
				if (oCAccessControl.ManageLogin(oDataResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
				{
					if (blnExpireToken == true)
					{
						oDataResponse.Token = string.Empty;
					}
					return oDataResponse;
				}

				moBaton.Messages.ProcessId = 1;
				// Only DataList is taken from the CSecurity result.
				oDataResponse.DataList = oCSecurity.GetSecuirtyOperationLog(oDataRequest).DataList;
			}
			catch (Exception ex)
			{
				lstParam = new List<string>();
				lstParam.Add(ex.Message);
				// The exception text is formatted as message 1 of the Modules.Account bank in the
				// user's language.
				moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Account, 1, lstParam, UserInfo.Language), "", -1, -1);
			}
			finally
			{
				oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
				CTools cTools = new CTools(ref moBaton);
				new CUtility(ref moBaton).ManageScheduledProcess(false);
				cTools.ExitHandler(null, ref oUIProcessDetails);
				oDataResponse.ProcessDetails = oUIProcessDetails;
				oDiagnostics = null;
				oCSecurity = null;
				oCAccessControl = null;
				oUIProcessDetails = null;
			}
			return oDataResponse;
		}
		public DataResponse GetSecurityList(DataRequest oDataRequest)
		{
			moBaton = new CBaton();
			bool blnExpireToken = false;
			CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
			DataResponse oDataResponse = new DataResponse();
			CSecurity oCSecurity = new CSecurity(ref moBaton);
			List<string> lstParam = null;
			List<ProcessDetail> oUIProcessDetails = new List<ProcessDetail>();
			string tokenMessage = string.Empty;
			CAccessControl oCAccessControl = new CAccessControl(ref moBaton);
			try
			{
				oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Start);
				oDataResponse.Token = oDataRequest.Token;
				if (oCAccessControl.ManageLogin(oDataResponse.Token, out blnExpireToken, expirettl: true, Modules.All, SubModules.All) == ReturnCode.Failure)
				{
					if (blnExpireToken == true)
					{
						oDataResponse.Token = string.Empty;
					}
					return oDataResponse;
				}

				moBaton.Messages.ProcessId = 1;
				// Preset to Failure before CSecurity runs; that value remains unless CSecurity
				// records another on the shared baton.
				moBaton.Messages.ProcessStatus = (int)ReturnCode.Failure;
                // CSecurity fills oDataResponse through ref instead of returning a DataList. On
                // any code other than Success the method returns early, but finally still attaches
                // ProcessDetails.
                if (oCSecurity.GetSecurityList(oDataRequest, ref oDataResponse) != ReturnCode.Success)
				{
					return oDataResponse;
				}
			}
			catch (Exception ex)
			{
				lstParam = new List<string>();
				lstParam.Add(ex.Message);
				moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Account, 1, lstParam, UserInfo.Language), "", -1, -1);
			}
			finally
			{
				oDiagnostics.WrenchDiagnosis(DiagnosisTrigger.Stop);
				CTools cTools = new CTools(ref moBaton);
				new CUtility(ref moBaton).ManageScheduledProcess(false);
				cTools.ExitHandler(null, ref oUIProcessDetails);
				oDataResponse.ProcessDetails = oUIProcessDetails;
				oDiagnostics = null;
				oCSecurity = null;
				oCAccessControl = null;
				oUIProcessDetails = null;
			}
			return oDataResponse;
		}
	}
}
