/*
 * End-to-end tests. Each test starts the whole program in memory against a fresh SQLite file and
 * plays a script of HTTP calls through Run. A check is a status code, a raw body, or one field
 * listed across the returned items. The seeded users act as callers: 1 is SuperAdmin, 2 is Admin,
 * and 3 and 4 are technicians.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Presentation.Tests;

// Each test runs a script on the real program with its own SQLite file, a call a line:
// "USER VERB PATH [JSON] [=> STATUS | BODY | FIELD: VALUES]"; PATH is under api/, user 0 sends no X-User-Id.
public class ApiTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own file and tests do not share
    /// data. Dispose deletes the file.
    /// </summary>
    private readonly string _file = Path.GetTempFileName();
    private readonly WebApplicationFactory<Program> _factory;

    /// <summary>
    /// Overrides the Default connection string that Program passes to UseSqlite.
    /// </summary>
    public ApiTests() => _factory = new WebApplicationFactory<Program>()
        .WithWebHostBuilder(host => host.UseSetting("ConnectionStrings:Default", $"Data Source={_file}"));

    private async Task Run(string script, HttpContent? content = null)
    {
        foreach (var line in script.Split('\n'))
        {
            var step = line.Split(" => ");
            // Splitting into at most four parts keeps JSON that contains spaces whole in call[3].
            var call = step[0].Split(' ', 4);
            // The content argument is used only on lines without JSON, which is how
            // SettingsAndLogo sends multipart bodies.
            var request = new HttpRequestMessage(new(call[1]), "api/" + call[2]) { Content = call.Length > 3 ? new StringContent(call[3], null, "application/json") : content };
            if (call[0] != "0") request.Headers.Add("X-User-Id", call[0]);
            var response = await _factory.CreateClient().SendAsync(request);
            // A line without => is a setup call whose response is not checked.
            if (step.Length == 1) continue;
            var body = await response.Content.ReadAsStringAsync();
            var expected = step[1].Split(": ");
            // FIELD: VALUES joins that property of each item with commas. Text starting with { or
            // [ is compared with the raw body, and anything else is compared with the status code.
            // A JSON null prints as empty, so "logo: " expects no logo.
            var actual = expected switch
            {
                [var field, _] => string.Join(",", Items(JsonDocument.Parse(body).RootElement).Select(item => item.GetProperty(field))),
                [['{' or '[', ..]] => body,
                _ => $"{(int)response.StatusCode}"
            };
            Assert.True(actual == expected[^1], $"{line} (got {actual})");
        }
    }

    /// <summary>
    /// Accepts a bare array, the items of a paged result, or a single object as one item.
    /// </summary>
    private static JsonElement[] Items(JsonElement json) => json.ValueKind == JsonValueKind.Array ? [.. json.EnumerateArray()]
        : json.TryGetProperty("items", out var page) ? Items(page) : [json];

    public void Dispose()
    {
        _factory.Dispose();
        File.Delete(_file);
    }

    [Fact]
    public Task HeaderNamesTheUserAndPoliciesCheckTheRole() => Run("""
        0 GET services/technicians => 401
        3 GET services/technicians => 403
        2 GET services/technicians => fullName: First Technician,Second Technician
        """);

    /// <summary>
    /// Oslo is inactive, search O keeps North and south, and sorting by Name descending puts south
    /// first. Page 2 of size 1 is therefore North.
    /// </summary>
    [Fact]
    public Task BrowseSearchesFiltersSortsAndPages() => Run("""
        2 POST masters/areas {"name":"North"}
        2 POST masters/areas {"name":"south"}
        2 POST masters/areas {"name":"Oslo","isActive":false}
        3 GET masters/areas?search=O&activeOnly=true&sortField=NAME&sortDirection=desc&pageSize=1&pageNumber=2 => name: North
        """);

    /// <summary>
    /// The ids in the bodies are ignored, so the record stays 1. A technician can read but not
    /// delete, and a second delete gives 404.
    /// </summary>
    [Fact]
    public Task AddEditAndDelete() => Run("""
        2 POST masters/period-spans {"id":9,"name":"Year","months":12} => 201
        3 DELETE masters/period-spans/1 => 403
        2 PUT masters/period-spans/1 {"id":7,"name":"Two years","months":24}
        3 GET masters/period-spans/1 => months: 24
        2 DELETE masters/period-spans/1
        2 DELETE masters/period-spans/1 => 404
        """);

    /// <summary>
    /// The trimmed North is created once, and NORTH then returns that row instead of adding
    /// another.
    /// </summary>
    [Fact]
    public Task QuickAddFindsByNameOrCreates() => Run("""
        2 POST masters/areas/quick-add {"name":" North "}
        2 POST masters/areas/quick-add {"name":"NORTH"} => {"id":1,"name":"North","isActive":true}
        2 POST masters/areas/quick-add {"name":" "} => 400
        """);

    /// <summary>
    /// The statusId in both bodies is ignored, so job 1 stays New. PUMP finds it through the
    /// description.
    /// </summary>
    [Fact]
    public Task ManageJobs() => Run("""
        2 POST services {"customerName":"Acme","statusId":5} => 201
        2 POST services {"customerName":"Beta"}
        2 PUT services/1 {"customerName":"Acme Ltd","description":"Pump","statusId":5}
        2 GET services?search=PUMP => statusName: New
        2 GET services?search=ltd => customerName: Acme Ltd
        2 DELETE services/1
        2 GET services/1 => 404
        """);

    /// <summary>
    /// Admin user 2 is refused, and assigning user 3 moves the job to status 2.
    /// </summary>
    [Fact]
    public Task AssignTakesOnlyAnActiveTechnician() => Run("""
        2 POST services {"customerName":"Acme"}
        2 PUT services/1/assign {"technicianId":2} => 400
        2 PUT services/1/assign {"technicianId":3}
        2 GET services?technicianId=3&statusId=2 => technicianFullName: First Technician
        """);

    [Fact]
    public Task StatusChangesWriteTheTimeline() => Run("""
        2 POST services {"customerName":"Acme"}
        2 PUT services/1/status {"statusId":42} => 400
        2 PUT services/1/status {"statusId":4,"description":"On site"}
        2 GET services/1/timeline => description: Created,On site
        """);

    /// <summary>
    /// The blank last line makes the string end in a newline, so a script appended to it starts on
    /// its own line.
    /// </summary>
    private const string Jobs = """
        2 POST services {"customerName":"Acme"}
        2 POST services {"customerName":"Beta"}
        2 PUT services/1/assign {"technicianId":3}

        """;

    /// <summary>
    /// Jobs gives technician 3 only job 1, so closing it with an empty body leaves nothing open.
    /// </summary>
    [Fact]
    public Task DashboardCountsOwnJobs() => Run(Jobs + """
        3 POST technician-portal/services/1/close {}
        3 GET technician-portal/dashboard => {"total":1,"open":0,"closed":1}
        """);

    /// <summary>
    /// technicianId=4 is replaced with the caller's id. Job 2 is not assigned to user 3, so
    /// accepting it gives 404 as if it were missing.
    /// </summary>
    [Fact]
    public Task SeesOnlyOwnJobs() => Run(Jobs + """
        3 GET technician-portal/services?technicianId=4 => customerName: Acme
        3 POST technician-portal/services/2/accept => 404
        """);

    /// <summary>
    /// Check-in before accept is refused, and after the close the remarks can no longer change. The
    /// timeline keeps the step back to Assigned.
    /// </summary>
    [Fact]
    public Task WorkAJobFromAcceptToClose() => Run(Jobs + """
        3 POST technician-portal/services/1/check-in => 400
        3 POST technician-portal/services/1/accept
        3 POST technician-portal/services/1/check-in
        3 POST technician-portal/services/1/status {"statusId":2}
        3 POST technician-portal/services/1/close {"remarks":"Fixed"}
        3 PUT technician-portal/services/1 {"remarks":"Again"} => 400
        3 GET technician-portal/services/1 => remarks: Fixed
        2 GET services/1/timeline => statusName: New,Assigned,Accepted,Checked in,Assigned,Closed
        """);

    /// <summary>
    /// The content applies to every line without JSON, so each multipart upload needs its own Run
    /// call. The PUT answer shows the logo kept after the company name changes.
    /// </summary>
    [Fact]
    public async Task SettingsAndLogo()
    {
        var logo = new ByteArrayContent([1, 2, 3]) { Headers = { ContentType = new("image/png") } };
        await Run("1 POST superadmin/app-settings/logo", new MultipartFormDataContent { { logo, "file", "a.png" } });
        await Run("1 POST superadmin/app-settings/logo => 400", new MultipartFormDataContent { { new ByteArrayContent([]), "file", "a.png" } });
        await Run("""
            2 GET superadmin/app-settings => 403
            1 PUT superadmin/app-settings {"companyName":"Acme"} => {"companyName":"Acme","logo":"AQID","logoContentType":"image/png"}
            1 DELETE superadmin/app-settings/logo
            1 GET superadmin/app-settings => logo: 
            """);
    }

    /// <summary>
    /// The id 2 sent for Hold is ignored, so it becomes 6. Deleting 2 hits the workflow guard
    /// (400), and 6, once used by job 1, is restricted (409).
    /// </summary>
    [Fact]
    public Task StatusesInUseOrOfTheWorkflowStay() => Run("""
        1 POST superadmin/service-statuses {"id":2,"name":"Hold"}
        1 GET superadmin/service-statuses => name: New,Assigned,Accepted,Checked in,Closed,Hold
        1 DELETE superadmin/service-statuses/2 => 400
        2 POST services {"customerName":"Acme"}
        2 PUT services/1/status {"statusId":6}
        1 DELETE superadmin/service-statuses/6 => 409
        """);

    /// <summary>
    /// Only definitions whose Entity equals Service are listed.
    /// </summary>
    [Fact]
    public Task CustomFieldsByEntity() => Run("""
        1 POST superadmin/custom-fields {"entity":"Service","label":"Serial"}
        1 POST superadmin/custom-fields {"entity":"Customer","label":"VAT"}
        1 GET superadmin/custom-fields?entity=Service => label: Serial
        """);

    /// <summary>
    /// Listed by descending key, so the later insert comes first.
    /// </summary>
    [Fact]
    public Task AnnouncementsNewestFirst() => Run("""
        1 POST superadmin/announcements {"title":"First","message":"a"}
        1 POST superadmin/announcements {"title":"Second","message":"b"}
        1 GET superadmin/announcements => title: Second,First
        """);
}
