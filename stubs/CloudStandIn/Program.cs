/*
 * A plain local stand-in for AWS License Manager, Google's Directory and Licensing APIs and Google's
 * sign-in, none of which can be reached from here. Started as
 * `dotnet run --project stubs/CloudStandIn -- PORT` with TENANT_DATA naming the tenant data file, it
 * listens on 127.0.0.1 only and answers ListLicenseConfigurations, users.get and listForProduct from
 * the "aws" and "google" parts of that data. Google's sign-in in the browser is not rebuilt: at start
 * the tenant's access token is stored for the user "user" in the Google.Apis.Auth data store (under
 * XDG_DATA_HOME), as a consent in the browser would have left it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

var tenant = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("TENANT_DATA")));
var aws = tenant["aws"];
var google = tenant["google"];
string accessToken = (string)google["accessToken"];

new FileDataStore(GoogleWebAuthorizationBroker.Folder).StoreAsync("user", new TokenResponse
{
    AccessToken = accessToken,
    TokenType = "Bearer",
    ExpiresInSeconds = 10L * 365 * 24 * 3600,
    IssuedUtc = DateTime.UtcNow
}).Wait();

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");

while (true)
{
    var context = listener.GetContext();
    var (status, body) = Answer(context.Request);
    var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
    context.Response.StatusCode = status;
    context.Response.ContentType = context.Request.HttpMethod == "POST" ? "application/x-amz-json-1.1" : "application/json; charset=UTF-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, JsonNode) Answer(HttpListenerRequest request)
{
    if (request.HttpMethod == "POST" && request.Headers["X-Amz-Target"] == "AWSLicenseManager.ListLicenseConfigurations")
    {
        string accessKey = Regex.Match(request.Headers["Authorization"] ?? "", "Credential=([^/,]+)/").Groups[1].Value;
        if (!aws["accessKeys"].AsArray().Any(key => (string)key == accessKey))
        {
            return (400, new JsonObject { ["__type"] = "UnrecognizedClientException", ["message"] = "The security token included in the request is invalid." });
        }
        return (200, new JsonObject { ["LicenseConfigurations"] = aws["licenseConfigurations"].DeepClone() });
    }
    if (request.Headers["Authorization"] != "Bearer " + accessToken)
    {
        return (401, GoogleError(401, "Request had invalid authentication credentials."));
    }
    string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
    var userGet = Regex.Match(path, "^/admin/directory/v1/users/([^/]+)$");
    if (userGet.Success)
    {
        var user = google["users"].AsArray().FirstOrDefault(u => (string)u["primaryEmail"] == userGet.Groups[1].Value || (string)u["id"] == userGet.Groups[1].Value);
        return user == null ? (404, GoogleError(404, "Resource Not Found: userKey")) : (200, user.DeepClone());
    }
    var listForProduct = Regex.Match(path, "^/apps/licensing/v1/product/([^/]+)/users$");
    if (listForProduct.Success)
    {
        var items = google["assignments"].AsArray()
            .Where(a => (string)a["productId"] == listForProduct.Groups[1].Value && (string)a["customerId"] == request.QueryString["customerId"])
            .Select(a => a.DeepClone()).ToArray();
        var list = new JsonObject { ["kind"] = "licensing#licenseAssignmentList" };
        if (items.Length > 0)
        {
            list["items"] = new JsonArray(items);
        }
        return (200, list);
    }
    return (404, GoogleError(404, "Not Found"));
}

JsonNode GoogleError(int code, string message)
{
    return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
}
