namespace Wrench_DataContract.AccessControl
{
    /// <summary>Sign-in with user name and password.</summary>
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Single sign-on: the identity provider's signed SAML response, base64 encoded.</summary>
    public class SAMLLoginRequest
    {
        public string SAMLResponse { get; set; }
    }

    /// <summary>Sign-in with a Windows domain account.</summary>
    public class WindowsLoginRequest
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Ends the session that the token names.</summary>
    public class LogoutRequest
    {
        public string Token { get; set; }
    }

    /// <summary>Opens a guest session for the client address given.</summary>
    public class GuestLoginRequest
    {
        public string ClientIP { get; set; }
    }
}
