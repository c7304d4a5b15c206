/*
 * Runs each job end to end, the way a user would, then checks the workbook it leaves open. Shown
 * fetches a named worksheet, and the tests compare cell text, formulas and font colours there. The
 * expected values follow the booking and chatbot-client data the service calls return.
 */
using System.Drawing;
using ClosedXML.Excel;
using Xunit;

namespace EvdeVik.Tests;

/// <summary>One test a job, started the way Program starts it.</summary>
public class JobTests
{
    /// <summary>
    /// Colours are compared as ARGB integers, so the expected values can be written as
    /// Color.Green.ToArgb() and the like.
    /// </summary>
    static int FontColor(IXLWorksheet sheet, string cell)
    {
        return sheet.Cell(cell).Style.Font.FontColor.Color.ToArgb();
    }

    [Fact]
    public void DeliveryExportWritesUsersDoorDashAndAmazonFlexSheets()
    {
        // With two arguments the chatbot clients come from the service and are saved to
        // KbotUsers.json, which is checked at the end.
        Assert.Equal(0, Program.Main(new[] { "delivery", "2024-06-14" }));

        var users = Shown("Users");
        // A sure match merged with its chatbot record: 3 bookings that month, any type.
        Assert.Equal(new[] { "SDF-1", "BOTH", "Maria", "12 Oak St", "Apt 4B", "Ring the bell | Shelf stable box", "Shelf Stable", "3", "" },
            new[] { "A2", "B2", "C2", "E2", "F2", "L2", "N2", "O2", "Q2" }.Select(c => users.Cell(c).GetString()));
        // The row of a sure match keeps the default black text.
        Assert.Equal(Color.Black.ToArgb(), FontColor(users, "C2"));
        // Two candidates: the booking in green, each candidate below it in orange.
        Assert.Equal(new[] { "ACUITY", "Both Boxes", "1" }, new[] { "B3", "N3", "O3" }.Select(c => users.Cell(c).GetString()));
        Assert.Equal(Color.Green.ToArgb(), FontColor(users, "C3"));
        Assert.Equal(new[] { "SDF-2", "SDF-3" }, new[] { "A4", "A5" }.Select(c => users.Cell(c).GetString()));
        // Candidate rows are expected to show "#" in column O, not a count of bookings.
        Assert.Equal(new[] { "#", "#" }, new[] { "O4", "O5" }.Select(c => users.Cell(c).GetString()));
        // SDF-3 has no streetaddress or unitno at all: house number and street, then AptUnitNumber.
        Assert.Equal(new[] { "7 Pine Rd", "Unit 2" }, new[] { "E5", "F5" }.Select(c => users.Cell(c).GetString()));
        Assert.Equal(Color.Orange.ToArgb(), FontColor(users, "C5"));
        // No match.
        Assert.Equal("Aisha", users.Cell("C6").GetString());
        Assert.Equal(Color.Blue.ToArgb(), FontColor(users, "C6"));

        var doorDash = Shown("DoorDash");
        // DoorDash cells are formulas that point back to the Users row rather than copies. A2
        // reads column M, and B2 fills DoorDashBoxFormula with N and row 2. ClosedXML returns a
        // formula without its leading "=".
        Assert.Equal("Users!M2", doorDash.Cell("A2").FormulaA1);
        Assert.Equal("IF(Users!N2=\"Both Boxes\",2,1)", doorDash.Cell("B2").FormulaA1);
        // Only row 2 is expected on the DoorDash sheet for this data, so A3 must stay empty.
        Assert.True(doorDash.Cell("A3").IsEmpty());

        var flex = Shown("AmazonFlex");
        // Labels follow MMddyyyy-NN and are numbered from 01 in row 3. The "Both Boxes" booking in
        // Users row 3 gives a red and a blue package, and the unmatched client in row 6 gives one
        // blue package.
        Assert.Equal(new[] { "06142024-01", "06142024-02", "06142024-03" }, new[] { "A3", "A4", "A5" }.Select(c => flex.Cell(c).GetString()));
        Assert.Contains("\"Red Box \", Users!C3", flex.Cell("B3").FormulaA1);
        Assert.Contains("\"Blue Box \", Users!C3", flex.Cell("B4").FormulaA1);
        Assert.Contains("\"Blue Box \", Users!C6", flex.Cell("B5").FormulaA1);
        // Column C reads the Users street address in column E, the third entry of
        // UserSheetAmazonFlexDataLetters.
        Assert.Equal("Users!E6", flex.Cell("C5").FormulaA1);
        Assert.Equal("6/14/2024", flex.Cell("K5").GetString());
        // KbotUsers.json was written by the two-argument path.
        Assert.True(File.Exists("KbotUsers.json"));
    }

    [Fact]
    public void ChatbotClientsComeFromTheServiceAndBackFromTheSavedFile()
    {
        var fromApi = KbotUsers.GetFromApi();
        Assert.Equal(new[] { "Maria", "John", "Johnny", "Oscar" }, fromApi.Users.Select(u => u.fname));

        fromApi.saveUsersData("saved-kbot-users.json");
        var reopened = KbotUsers.openUsersData("saved-kbot-users.json");
        // Comparing the JSON text of both lists checks every serialized member, without needing
        // KbotUser to define equality.
        Assert.Equal(System.Text.Json.JsonSerializer.Serialize(fromApi.Users), System.Text.Json.JsonSerializer.Serialize(reopened.Users));
    }

    [Fact]
    public void ChatbotClientsFromASpreadsheetTakeEachFieldFromItsColumn()
    {
        // The first data row holds v1 to v19 in order, so any wrong column mapping shows up as a
        // mismatched value. The second row fills only column 2.
        string file = StandIns.Spreadsheet(Enumerable.Range(1, 19).Select(i => "v" + i).ToArray(), new[] { "", "Elm" });

        var users = new KbotUsers(file).Users;

        var u = users[0];
        Assert.Equal(Enumerable.Range(1, 19).Select(i => "v" + i),
            new[] { u.SDFuserid, u.StreetName, u.HouseAptNumber, u.AptUnitNumber, u.DeliveryInstructions, u.refrigerator, u.city, u.state, u.zip, u.email, u.fname, u.lname, u.phone, u.deliverytime, u.box, u.streetaddress, u.unittype, u.unitno, u.address });
        // Cells past the filled ones read as empty strings.
        Assert.Equal(("", "Elm", ""), (users[1].SDFuserid, users[1].StreetName, users[1].address));
    }

    [Fact]
    public void LeadReportLooksEachClientUpAndFlagsIt()
    {
        // Columns 17 and 18 hold semicolon-separated phone descriptions and numbers that line up
        // by position.
        string file = StandIns.Spreadsheet(new[] { "C-100", "", "", "", "Maria", "", "Lopez", "", "", "", "12 Oak St", "", "", "", "", "", "Main;Cell", "555-000-0000;5551230001", "" },
            new[] { "C-102", "", "", "", "Aisha", "", "Khan", "", "", "", "", "", "", "", "", "", "Home;Work", "555-000-0002;555-000-0003", "" });

        Assert.Equal(0, Program.Main(new[] { "oasis", file }));

        var sheet = Shown("Users");
        // The expected count is worked out from today's date, so it stays correct as time passes.
        string days = (DateTime.Now.Date - new DateTime(2024, 6, 14)).TotalDays.ToString();
        Assert.Equal(new[] { "Maria", "Lopez", "5551230001", "12 Oak St", "StaleLead", "June 14, 2024", days },
            new[] { "A2", "B2", "D2", "F2", "N2", "O2", "P2" }.Select(c => sheet.Cell(c).GetString()));
        // Neither number is mobile or main: the phone comes from the booking found by name.
        Assert.Equal(new[] { "Aisha", "5551230003", "StaleLead" }, new[] { "A3", "D3", "N3" }.Select(c => sheet.Cell(c).GetString()));
        // The last-booking lookups are saved into OasisUsers.json with the clients.
        Assert.Equal(new[] { "June 14, 2024", "June 14, 2024" }, OasisUsers.openUsersData("OasisUsers.json").Users.Select(u => u.LastAppointment));
    }

    [Fact]
    public void LeadReportFromSavedClientsMakesNoLookups()
    {
        var saved = new OasisUsers();
        saved.Users.Add(new OasisUser { FirstName = "Nora", LastName = "Quinn", Phone = "5554440009", Email = "", LastAppointment = "January 2, 2025" });
        saved.saveUsersData("saved-oasis-users.json");

        // A saved JSON file skips the lookups, so the saved LastAppointment reaches the sheet
        // unchanged.
        Assert.Equal(0, Program.Main(new[] { "oasis", "saved-oasis-users.json" }));

        var sheet = Shown("Users");
        Assert.Equal(new[] { "Nora", "StaleLead", "January 2, 2025" }, new[] { "A2", "N2", "O2" }.Select(c => sheet.Cell(c).GetString()));
    }

    static IXLWorksheet Shown(string sheet) { return StandIns.Shown(sheet); }
}
