// Stand-in for the recall web service and the product image service (PIDS) that BRCU calls.
// Not the real services: it answers from recalls.xml and images/ beside it, on http://localhost:5080.
//   GET /battery?ct=&serial=&product=  ->  <BatteryStatus RecallState=".." OrderReplacementURL=".." ProgramEndDate="yyyy-MM-dd"/>
//   GET /image?product=                ->  images/<product>.png, else 404
using System.Xml.Linq;

var app = WebApplication.CreateBuilder(args).Build();
string dataFolder = AppContext.BaseDirectory;

app.MapGet("/battery", (string? ct) =>
{
    if (string.IsNullOrEmpty(ct))
    {
        return Results.BadRequest("ct is required");
    }

    // A CT number that the list does not name is not recalled.
    XElement? entry = XDocument.Load(Path.Combine(dataFolder, "recalls.xml")).Root!
        .Elements("Battery")
        .FirstOrDefault(battery => (string?)battery.Attribute("CTNumber") == ct);

    XElement status = new XElement("BatteryStatus",
        new XAttribute("RecallState", (string?)entry?.Attribute("RecallState") ?? "NoRecall"),
        new XAttribute("OrderReplacementURL", (string?)entry?.Attribute("OrderReplacementURL") ?? ""),
        new XAttribute("ProgramEndDate", (string?)entry?.Attribute("ProgramEndDate") ?? ""));
    return Results.Content(status.ToString(), "application/xml");
});

app.MapGet("/image", (string? product) =>
{
    string file = Path.Combine(dataFolder, "images", Path.GetFileName(product ?? "") + ".png");
    return File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
});

app.Run("http://localhost:5080");
