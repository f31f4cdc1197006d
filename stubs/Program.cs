// Stand-ins for the outside hosts the back end talks to; not the real services. One small program:
//   GET  /saml/login?user=NAME   a SAML identity provider: answers a base64 SAML response whose
//                                assertion names the user, signed with a certificate made at start
//                                and written (PEM) to the file in WRENCH_SAML_CERT.
//   POST /domain/authenticate    a Windows domain: answers 200 when {Domain, UserName, Password}
//                                is one of WRENCH_DOMAIN_ACCOUNTS ("DOMAIN\user=password;..."),
//                                else 401.
//   POST /sms/send               an SMS provider: keeps each {From, To, Message} it takes; one
//                                without a number (To) is refused (400).
//   GET  /sms/messages?number=N  the messages it holds for the number N.
//   POST /push/send              a push-notification service: keeps each {DeviceId, Platform,
//                                Title, Message} it takes; one without a device is refused (400).
//   GET  /push/messages?device=D the messages it holds for the device D.
// Start: dotnet run --project stubs -- --urls http://127.0.0.1:5090
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Security;
using System.Xml;

public static class StandIns
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        WebApplication app = WebApplication.CreateBuilder(args).Build();
        X509Certificate2 certificate = CreateIdentityProvider(Environment.GetEnvironmentVariable("WRENCH_SAML_CERT") ?? "saml-idp.pem");
        app.MapGet("/saml/login", (string user) => IssueAssertion(certificate, user, TimeSpan.FromMinutes(5)));
        app.MapPost("/domain/authenticate", (DomainAccount account) =>
            (Environment.GetEnvironmentVariable("WRENCH_DOMAIN_ACCOUNTS") ?? "").Split(';')
                .Contains(account.Domain + "\\" + account.UserName + "=" + account.Password, StringComparer.Ordinal) ? Results.Ok() : Results.Unauthorized());
        ConcurrentDictionary<string, ConcurrentQueue<TextMessage>> texts = new();
        ConcurrentDictionary<string, ConcurrentQueue<PushMessage>> pushes = new();
        app.MapPost("/sms/send", (TextMessage message) => Keep(texts, message.To, message));
        app.MapGet("/sms/messages", (string number) => Held(texts, number));
        app.MapPost("/push/send", (PushMessage message) => Keep(pushes, message.DeviceId, message));
        app.MapGet("/push/messages", (string device) => Held(pushes, device));
        return app;
    }

    public record DomainAccount(string Domain, string UserName, string Password);
    public record TextMessage(string From, string To, string Message);
    public record PushMessage(string DeviceId, string Platform, string Title, string Message);

    /// <summary>Keeps a message for its recipient (a number or a device); one without a recipient is refused.</summary>
    static IResult Keep<T>(ConcurrentDictionary<string, ConcurrentQueue<T>> held, string recipient, T message)
    {
        if (string.IsNullOrWhiteSpace(recipient)) return Results.BadRequest("The message names no recipient.");
        held.GetOrAdd(recipient, _ => new ConcurrentQueue<T>()).Enqueue(message);
        return Results.Ok();
    }

    /// <summary>The messages held for one recipient, in the order they came.</summary>
    static T[] Held<T>(ConcurrentDictionary<string, ConcurrentQueue<T>> held, string recipient) =>
        held.TryGetValue(recipient, out ConcurrentQueue<T> messages) ? messages.ToArray() : [];

    /// <summary>Makes the identity provider's signing certificate and writes it, public part only, to certificatePath.</summary>
    public static X509Certificate2 CreateIdentityProvider(string certificatePath)
    {
        CertificateRequest request = new CertificateRequest("CN=Wrench stand-in identity provider", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        File.WriteAllText(certificatePath, certificate.ExportCertificatePem());
        return certificate;
    }

    /// <summary>A base64 SAML response with one assertion for the user, valid for lifetime, signed with the certificate.</summary>
    public static string IssueAssertion(X509Certificate2 certificate, string user, TimeSpan lifetime)
    {
        string id = "_" + Guid.NewGuid().ToString("N"), now = XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
        XmlDocument document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml("<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_" + Guid.NewGuid().ToString("N") + "\" Version=\"2.0\" IssueInstant=\"" + now + "\">" +
            "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"" + id + "\" Version=\"2.0\" IssueInstant=\"" + now + "\">" +
            "<saml:Issuer>wrench-stand-in-idp</saml:Issuer><saml:Subject><saml:NameID>" + SecurityElement.Escape(user) + "</saml:NameID></saml:Subject>" +
            "<saml:Conditions NotBefore=\"" + now + "\" NotOnOrAfter=\"" + XmlConvert.ToString(DateTime.UtcNow.Add(lifetime), XmlDateTimeSerializationMode.Utc) + "\"/>" +
            "</saml:Assertion></samlp:Response>");
        SignedXml signed = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
        Reference reference = new Reference("#" + id);
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());
        signed.AddReference(reference);
        signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        signed.ComputeSignature();
        XmlElement assertion = (XmlElement)document.GetElementsByTagName("saml:Assertion")[0];
        assertion.InsertAfter(document.ImportNode(signed.GetXml(), true), assertion.FirstChild);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(document.OuterXml));
    }
}
