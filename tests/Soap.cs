/*
 * Post wraps the arguments in one SOAP envelope with an AuthHeader, posts it with a SOAPAction
 * header and returns the body's single element; Call adds the service password and reads the
 * method's Result text, and Scalar queries PostgreSQL directly.
 */
using System.Text;
using System.Xml.Linq;
using Npgsql;

// Calls the running service over SOAP 1.1, as a till does, and reads the database behind it.
static class Soap
{
    static readonly HttpClient Http = new();
    static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/", Tempuri = "http://tempuri.org/";
    const string Url = "http://127.0.0.1:8080/Service1.asmx";

    public static string Call(string method, params (string Name, object Value)[] args) =>
        Post(method, "SERVICE_PASSWORD_PLACEHOLDER", args).Element(Tempuri + method + "Result")?.Value ?? "";

    // The element inside the answer's soap:Body: the method's response, or a soap:Fault.
    public static XElement Post(string method, string password, params (string Name, object Value)[] args)
    {
        var envelope = new XElement(Env + "Envelope",
            new XElement(Env + "Header", new XElement(Tempuri + "AuthHeader",
                new XElement(Tempuri + "UserName", "SERVICE_USER_PLACEHOLDER"), new XElement(Tempuri + "Password", password))),
            new XElement(Env + "Body", new XElement(Tempuri + method, args.Select(a => new XElement(Tempuri + a.Name, a.Value)))));
        var request = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml") };
        request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
        var answer = Http.Send(request);
        // Single throws unless the body holds exactly one element.
        return XDocument.Load(answer.Content.ReadAsStream()).Root.Element(Env + "Body").Elements().Single();
    }

    public static object Scalar(string sql, params object[] args)
    {
        using var cn = new NpgsqlConnection("Host=127.0.0.1;Port=5433;Username=postgres;Database=renrora");
        cn.Open();
        using var cmd = new NpgsqlCommand(sql, cn);
        // Each argument binds by position to $1, $2 and so on.
        foreach (var a in args) cmd.Parameters.AddWithValue(a);
        return cmd.ExecuteScalar();
    }
}
