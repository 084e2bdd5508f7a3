// Stand-in for the platform's other services over HTTP: logs each request and answers with the fields its caller in src/ reads.
// Paths that src/ calls (base url + version as the callers join them; matched here on the path's end, so any base or version reaches them):
//   POST {MsIdentity}identity/token, {Microservice_Base_Url}/{Identity_Version}/identity/token  (form; IdentityHelperService, InitiateEsignetureCommandHandler,
//        CcwFairParticipateCommandHandler, ExternalUILMCommandHandler) -> { access_token, refresh_token }: an unsigned JWT with user_id, user_name, organization_id;
//        grant_type client_credentials names client_id (also as email, which CcwFairParticipateCommandHandler reads), exchange_token carries the claims of jwt_token, switch_organization those of refresh_token with organization_id.
//   POST {Microservice_Base_Url}/{StorageServiceBaseUrl_Version}/StorageService/StorageCommand/CloneFiles  { FileIds } -> [ { OldFileId, NewFileId } ]
//   POST {Microservice_Base_Url}/{StorageServiceBaseUrl_Version}/StorageService/StorageCommand/UploadFile  { ItemId, Name, Content (base64) } -> 200 {}: kept in memory by ItemId
//   POST {Microservice_Base_Url}/{StorageServiceBaseUrl_Version}/StorageService/StorageQuery/GetFiles  { ItemIds } -> [ { ItemId, Name, Url } ] of the uploaded ones among them
//   GET  /StorageService/Files/{ItemId} (the Url above) -> the uploaded bytes
//   POST {Microservice_Base_Url}/{CampaignService}/Campaign/Campaign/MakeCampaign -> CommandResponse (valid)
//   POST {Microservice_Base_Url}/{CampaignService}/Campaign/Campaign/SendScheduledCampaign -> { ExecutionStatus: true }
//   POST {UamUrl}UserAccessManagement/SecurityCommand/ResendActivationEmail,
//        {Microservice_Base_Url}/{UserAccessManagementServiceBaseUri_Version}/UserAccessManagement/SecurityCommand/CreateLogInLink,
//        {UserAccessManagementServiceBaseUri} + version + UserAccessManagement/SecurityCommand/CreateLogInLink -> CommandResponse (valid)
//   POST {Microservice_Base_Url}/{UserAccessManagementServiceBaseUri_Version}/UserAccessManagement/SecurityCommand/CreateUser  { ItemId, Email, UserName, FirstName, LastName, DisplayName, Roles }
//        -> CommandResponse (valid): writes into the database of the bearer token's TenantId (on MongoDb:ConnectionString) the User (_id ItemId),
//        its Person (CreatedBy ItemId) and the Connection from the one to the other, which CreateUserCommandHandler and GenerateUserRoleMapCommandHandler read back.
//   POST {MailServiceBaseUrl} + {MailServiceBaseUrl_Version} + MailService/MailCommand/EnqueueMail -> CommandResponse (valid)
//   GET|POST {Microservice_Base_Url}/api/uilm/{UILM_Version}/{path} -> {} (the caller passes the body on as it is)
//   POST {Microservice_Base_Url}/api/pdfgenerator2/{PDFGenerator_VERSION}/PdfGeneratorHost/Commands/CreatePdfsFromHtmlUsingTemplateEngine -> 200 {}
//   POST {Microservice_Base_Url}/api/payment-service/PaymentService/PaymentCommand/ValidatePayment | MakePayment | AuthorizeRecurringPayment -> { StatusCode: 1, ErrorMessage }: unpaid, always
//   POST {WorkflowBaseUrl}/{WorkflowServiceBaseUrl_Version}/WorkflowService/WorkflowCommand/CreateWorkflowInstance | RunWorkflowInstance -> 200 {}
//   POST {PriveTecBaseUrl}/{PriveTecBaseUrl_Version}/PriveTec/Commands/AddDocument | AddSignatory -> 200 {}
//   POST http://{host of NotifierServerBaseUrl}/{NotifierServerBaseUrl_Version}/api/Notifier/Notify (port dropped by the callers) -> 200 {}
//   POST {ArcService}/Token/GetIgb2bSpecific -> { OrganizationId: "" }: the subscription check finds no subscribed organization, always
//   POST {ArcService}/Esig/SetEsignetureDocumentCommand -> { Success, Url }
//   POST {ApiConfiguration:LeadServiceUrl} (set to .../api/lead-service/Contacts) -> 200 {}
//   any other path: logged as unknown, 404
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;
using MongoDB.Bson;
using MongoDB.Driver;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var valid = new { StatusCode = 0, HttpStatusCode = 0, ErrorMessages = Array.Empty<string>(), Errors = new { Errors = Array.Empty<object>() } };
var files = new ConcurrentDictionary<string, UploadBody>();
var mongo = new MongoClient(builder.Configuration["MongoDb:ConnectionString"] ?? "mongodb://127.0.0.1:27027");

app.Map("{**path}", async (HttpContext context) =>
{
    var path = context.Request.Path.Value ?? "";
    var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    Console.WriteLine($"{context.Request.Method} {path} {body}");
    if (path.StartsWith("/StorageService/Files/") && files.TryGetValue(path["/StorageService/Files/".Length..], out var file))
    {
        await context.Response.Body.WriteAsync(Convert.FromBase64String(file.Content));
        return;
    }
    (int Status, object Body) answer = path switch
    {
        _ when path.EndsWith("/identity/token") => Token(QueryHelpers.ParseQuery(body)),
        _ when path.EndsWith("/StorageService/StorageCommand/CloneFiles") => (200,
            (JsonSerializer.Deserialize<FileIdsBody>(body, web)?.FileIds ?? [])
                .Select(id => new { OldFileId = id, NewFileId = Guid.NewGuid().ToString() })),
        _ when path.EndsWith("/StorageService/StorageCommand/UploadFile") => Upload(files, JsonSerializer.Deserialize<UploadBody>(body, web)),
        _ when path.EndsWith("/StorageService/StorageQuery/GetFiles") => (200,
            (JsonSerializer.Deserialize<ItemIdsBody>(body, web)?.ItemIds ?? []).Where(files.ContainsKey)
                .Select(id => new { ItemId = id, files[id].Name, Url = $"{context.Request.Scheme}://{context.Request.Host}/StorageService/Files/{id}" })),
        _ when path.EndsWith("/Campaign/Campaign/MakeCampaign") => (200, valid),
        _ when path.EndsWith("/Campaign/Campaign/SendScheduledCampaign") => (200, new { ExecutionStatus = true }),
        _ when path.EndsWith("/UserAccessManagement/SecurityCommand/CreateUser") => await CreateUser(
            mongo.GetDatabase((string)Claims(context.Request.Headers.Authorization.ToString().Split(' ').Last())?["TenantId"]),
            JsonSerializer.Deserialize<CreateUserBody>(body, web), valid),
        _ when path.Contains("/UserAccessManagement/SecurityCommand/") => (200, valid),
        _ when path.EndsWith("/MailService/MailCommand/EnqueueMail") => (200, valid),
        _ when path.Contains("/PaymentService/PaymentCommand/") => (200, new { StatusCode = 1, ErrorMessage = "Payment not completed" }),
        _ when path.EndsWith("/Token/GetIgb2bSpecific") => (200, new { OrganizationId = "" }),
        _ when path.EndsWith("/Esig/SetEsignetureDocumentCommand") => (200, SignatureDocument(Guid.NewGuid().ToString())),
        _ when path.Contains("/api/uilm/") || path.EndsWith("/PdfGeneratorHost/Commands/CreatePdfsFromHtmlUsingTemplateEngine")
            || path.Contains("/WorkflowService/WorkflowCommand/") || path.Contains("/PriveTec/Commands/")
            || path.EndsWith("/api/Notifier/Notify") || path.EndsWith("/api/lead-service/Contacts") => (200, new { }),
        _ => Unknown(path)
    };
    context.Response.StatusCode = answer.Status;
    context.Response.ContentType = "application/json";
    await context.Response.WriteAsync(JsonSerializer.Serialize(answer.Body));
});

if (builder.Configuration["urls"] == null) app.Urls.Add("http://127.0.0.1:5090");
app.Run();

static (int, object) Unknown(string path)
{
    Console.WriteLine($"unknown path {path}: answered 404");
    return (404, new { });
}

static (int, object) Upload(ConcurrentDictionary<string, UploadBody> files, UploadBody file)
{
    files[file.ItemId] = file;
    return (200, new { });
}

// What the user access management service stores for a new user: the user, its person and the connection between them.
static async Task<(int, object)> CreateUser(IMongoDatabase database, CreateUserBody user, object valid)
{
    var personId = Guid.NewGuid().ToString();
    await database.GetCollection<BsonDocument>("Users").InsertOneAsync(new BsonDocument
    {
        { "_id", user.ItemId }, { "UserName", user.UserName }, { "Email", user.Email }, { "FirstName", BsonValue.Create(user.FirstName) },
        { "LastName", BsonValue.Create(user.LastName) }, { "DisplayName", BsonValue.Create(user.DisplayName) }, { "Roles", new BsonArray(user.Roles) }
    });
    await database.GetCollection<BsonDocument>("Persons").InsertOneAsync(new BsonDocument
    {
        { "_id", personId }, { "CreatedBy", user.ItemId }, { "CreateDate", DateTime.UtcNow }, { "Email", user.Email }, { "FirstName", BsonValue.Create(user.FirstName) },
        { "LastName", BsonValue.Create(user.LastName) }, { "DisplayName", BsonValue.Create(user.DisplayName) }, { "Roles", new BsonArray(user.Roles) }
    });
    await database.GetCollection<BsonDocument>("Connections").InsertOneAsync(new BsonDocument
    {
        { "_id", Guid.NewGuid().ToString() }, { "ParentEntityID", user.ItemId }, { "ParentEntityName", "User" }, { "ChildEntityID", personId }
    });
    return (200, valid);
}

static object SignatureDocument(string id) => new { Success = true, Url = $"/e-signature/{id}?documentId={id}" };

// The token endpoint: an unsigned JWT whose claims name the client or carry those of the token sent in.
static (int, object) Token(Dictionary<string, Microsoft.Extensions.Primitives.StringValues> form)
{
    string Field(string key) => form.TryGetValue(key, out var value) ? value.ToString() : null;
    var claims = Field("grant_type") switch
    {
        "client_credentials" => new JsonObject { ["client_id"] = Field("client_id"), ["user_id"] = Field("client_id"), ["user_name"] = Field("client_id"), ["email"] = Field("client_id") },
        "exchange_token" => Claims(Field("jwt_token")),
        "switch_organization" => Claims(Field("refresh_token")),
        _ => null
    };
    if (claims == null)
        return (400, new { error = "invalid_grant" });
    claims["user_id"] ??= claims["sub"]?.DeepClone();
    claims["user_name"] ??= claims["email"]?.DeepClone();
    if (Field("organization_id") != null)
        claims["organization_id"] = Field("organization_id");
    var jwt = WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "none", typ = "JWT" })) + "."
        + WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(claims)) + ".";
    return (200, new { access_token = jwt, refresh_token = jwt });
}

static JsonObject Claims(string jwt)
{
    try { return JsonNode.Parse(WebEncoders.Base64UrlDecode(jwt.Split('.')[1])) as JsonObject; }
    catch { return null; }
}

record FileIdsBody(string[] FileIds);
record ItemIdsBody(string[] ItemIds);
record UploadBody(string ItemId, string Name, string Content);
record CreateUserBody(string ItemId, string Email, string UserName, string FirstName, string LastName, string DisplayName, string[] Roles);
