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
//   /xchange/...                 an exchange hub between systems (MapExchangeHub below): enrols
//                                systems, keeps what one sends for another and hands each its inbox.
// Start: dotnet run --project stubs -- --urls http://127.0.0.1:5090
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Security;
using System.Text.Json.Nodes;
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
        MapExchangeHub(app);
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

    /// <summary>
    /// The exchange hub, in memory. POST /xchange/systems {SYSTEM_NAME} enrols a system (409 when taken) and answers
    /// {SYSTEM_KEY}, which its later calls carry in the header X-Xchange-Key; GET /xchange/systems lists the systems.
    /// POST /xchange/items {TO_SYSTEM, ...} keeps an item for TO_SYSTEM, /xchange/receipts {HUB_ID, ...} the receipt of
    /// an item for its sender; both answer what they keep. GET /xchange/inbox?after=N hands the caller what is kept for
    /// it past ENTRY_ID N, with KIND (ITEM or RECEIPT), HUB_ID, FROM_SYSTEM, TO_SYSTEM and SENT_ON.
    /// </summary>
    public static void MapExchangeHub(WebApplication app)
    {
        Dictionary<string, JsonObject> systems = new();
        List<JsonObject> entries = new();
        string Caller(HttpRequest request) => systems.TryGetValue(request.Headers["X-Xchange-Key"].ToString(), out JsonObject system) ? (string)system["SYSTEM_NAME"] : null;
        IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");
        IResult KeepEntry(JsonObject entry, string kind, string from, string to, long? hubId)
        {
            entry["ENTRY_ID"] = (long)entries.Count + 1;
            entry["HUB_ID"] = hubId ?? entries.Count + 1;
            (entry["KIND"], entry["FROM_SYSTEM"], entry["TO_SYSTEM"], entry["SENT_ON"]) = (kind, from, to, DateTime.UtcNow.ToString("s"));
            entries.Add(entry);
            return Json(entry);
        }
        IResult Call(HttpRequest request, Func<string, IResult> answer)
        {
            lock (entries) return Caller(request) is string caller ? answer(caller) : Results.Text("The system key is unknown.", statusCode: 401);
        }
        app.MapPost("/xchange/systems", (JsonObject body) =>
        {
            lock (entries)
            {
                string name = (string)body["SYSTEM_NAME"];
                if (string.IsNullOrWhiteSpace(name)) return Results.Text("The system name is required.", statusCode: 400);
                if (systems.Values.Any(x => name.Equals((string)x["SYSTEM_NAME"], StringComparison.OrdinalIgnoreCase)))
                    return Results.Text("The system name " + name + " is taken.", statusCode: 409);
                string key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                systems[key] = new JsonObject { ["SYSTEM_NAME"] = name, ["ENROLLED_ON"] = DateTime.UtcNow.ToString("s") };
                return Json(new JsonObject { ["SYSTEM_KEY"] = key });
            }
        });
        app.MapGet("/xchange/systems", (HttpRequest request) => Call(request, caller => Json(new JsonArray(systems.Values.Select(x => x.DeepClone()).ToArray()))));
        app.MapPost("/xchange/items", (HttpRequest request, JsonObject item) => Call(request, caller =>
            systems.Values.Select(x => (string)x["SYSTEM_NAME"]).FirstOrDefault(x => x.Equals((string)item["TO_SYSTEM"], StringComparison.OrdinalIgnoreCase)) is string to
                ? KeepEntry(item, "ITEM", caller, to, null) : Results.Text("No system is enrolled as " + item["TO_SYSTEM"] + ".", statusCode: 404)));
        app.MapPost("/xchange/receipts", (HttpRequest request, JsonObject receipt) => Call(request, caller =>
            entries.FirstOrDefault(x => (string)x["KIND"] == "ITEM" && (long)x["HUB_ID"] == (long?)receipt["HUB_ID"] && (string)x["TO_SYSTEM"] == caller) is JsonObject item
                ? KeepEntry(receipt, "RECEIPT", caller, (string)item["FROM_SYSTEM"], (long)item["HUB_ID"]) : Results.Text("No item " + receipt["HUB_ID"] + " was sent to " + caller + ".", statusCode: 404)));
        app.MapGet("/xchange/inbox", (HttpRequest request, long after) => Call(request, caller =>
            Json(new JsonArray(entries.Where(x => (string)x["TO_SYSTEM"] == caller && (long)x["ENTRY_ID"] > after).Select(x => x.DeepClone()).ToArray()))));
    }
}
