// Stand-in for the classification service and its sign-in, which can't be had here. It answers
// every path the add-in calls from the request it gets: it classifies a mail by the keywords of
// topics.json, fills that topic's proposals and fields from the mail, and signs tokens and API keys
// with a fixed secret, so keys stay valid after a restart. Each call is logged to stdout.
// Start: dotnet run --project stubs/LorlerixServer -- [port]   (default 8787, bound to 127.0.0.1)
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

int port = args.Length > 0 ? int.Parse(args[0]) : 8787;
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.ClearProviders();
var app = builder.Build();

JsonNode catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "topics.json")));
List<JsonNode> allTopics = flatten(catalog["topics"].AsArray()).ToList();
JsonNode standard = allTopics.First(topic => (string)topic["label"] == "Standard");

app.MapPost("/connect/login", async (HttpRequest request) =>
{
    JsonNode login = await read(request);
    string username = (string)login?["username"], password = (string)login?["password"];
    log($"login user={username}");
    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        return Results.Unauthorized();
    return Results.Json(new { value = sign("token", username) });
});

app.MapGet("/connect/availableScopes", (HttpRequest request) =>
{
    string user = verified("token", request.Headers["Access-Token"]);
    log($"availableScopes user={user}");
    return user == null ? Results.Unauthorized() : Results.Json(new { categoryModels = catalog["categoryModels"] });
});

app.MapPost("/connect/accessToken", async (HttpRequest request) =>
{
    string user = verified("token", request.Headers["Access-Token"]);
    string modelId = (string)(await read(request))?["categoryModelId"];
    log($"accessToken user={user} model={modelId}");
    if (user == null)
        return Results.Unauthorized();
    if (!catalog["categoryModels"].AsArray().Any(model => (string)model["categoryModelId"] == modelId))
        return Results.NotFound("unknown category model " + modelId);
    return Results.Json(new { access_token = sign("key", modelId) });
});

var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    string authorization = context.HttpContext.Request.Headers.Authorization;
    string model = authorization != null && authorization.StartsWith("Bearer ") ? verified("key", authorization.Substring(7)) : null;
    if (model == null)
    {
        log($"{context.HttpContext.Request.Path} refused: missing or unknown key");
        return Results.Unauthorized();
    }
    return await next(context);
});

api.MapPost("/smartResponseProposals", async (HttpRequest request) =>
{
    JsonNode message = await read(request);
    log($"smartResponseProposals messageId={message["messageId"]}");
    return Results.Json(proposals(request, message, language(message, null), classify(message), false));
});

api.MapPost("/draftSmartResponseProposals", async (HttpRequest request) =>
{
    JsonNode message = await read(request);
    log($"draftSmartResponseProposals messageId={message["messageId"]}");
    return Results.Json(proposals(request, message, language(message, null), classify(message), false));
});

api.MapPost("/smartResponseProposal", async (HttpRequest request) =>
{
    JsonNode command = await read(request);
    JsonNode topic = allTopics.FirstOrDefault(node => (string)node["id"] == (string)command["topicTreeId"]);
    log($"smartResponseProposal topic={command["topicTreeId"]} proposal={command["smartResponseId"]} language={command["language"]}");
    if (topic == null)
        return Results.NotFound("unknown topic " + command["topicTreeId"]);
    var message = new JsonObject { ["sender"] = (string)command["receivingAddress"] };
    JsonObject answer = proposals(request, message, language(message, (string)command["language"]), topic, true);
    answer["smartResponseProposals"] = new JsonArray(answer["smartResponseProposals"].AsArray()
        .Where(proposal => (string)proposal["id"] == (string)command["smartResponseId"]).Select(proposal => proposal.DeepClone()).ToArray());
    return Results.Json(answer);
});

api.MapPost("/goldStandardClassification", async (HttpRequest request) =>
{
    JsonNode command = await read(request);
    string label = (string)command["goldStandardLabel"];
    log($"goldStandardClassification messageId={command["message"]?["messageId"]} label={label}");
    JsonNode topic = allTopics.FirstOrDefault(node => (string)node["label"] == label);
    JsonObject answer = proposals(request, command["message"], language(command["message"], null), topic ?? standard, false);
    if (topic == null)
    {
        // A label that is no topic, such as a mailbox to route to, is taken as it is, without proposals.
        answer["classification"] = new JsonObject { ["label"] = label, ["topicId"] = null, ["confidence"] = 1.0 };
        answer["smartResponseProposals"] = new JsonArray();
    }
    return Results.Json(answer);
});

api.MapPost("/language", async (HttpRequest request) =>
{
    JsonNode command = await read(request);
    log($"language messageId={command["message"]?["messageId"]} language={command["language"]} salutation={metadata(command["message"], "salutation")}"
        + $" fields=[{string.Join(",", command["message"]?["metadataFields"]?.AsArray().Select(field => (string)field["metadataFieldId"]) ?? [])}]");
    return Results.Json(proposals(request, command["message"], language(command["message"], (string)command["language"]), classify(command["message"]), false));
});

api.MapPost("/userAction", async (HttpRequest request) =>
{
    JsonNode command = await read(request);
    JsonNode message = command["message"];
    string priority = metadata(message, "ticketPriority") ?? "normal";
    log($"userAction action={command["actionId"]} messageId={message?["messageId"]} priority={priority}");
    JsonObject answer = proposals(request, message, language(message, null), classify(message), false);
    string ticket = "TK-" + hash((string)message["messageId"] ?? "")[..6] + " (" + priority + ")";
    answer["metadata"].AsArray().Add(field("ticketId", ticket));
    return Results.Json(answer);
});

api.MapPost("/consumeSmartResponse", async (HttpRequest request) =>
{
    JsonNode command = await read(request);
    log($"consumeSmartResponse emailId={command["emailId"]} proposal={command["smartResponseProposalId"]}");
    return Results.Ok();
});

api.MapPost("/finishMessage", async (HttpRequest request) =>
{
    log($"finishMessage messageId={(await read(request))["messageId"]}");
    return Results.Ok();
});

api.MapPost("/deleteSmartResponseProposal", async (HttpRequest request) =>
{
    log($"deleteSmartResponseProposal messageId={(await read(request))["messageId"]}");
    return Results.Ok();
});

api.MapGet("/categoryTags", () =>
{
    log("categoryTags");
    return Results.Json(allTopics.Select(topic => (string)topic["label"]).ToArray());
});

// The pages the proposals link to: a topic's proposals for editing, and a shipment's status.
app.MapGet("/topics/{id}", (string id) => Results.Text(allTopics.FirstOrDefault(topic => (string)topic["id"] == id)?.ToJsonString() ?? "unknown topic", "application/json"));
app.MapGet("/tracking/{order}", (string order) => Results.Text("Sendung zu Bestellung " + order + ": unterwegs"));

log($"Lorlerix stand-in listening on http://127.0.0.1:{port}/");
app.Run();

// The answer for one message in one language and topic, with the topic tree for the compose ribbon.
JsonObject proposals(HttpRequest request, JsonNode message, string languageIso, JsonNode topic, bool withAttachments)
{
    string text = plain((string)message?["subject"] + " " + (string)message?["message"]);
    string sender = (string)message?["sender"] ?? "";
    Match named = Regex.Match(sender, "^(.*?)\\s*<(.*)>$");
    string senderName = named.Success ? named.Groups[1].Value : "";
    string senderAddress = named.Success ? named.Groups[2].Value : sender;

    var values = new JsonArray();
    foreach (JsonNode definition in catalog["fields"].AsArray())
    {
        string id = (string)definition["fieldNameId"], source = (string)definition["source"];
        if (definition["values"] != null)
            foreach (JsonNode value in definition["values"].AsArray())
                values.Add(field(id, (string)value));
        else if (source == "senderName" && senderName.Length > 0)
            values.Add(field(id, senderName));
        else if (source == "tracking" && values.FirstOrDefault(value => (string)value["metadataFieldId"] == "orderNumber") is JsonNode order)
            values.Add(field(id, $"<a href=\"http://{request.Host}/tracking/{order["metadataValue"]}\">Sendung {order["metadataValue"]}</a>"));
        else if (source != null && Regex.Match(text, source, RegexOptions.IgnoreCase) is Match found && found.Success)
            values.Add(field(id, found.Groups[1].Value));
    }
    // Values the client sends, such as edited fields or a chosen salutation, replace the ones found here.
    var sentFields = (message?["metadataFields"]?.AsArray() ?? new JsonArray()).Where(sent => (string)sent["metadataType"] == "String").ToList();
    foreach (JsonNode old in values.Where(value => sentFields.Any(sent => (string)sent["metadataFieldId"] == (string)value["metadataFieldId"])).ToList())
        values.Remove(old);
    foreach (JsonNode sent in sentFields)
        values.Add(field((string)sent["metadataFieldId"], (string)sent["metadataValue"]));

    string salutation = metadata(message, "salutation")
        ?? (senderName.Length > 0 ? localized(catalog["salutations"], languageIso).Replace("{name}", senderName) : localized(catalog["anonymous"], languageIso));
    var smartResponses = new JsonArray();
    foreach (JsonNode proposal in topic["proposals"].AsArray())
    {
        string body = localized(proposal["text"], languageIso);
        JsonNode attachment = proposal["attachment"];
        smartResponses.Add(new JsonObject
        {
            ["id"] = (string)proposal["id"], ["label"] = (string)proposal["label"], ["topicLabel"] = (string)topic["label"],
            ["subject"] = "RE: " + (string)message?["subject"], ["receivingAddress"] = (string)proposal["to"] ?? senderAddress,
            ["ccRecipient"] = (string)proposal["cc"] ?? "", ["bccRecipient"] = (string)proposal["bcc"] ?? "",
            ["salutation"] = salutation, ["note"] = (string)proposal["note"] ?? "",
            ["smartResponse"] = salutation + "<br><br>" + body, ["smartResponseText"] = body,
            ["hasAttachments"] = attachment != null,
            ["attachments"] = withAttachments && attachment != null
                ? new JsonArray(new JsonObject { ["filename"] = (string)attachment["filename"], ["base64String"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)attachment["content"])) })
                : null,
            ["forwardReceivedAttachmentsStatus"] = proposal["forward"] != null ? "active" : "inactive",
            ["salutationStatus"] = "active"
        });
    }
    smartResponses.Add(new JsonObject
    {
        ["id"] = "p-salutation", ["label"] = "Anrede", ["topicLabel"] = "Anrede", ["receivingAddress"] = senderAddress,
        ["ccRecipient"] = "", ["bccRecipient"] = "", ["salutation"] = salutation, ["note"] = "",
        ["smartResponse"] = salutation + "<br><br>", ["smartResponseText"] = "", ["salutationStatus"] = "active"
    });

    return new JsonObject
    {
        ["messageId"] = (string)message?["messageId"],
        ["language"] = languageIso,
        ["classification"] = new JsonObject { ["label"] = (string)topic["label"], ["topicId"] = (string)topic["id"], ["confidence"] = topic == standard ? 0.0 : 0.9 },
        ["topics"] = new JsonArray(allTopics.Select(node => (JsonNode)(string)node["label"]).ToArray()),
        ["smartResponseProposals"] = smartResponses,
        ["metadata"] = values,
        ["availableFields"] = fields(topic),
        ["availableUserActions"] = catalog["userActions"].DeepClone(),
        ["availableSmartResponses"] = new JsonObject { ["topics"] = new JsonArray(catalog["topics"].AsArray().Select(tree).ToArray()) },
        ["clientSettings"] = new JsonObject { ["syncCategories"] = "active", ["transferRawMessage"] = "active", ["finishMessageButton"] = "active", ["languageModelPrediction"] = "inactive" },
        ["updateSmartResponses"] = $"http://{request.Host}/topics/{topic["id"]}"
    };
}

// The topic with the most keyword hits in subject and body; Standard when none is found.
JsonNode classify(JsonNode message)
{
    string text = plain((string)message?["subject"] + " " + (string)message?["message"]).ToLowerInvariant();
    return allTopics.Select(topic => (topic, hits: topic["keywords"].AsArray().Count(keyword => text.Contains((string)keyword))))
        .Where(scored => scored.hits > 0).OrderByDescending(scored => scored.hits).Select(scored => scored.topic).FirstOrDefault() ?? standard;
}

JsonNode tree(JsonNode topic) => new JsonObject
{
    ["id"] = (string)topic["id"], ["label"] = (string)topic["label"],
    ["smartResponses"] = new JsonArray(topic["proposals"].AsArray().Select(proposal => (JsonNode)new JsonObject { ["id"] = (string)proposal["id"], ["label"] = (string)proposal["label"] }).ToArray()),
    ["children"] = new JsonArray((topic["children"]?.AsArray() ?? new JsonArray()).Select(tree).ToArray()),
    ["availableFields"] = fields(topic)
};

JsonArray fields(JsonNode topic)
{
    var names = topic["fields"].AsArray().Select(name => (string)name).Concat(new[] { "ticketId", "ticketPriority" });
    return new JsonArray(catalog["fields"].AsArray().Where(definition => names.Contains((string)definition["fieldNameId"])).Select(definition => (JsonNode)new JsonObject
    {
        ["fieldNameId"] = (string)definition["fieldNameId"], ["fieldNameLabel"] = (string)definition["fieldNameLabel"],
        ["fieldType"] = (string)definition["fieldType"], ["displayInClientStatus"] = (string)definition["displayInClientStatus"]
    }).ToArray());
}

IEnumerable<JsonNode> flatten(JsonArray topics) =>
    topics.SelectMany(topic => new[] { topic }.Concat(flatten(topic["children"]?.AsArray() ?? new JsonArray())));

string language(JsonNode message, string explicitIso) => explicitIso ?? metadata(message, "language") ?? "DE";

string localized(JsonNode texts, string iso) => (string)(texts[iso] ?? texts["DE"]);

string metadata(JsonNode message, string id) => (string)(message?["metadataFields"]?.AsArray()
    .LastOrDefault(field => (string)field["metadataFieldId"] == id)?["metadataValue"]);

JsonObject field(string id, string value) => new JsonObject { ["metadataType"] = "String", ["metadataFieldId"] = id, ["metadataValue"] = value };

string plain(string html) => WebUtility.HtmlDecode(Regex.Replace(html ?? "", "<[^>]*>", " "));

string hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("lorlerix-stand-in:" + value)));

string sign(string kind, string value)
{
    string encoded = Convert.ToHexString(Encoding.UTF8.GetBytes(value));
    return kind + "." + encoded + "." + hash(kind + encoded)[..24];
}

// The value a token or key was signed for, or null when it is missing or not one of ours.
string verified(string kind, string token)
{
    string[] parts = (token ?? "").Split('.');
    if (parts.Length != 3 || parts[0] != kind || !Regex.IsMatch(parts[1], "^([0-9A-F]{2})+$"))
        return null;
    string value = Encoding.UTF8.GetString(Convert.FromHexString(parts[1]));
    return token == sign(kind, value) ? value : null;
}

async Task<JsonNode> read(HttpRequest request) => await JsonNode.ParseAsync(request.Body);

void log(string line) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
