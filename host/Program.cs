// The HTTP host of the back end: POST /{Class}.svc/{Method} makes a new gateway instance, reads the
// JSON body into the method's parameter (or, for several parameters, into those named after them)
// and writes the result back. A method with ref parameters answers with its return value and them.
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
WebApplication app = WebApplication.CreateBuilder(args).Build();
Assembly gateways = typeof(Wrench_Gateway.AccessControl).Assembly;

app.MapPost("/{service}.svc/{method}", async (string service, string method, HttpRequest request) =>
{
    Type type = gateways.GetType("Wrench_Gateway." + service) ?? gateways.GetType("Wrench_BizLogic.GateWay." + service);
    MethodInfo operation = type?.GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
    if (operation == null) return Results.NotFound();
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    ParameterInfo[] parameters = operation.GetParameters();
    object[] values;
    if (parameters.Length == 1)
        values = [JsonConvert.DeserializeObject(body, parameters[0].ParameterType)];
    else
    {
        JObject input = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
        values = parameters.Select(p => input[p.Name]?.ToObject(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray();
    }
    object result = operation.Invoke(Activator.CreateInstance(type), values);
    if (parameters.Any(p => p.ParameterType.IsByRef))
    {
        JObject answer = new JObject { ["Result"] = result == null ? null : JToken.FromObject(result) };
        foreach (ParameterInfo p in parameters.Where(p => p.ParameterType.IsByRef))
            answer[p.Name] = values[p.Position] == null ? null : JToken.FromObject(values[p.Position]);
        return Results.Content(answer.ToString(), "application/json");
    }
    return Results.Content(JsonConvert.SerializeObject(result), "application/json");
});

app.Run();
