/*
 * Exposes mail operations as gateway methods that wrap calls into CMail with a login check,
 * diagnostics and response assembly. Each method creates a new CBaton and stores it in the oBaton
 * field. It then passes that baton by ref to CAccessControl, CDiagnostics, CMail, CTools and
 * CUtility, so messages and process status from any of them collect in one object. The four read
 * methods check the request token, preset an error status and copy only the DataList from CMail.
 * The OTP method first obtains a guest token and logs in with it before asking CMail to generate
 * the code. In every method the finally block stops diagnostics and lets ExitHandler turn the
 * baton into the response's ProcessDetails.
 */
using System;
using System.Collections.Generic;
using Wrench_Shared;
using Wrench_DataContract.Utilities;
using Wrench_BizLogic;
using Wrench_MessageBank;
using Wrench_Utilities;
using static Wrench_Shared.CEnumerator;

namespace Wrench_Gateway
{
  public class Mail
  {
    /// <summary>
    /// Replaced at the start of each public method, so every object built during one call shares
    /// this baton, and the next call on the same Mail instance overwrites it.
    /// </summary>
    CBaton oBaton;
    public Mail()
    {
    }

    /// <summary>
    /// Returns the caller's own mail info: token check, then CMail read, then response assembly
    /// from the baton in finally.
    /// </summary>
    public DataResponse GetMyMailInfo(DataRequest oDataRequest)
    {
      // A new baton per call keeps messages from an earlier request on this instance out of this
      // response.
      oBaton = new CBaton { };
      CAccessControl oCntrlAccLogin = new CAccessControl(ref oBaton);
      CDiagnostics oDiag = new CDiagnostics(ref oBaton);
      DataResponse oDataResponse = new DataResponse { };
      CMail oMail = null;
      List<string> lstCommonParams = null;
      List<ProcessDetail> lstProcessDetails = new List<ProcessDetail> { };
      bool bolIsTokenBlank = default;

      try
      {
        // Paired with STOP in finally, which also runs when the login check returns early from
        // inside the try.
        oDiag.WrenchDiagnosis(DiagnosisTrigger.START);

        // The request token is echoed into the response and is only changed below, when login
        // reports it blank.
        oDataResponse.Token = oDataRequest.Token;

        // ManageLogin sets bolIsTokenBlank through ref, so after an ERROR result the flag tells a
        // missing token apart from a rejected one.
        if ((int)oCntrlAccLogin.ManageLogin(oDataResponse.Token, ref bolIsTokenBlank, true, Modules.NONE, SubModules.NONE, screenLoad: false) == (int)ReturnCode.ERROR)
        {
          if (bolIsTokenBlank == true)
          {
            // A blank token comes back as an empty string rather than whatever value the request
            // carried.
            oDataResponse.Token = string.Empty;
          }
          // Returning here leaves DataList unset, but finally still fills ProcessDetails so the
          // caller sees the login messages.
          return oDataResponse;
        }
        // CMail is built only after login succeeds and on the same baton, so its messages reach
        // ExitHandler.
        oMail = new CMail(ref oBaton);
        oBaton.Messages.ProcessId = (int)MsgProcessId.READ_START;
        // Nothing in this method sets a success status, so any change from ERROR has to come from
        // the CMail call sharing this baton.
        oBaton.Messages.ProcessStatus = (int)ReturnCode.ERROR;

        // Only DataList is taken from CMail's response; its other fields are not copied.
        oDataResponse.DataList = oMail.GetMyMailInfo(oDataRequest).DataList;
      }
      catch (Exception ex)
      {
        // An unexpected exception becomes the general UNEXPECTED_ERR message with the exception
        // text as its only parameter. Nothing is rethrown, so the caller always gets a response.
        lstCommonParams = new List<string> { };
        lstCommonParams.Add(ex.Message);
        oBaton.Messages.Add(CMsgManager.GetMessage(Modules.GENERAL, (int)MsgCode.UNEXPECTED_ERR, lstCommonParams));
      }
      finally
      {
        // Diagnostics stop before ExitHandler builds the response from the baton.
        oDiag.WrenchDiagnosis(DiagnosisTrigger.STOP);
        CTools oTools = new CTools(ref oBaton);
        // Called with false on every exit path, including the early login return and the exception
        // branch.
        new CUtility(ref oBaton).ManageScheduledProcess(false);
        //Manage Response and close connection
        oTools.ExitHandler(null, ref lstProcessDetails);
        // ExitHandler filled this list through ref. The response keeps that reference even after
        // the local variable is set to null below.
        oDataResponse.ProcessDetails = lstProcessDetails;

        // Clearing these locals does not touch oDataResponse, which already holds the token, data
        // and process details.
        oDiag = null;
        oDataRequest = null;
        oCntrlAccLogin = null;
        lstProcessDetails = null;
      }
      return oDataResponse;
    }

    /// <summary>
    /// Same flow as GetMyMailInfo, reading the mail list through CMail.GetMailList.
    /// </summary>
    public DataResponse GetMailList(DataRequest oDataRequest)
    {
      oBaton = new CBaton { };
      CAccessControl oCntrlAccLogin = new CAccessControl(ref oBaton);
      CDiagnostics oDiag = new CDiagnostics(ref oBaton);
      DataResponse oDataResponse = new DataResponse { };
      CMail oMail = null;
      List<string> lstCommonParams = null;
      List<ProcessDetail> lstProcessDetails = new List<ProcessDetail> { };
      bool bolIsTokenBlank = default;

      try
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.START);

        oDataResponse.Token = oDataRequest.Token;

        if ((int)oCntrlAccLogin.ManageLogin(oDataResponse.Token, ref bolIsTokenBlank, true, Modules.NONE, SubModules.NONE, screenLoad: false) == (int)ReturnCode.ERROR)
        {
          if (bolIsTokenBlank == true)
          {
            oDataResponse.Token = string.Empty;
          }
          return oDataResponse;
        }
        oMail = new CMail(ref oBaton);
        oBaton.Messages.ProcessId = (int)MsgProcessId.READ_START;
        oBaton.Messages.ProcessStatus = (int)ReturnCode.ERROR;

        // Only the DataList is returned, so no other part of the list result reaches the caller.
        oDataResponse.DataList = oMail.GetMailList(oDataRequest).DataList;
      }
      catch (Exception ex)
      {
        lstCommonParams = new List<string> { };
        lstCommonParams.Add(ex.Message);
        oBaton.Messages.Add(CMsgManager.GetMessage(Modules.GENERAL, (int)MsgCode.UNEXPECTED_ERR, lstCommonParams));
      }
      finally
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.STOP);
        CTools oTools = new CTools(ref oBaton);
        new CUtility(ref oBaton).ManageScheduledProcess(false);
        //Manage Response and close connection
        oTools.ExitHandler(null, ref lstProcessDetails);
        oDataResponse.ProcessDetails = lstProcessDetails;

        oDiag = null;
        oDataRequest = null;
        oCntrlAccLogin = null;
        lstProcessDetails = null;
      }
      return oDataResponse;
    }

    /// <summary>
    /// Same flow as GetMyMailInfo, returning one mail's details through CMail.GetMailDetails.
    /// </summary>
    public DataResponse GetMailDetails(DataRequest oDataRequest)
    {
      oBaton = new CBaton { };
      CAccessControl oCntrlAccLogin = new CAccessControl(ref oBaton);
      CDiagnostics oDiag = new CDiagnostics(ref oBaton);
      DataResponse oDataResponse = new DataResponse { };
      CMail oMail = null;
      List<string> lstCommonParams = null;
      List<ProcessDetail> lstProcessDetails = new List<ProcessDetail> { };
      bool bolIsTokenBlank = default;

      try
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.START);

        oDataResponse.Token = oDataRequest.Token;

        if ((int)oCntrlAccLogin.ManageLogin(oDataResponse.Token, ref bolIsTokenBlank, true, Modules.NONE, SubModules.NONE, screenLoad: false) == (int)ReturnCode.ERROR)
        {
          if (bolIsTokenBlank == true)
          {
            oDataResponse.Token = string.Empty;
          }
          return oDataResponse;
        }
        oMail = new CMail(ref oBaton);
        oBaton.Messages.ProcessId = (int)MsgProcessId.READ_START;
        oBaton.Messages.ProcessStatus = (int)ReturnCode.ERROR;

        // Whatever identifies the mail travels inside oDataRequest; this gateway does not inspect
        // it.
        oDataResponse.DataList = oMail.GetMailDetails(oDataRequest).DataList;
      }
      catch (Exception ex)
      {
        lstCommonParams = new List<string> { };
        lstCommonParams.Add(ex.Message);
        oBaton.Messages.Add(CMsgManager.GetMessage(Modules.GENERAL, (int)MsgCode.UNEXPECTED_ERR, lstCommonParams));
      }
      finally
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.STOP);
        CTools oTools = new CTools(ref oBaton);
        new CUtility(ref oBaton).ManageScheduledProcess(false);
        //Manage Response and close connection
        oTools.ExitHandler(null, ref lstProcessDetails);
        oDataResponse.ProcessDetails = lstProcessDetails;

        oDiag = null;
        oDataRequest = null;
        oCntrlAccLogin = null;
        lstProcessDetails = null;
      }
      return oDataResponse;
    }

    /// <summary>
    /// Same flow as GetMyMailInfo, returning the unread notification count through
    /// CMail.GetUnreadMailNotificationCount.
    /// </summary>
    public DataResponse GetUnreadMailNotificationCount(DataRequest oDataRequest)
    {
      oBaton = new CBaton { };
      CAccessControl oCntrlAccLogin = new CAccessControl(ref oBaton);
      CDiagnostics oDiag = new CDiagnostics(ref oBaton);
      DataResponse oDataResponse = new DataResponse { };
      CMail oMail = null;
      List<string> lstCommonParams = null;
      List<ProcessDetail> lstProcessDetails = new List<ProcessDetail> { };
      bool bolIsTokenBlank = default;

      try
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.START);

        oDataResponse.Token = oDataRequest.Token;

        if ((int)oCntrlAccLogin.ManageLogin(oDataResponse.Token, ref bolIsTokenBlank, true, Modules.NONE, SubModules.NONE, screenLoad: false) == (int)ReturnCode.ERROR)
        {
          if (bolIsTokenBlank == true)
          {
            oDataResponse.Token = string.Empty;
          }
          return oDataResponse;
        }
        oMail = new CMail(ref oBaton);
        oBaton.Messages.ProcessId = (int)MsgProcessId.READ_START;
        oBaton.Messages.ProcessStatus = (int)ReturnCode.ERROR;

        // The count arrives inside DataList like the other reads, not in a separate field.
        oDataResponse.DataList = oMail.GetUnreadMailNotificationCount(oDataRequest).DataList;
      }
      catch (Exception ex)
      {
        lstCommonParams = new List<string> { };
        lstCommonParams.Add(ex.Message);
        oBaton.Messages.Add(CMsgManager.GetMessage(Modules.GENERAL, (int)MsgCode.UNEXPECTED_ERR, lstCommonParams));
      }
      finally
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.STOP);
        CTools oTools = new CTools(ref oBaton);
        new CUtility(ref oBaton).ManageScheduledProcess(false);
        //Manage Response and close connection
        oTools.ExitHandler(null, ref lstProcessDetails);
        oDataResponse.ProcessDetails = lstProcessDetails;

        oDiag = null;
        oDataRequest = null;
        oCntrlAccLogin = null;
        lstProcessDetails = null;
      }
      return oDataResponse;
    }

    /// <summary>
    /// Generates an email verification OTP for a caller without a session: guest login first, then
    /// the usual token check, then CMail.
    /// </summary>
    public ProcessResponse GenerateEmailVerificationOTP(WrenchOTP oGenerateOTP)
    {
      oBaton = new CBaton { };
      bool bolIsTokenBlank = false;
      string Token = string.Empty; string UserIP = string.Empty;
      CAccessControl oCntrlAccLogin = new CAccessControl(ref oBaton);
      CDiagnostics oDiag = new CDiagnostics(ref oBaton);
      // Unlike the read methods, CMail is created before any login check, on the baton made just
      // above.
      CMail oMail = new CMail(ref oBaton);
      List<ProcessDetail> lstProcessDetails = new List<ProcessDetail> { };
      // Starts as ERROR, so both login failure branches below report ERROR as the process status.
      ReturnCode enmReturnCode = ReturnCode.ERROR;
      List<string> lstCommonParams = new List<string> { };
      ProcessResponse oDataResponse = new ProcessResponse { };

      try
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.START);
        // The guest login is given a fixed IP string rather than one taken from oGenerateOTP.
        UserIP = "::1";
        // ManageGuestLogin fills Token through ref; on ERROR the method stops before the regular
        // login check runs.
        if ((int)oCntrlAccLogin.ManageGuestLogin(ref Token, UserIP) == (int)ReturnCode.ERROR)
        {
          oBaton.Messages.ProcessStatus = (int)enmReturnCode;
          return oDataResponse;
        }
        // The guest token is then checked the same way a caller's token is checked in the read
        // methods.
        if ((int)oCntrlAccLogin.ManageLogin(Token, ref bolIsTokenBlank, true, Modules.NONE, SubModules.NONE, screenLoad: false) == (int)ReturnCode.ERROR)
        {
          if (bolIsTokenBlank == true)
          {
            // This is the only place the response token is set, so a guest token that passes login
            // is never copied into the response.
            oDataResponse.Token = string.Empty;
          }
          oBaton.Messages.ProcessStatus = (int)enmReturnCode;
          return oDataResponse;
        }
        // The process status becomes whatever return code CMail reports for the generation.
        enmReturnCode = oMail.GenerateEmailVerificationOTP(oGenerateOTP);
        oBaton.Messages.ProcessStatus = (int)enmReturnCode;
      }
      catch (Exception ex)
      {
        // The raw exception text is added as is, not wrapped in the UNEXPECTED_ERR message used by
        // the read methods, and ProcessStatus is not set in this branch.
        oBaton.Messages.Add(ex.Message);
      }
      finally
      {
        oDiag.WrenchDiagnosis(DiagnosisTrigger.STOP);
        CTools oTools = new CTools(ref oBaton);
        new CUtility(ref oBaton).ManageScheduledProcess(false);
        //Manage Response and close connection
        oTools.ExitHandler(null, ref lstProcessDetails);
        // Besides Token, ProcessDetails is the only field the caller receives, so success or
        // failure has to be read from it.
        oDataResponse.ProcessDetails = lstProcessDetails;

        oCntrlAccLogin = null;
        oDiag = null;
        oMail = null;
        lstProcessDetails = null;
      }
      return oDataResponse;
    }
  }
}
