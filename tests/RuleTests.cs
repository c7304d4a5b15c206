/*
 * Tests single rules directly: field matching, picking the chatbot client for a booking, merging a
 * delivery row, choosing a phone number, the order of last-booking lookups, the nearest booking,
 * the lead flag boundaries, and the error when the chatbot service refuses the token.
 */
using System.Runtime.CompilerServices;
using Xunit;

namespace EvdeVik.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Address and contact details are fixed, so each test varies only the names, phone, box and
    /// instructions.
    /// </summary>
    static KbotUser Client(string fname, string lname, string phone, string box = "", string instructions = "")
    {
        return new KbotUser
        {
            SDFuserid = "SDF-9", fname = fname, lname = lname, phone = phone, email = "client@example.org", caseid = "", address = "",
            streetaddress = "", HouseAptNumber = "12", StreetName = "Oak St", AptUnitNumber = "", unittype = "", unitno = "",
            city = "Springfield", state = "IL", zip = "62701", box = box, DeliveryInstructions = instructions
        };
    }
    static Appointment Booking(string firstName, string lastName, string phone, string notes)
    {
        return new Appointment { firstName = firstName, lastName = lastName, phone = phone, email = "", notes = notes, date = "June 14, 2024", time = "9:00am", endTime = "11:00am", calendar = "DoorDash Delivery" };
    }
    /// <summary>
    /// This is the same "June 14, 2024" form used for appointment dates and LastAppointment.
    /// </summary>
    static string Day(int fromToday) { return DateTime.Today.AddDays(fromToday).ToString("MMMM d, yyyy"); }

    [Fact]
    public void FieldsMatchIgnoringCaseAndNeverWhenEmpty()
    {
        Assert.True(UsersGeneric.fieldsContain("Smith", "smithson"));
        Assert.True(UsersGeneric.fieldsContain("SMITHSON", "smith"));
        Assert.False(UsersGeneric.fieldsContain("Smith", "Jones"));
        // An empty field never matches, not even another empty one. That keeps blank names from
        // matching every client.
        Assert.False(UsersGeneric.fieldsContain("", "Smith"));
        Assert.False(UsersGeneric.fieldsContain("", ""));
        Assert.True(UsersGeneric.fieldsEqual("Smith", "SMITH"));
        Assert.False(UsersGeneric.fieldsEqual("Smith", "Smithson"));
        Assert.False(UsersGeneric.fieldsEqual("", ""));
    }

    [Fact]
    public void ChatbotClientsMatchABookingByBothNamesOrByPhone()
    {
        var clients = new KbotUsers();
        clients.Users.AddRange(new[] { Client("John", "Smith", "5559990001"), Client("Johnny", "Smithers", "5559990002"), Client("Jane", "Doe", "5551230002"), Client("John", "Doe", ""), Client("Oscar", "Diaz", "") });

        // John Smith matches on both names, Johnny Smithers matches because each name contains the
        // booking's, and Jane Doe matches by phone. John Doe has a different last name and no
        // phone, and Oscar matches nothing, so both are left out. Input order is kept.
        var matches = clients.getNameAndPhoneMatchingUsers(Booking("John", "Smith", "5551230002", ""));

        Assert.Equal(new[] { "Smith", "Smithers", "Doe" }, matches.Select(u => u.lname));
        Assert.Equal("5551230002", matches[2].phone);
    }

    [Fact]
    public void DeliveryRowMergesTheSureChatbotMatch()
    {
        var blank = new DeliveryUser(Booking("Mary", "Lopez", "", ""));
        blank.AddUser(Client("Maria", "Lopez", "5551230001", "", "Gate code 12"), true);
        // The sure match replaces the booking's name and contacts with the client's. The street is
        // built from the house number and street name, an empty box means "Both Boxes", and
        // Message keeps the booking's name when it differs.
        Assert.Equal(("BOTH", "Maria", "5551230001", "client@example.org", "12 Oak St"), (blank.Source, blank.fname, blank.phone, blank.email, blank.streetaddress));
        Assert.Equal(("Gate code 12", "Both Boxes", "Appointment Name: Mary Lopez"), (blank.DeliveryInstructions, blank.getBoxType(), blank.Message));

        var withNotes = new DeliveryUser(Booking("Maria", "Lopez", "", "Freezer box only"));
        withNotes.AddUser(Client("Maria", "Lopez", "", "Shelf Stable", "Gate code 12"), true);
        // Booking notes come after the client's instructions, joined by " | ". "Freezer box only"
        // decides the box even though the client chose Shelf Stable.
        Assert.Equal(("Gate code 12 | Freezer box only", "Refrigerator/Freezer Box"), (withNotes.DeliveryInstructions, withNotes.getBoxType()));
        Assert.Null(withNotes.Message);

        var candidate = new DeliveryUser(Booking("Maria", "Lopez", "", "Freezer box only"));
        candidate.AddUser(Client("Maria", "Lopez", "5551230001"));
        // Without the second argument the client is only listed as a candidate, and the row stays
        // a booking-only row.
        Assert.Equal(("ACUITY", false, 1), (candidate.Source, candidate.SingleUserPhoneMatch, candidate.Users.Count));

        // A date written with dashes still counts the month's bookings.
        var dashed = Booking("Maria", "Lopez", "5551230001", "");
        dashed.date = "2024-06-14";
        // The month lookup finds three bookings for this phone in June 2024.
        Assert.Equal(3, new DeliveryUser(dashed).NumberOfAppointments);
    }

    [Fact]
    public void ClientPhoneIsTheFirstMobileThenMainThenTheOnlyOneWithoutDashes()
    {
        string Chosen(string descriptions, string numbers)
        {
            var client = new OasisUser { PhoneDesc = descriptions.Split(";").ToList(), PhoneNumbers = numbers.Split(";").ToList() };
            client.determineCorrectPhoneNumber();
            return client.Phone;
        }
        // A mobile number wins even when Main comes first. Main is used when there is no mobile,
        // and a single number of any type is used with its dashes removed.
        Assert.Equal("5551230001", Chosen("Main;Home;Mobile Phone;Cell", "5550000000;5550000001;5551230001;5551230002"));
        Assert.Equal("5550000001", Chosen("Work;Main", "5550000000;5550000001"));
        Assert.Equal("5551234567", Chosen("Work", "555-123-4567"));
    }

    [Fact]
    public void LastBookingIsLookedUpByPhoneThenOnePlusPhoneThenNameThenEmail()
    {
        OasisUser Looked(string first, string last, string phone, string email)
        {
            var client = new OasisUser { FirstName = first, LastName = last, Phone = phone, Email = email };
            client.determineLastAppointment();
            return client;
        }
        Assert.Equal("June 20, 2024", Looked("Omar", "Other", "5557770001", "").LastAppointment);
        // The phone finds nothing here, so the booking is found by name.
        Assert.Equal("June 14, 2024", Looked("Aisha", "Khan", "5550000000", "").LastAppointment);
        var byEmail = Looked("Mia", "L", "", "maria.lopez@example.org");
        // A booking found by email also supplies the client's phone.
        Assert.Equal(("June 14, 2024", "5551230001"), (byEmail.LastAppointment, byEmail.Phone));
        Assert.Equal("", Looked("Nobody", "Here", "5550000001", "").LastAppointment);
    }

    [Fact]
    public void NearestBookingIsTheClosestBeforeOrAfterToday()
    {
        // Three days ahead is nearer than five days back, so the future booking is chosen.
        var dates = new[] { Day(-5), Day(-10), Day(3), Day(8) }.Select(d => new Appointment { date = d }).ToList();

        Assert.Equal(Day(3), new OasisUser().findNearestAppointment(dates).date);
    }

    [Fact]
    public void LeadFlagsChangeAtThirtyDaysEitherSide()
    {
        var clients = new[] { Day(31), Day(30), Day(0), Day(-29), Day(-30), "" }.Select(d => new OasisUser { LastAppointment = d }).ToList();

        var flagged = new OasisFiltering(new OasisUsers(), "flags.xlsx").processUsers(clients);

        // Thirty days ahead is still SoonLead and twenty-nine back is RecentLead. Thirty back
        // becomes StaleLead, and an empty date gives NewLead with no day count. Future dates give
        // negative counts.
        Assert.Equal(new[] { "FutureLead", "SoonLead", "RecentLead", "RecentLead", "StaleLead", "NewLead" }, flagged.Select(u => u.flags));
        Assert.Equal(new[] { "-31", "-30", "0", "29", "30", "" }, flagged.Select(u => u.DaysSinceLastAppointment));
    }

    [Fact]
    public void ChatbotServiceRefusingTheTokenEndsWithTheKBotError()
    {
        // KBotAPI's static setup runs before KBOT_TOKEN changes. The service reads the variable on
        // every request, so it now expects a different token.
        RuntimeHelpers.RunClassConstructor(typeof(KBotAPI).TypeHandle);
        Environment.SetEnvironmentVariable("KBOT_TOKEN", "another-token");
        try
        {
            // GetFromApi blocks on its task, so the error arrives wrapped in an
            // AggregateException.
            var error = Assert.Throws<AggregateException>(() => KbotUsers.GetFromApi());
            Assert.Equal("KBot API Error: Unauthorized", error.InnerException.Message);
        }
        finally { Environment.SetEnvironmentVariable("KBOT_TOKEN", "test-token"); }
    }
}
