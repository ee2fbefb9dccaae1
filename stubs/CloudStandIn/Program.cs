/*
 * A plain local stand-in for AWS License Manager, Google's Directory and Licensing APIs and Google's
 * sign-in, none of which can be reached from here. Started as
 * `dotnet run --project stubs/CloudStandIn -- PORT` with TENANT_DATA naming the tenant data file, it
 * listens on 127.0.0.1 only and answers ListLicenseConfigurations, customers.get and listForProduct from
 * the "aws" and "google" parts of that data. Lists come two entries a page, with the token of the
 * next page, as the services page longer lists. Google's sign-in in the browser is not rebuilt: at start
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
        var requested = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd());
        var (configurations, nextToken) = Page(aws["licenseConfigurations"].AsArray().Select(c => c.DeepClone()).ToArray(), (string)requested["NextToken"]);
        var answer = new JsonObject { ["LicenseConfigurations"] = new JsonArray(configurations) };
        if (nextToken != null)
        {
            answer["NextToken"] = nextToken;
        }
        return (200, answer);
    }
    if (request.Headers["Authorization"] != "Bearer " + accessToken)
    {
        return (401, GoogleError(401, "Request had invalid authentication credentials."));
    }
    string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
    // The token is the tenant admin's, so "my_customer" is the tenant's customer.
    var customerGet = Regex.Match(path, "^/admin/directory/v1/customers/([^/]+)$");
    if (customerGet.Success)
    {
        var customer = google["customer"];
        return customerGet.Groups[1].Value == "my_customer" || customerGet.Groups[1].Value == (string)customer["id"] ? (200, customer.DeepClone()) : (404, GoogleError(404, "Resource Not Found: customerKey"));
    }
    var listForProduct = Regex.Match(path, "^/apps/licensing/v1/product/([^/]+)/users$");
    if (listForProduct.Success)
    {
        var (items, nextPageToken) = Page(google["assignments"].AsArray()
            .Where(a => (string)a["productId"] == listForProduct.Groups[1].Value && (string)a["customerId"] == request.QueryString["customerId"])
            .Select(a => a.DeepClone()).ToArray(), request.QueryString["pageToken"]);
        var list = new JsonObject { ["kind"] = "licensing#licenseAssignmentList" };
        if (items.Length > 0)
        {
            list["items"] = new JsonArray(items);
        }
        if (nextPageToken != null)
        {
            list["nextPageToken"] = nextPageToken;
        }
        return (200, list);
    }
    return (404, GoogleError(404, "Not Found"));
}

// The page that a token (the index of its first entry; none for the first page) asks for, and the
// token of the page after it, if any.
(JsonNode[], string) Page(JsonNode[] entries, string token)
{
    int start = token == null ? 0 : int.Parse(token);
    return (entries.Skip(start).Take(2).ToArray(), start + 2 < entries.Length ? (start + 2).ToString() : null);
}

JsonNode GoogleError(int code, string message)
{
    return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
}
