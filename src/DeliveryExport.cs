/*
 * Builds an Excel workbook of delivery rows by matching appointments against Kbot user records.
 * The constructor calls GetDeliveryUsers to pair each appointment with the Kbot users found by
 * name and phone, then opens a visible Excel instance with AmazonFlex, DoorDash and Users sheets.
 * Each DeliveryUser takes one Users row, and its DoorDash or AmazonFlex rows hold formulas that
 * point back at that Users row. For that reason the three row counters must advance in a fixed
 * order. The static getDeliveryUsers builds a flatter list in which every matched Kbot user
 * becomes its own DeliveryUser.
 */
namespace EvdeVik;
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;

/// <summary>
/// Holds one appointment's fields, mostly as strings; ToString gives the one-line summary printed
/// when an appointment has no recognised delivery type.
/// </summary>
public class Appointment
{
    //Useful AcuitySchdeling Fields
    public int id { get; set; }
    public string? firstName { get; set; }
    public string? lastName { get; set; }
    public string? phone { get; set; }
    public string? email { get; set; }
    public string? date { get; set; }
    public string? time { get; set; }
    public string? endTime { get; set; }
    public string? dateCreated { get; set; }

    //important
    public string? datetimeCreated { get; set; }
    public string? datetime { get; set; }
    public string? price { get; set; }
    public string? priceSold { get; set; }
    public string? paid { get; set; }
    public string? amountPaid { get; set; }
    public string? type { get; set; }
    public int appointmentTypeID { get; set; }
    public int? classID { get; set; }
    public IList<int>? addonIDs { get; set; }
    public string? category { get; set; }
    public string? duration { get; set; }
    public string? calendar { get; set; }
    public int calendarID { get; set; }
    public string? certificate { get; set; }
    public string? confirmationPage { get; set; }
    public string? confirmationPagePaymentLink { get; set; }
    public string? location { get; set; }
    public string? notes { get; set; }
    public string? timezone { get; set; }
    public string? calendarTimezone { get; set; }
    public bool canceled { get; set; }
    public bool canClientCancel { get; set; }
    public bool canClientReschedule { get; set; }
    public string? labels { get; set; }
    public string? formsText { get; set; }
    public int subCalendarID { get; set; }
    public override string ToString()
    {
        return string.Format("ACUITY: {0} {1}, ({2},{3}) on {4}", this.firstName, this.lastName, this.phone,this.email,this.date);
    }
}

public partial class DeliveryExport
{
    /// <summary>
    /// These are null until MakeExcelWorkbook runs, and every write method depends on them being
    /// set.
    /// </summary>
    Excel.Application ExcelApp;
    Excel.Workbook DeliveryWorkbook;
    Excel.Worksheet UserSheet;
    Excel.Worksheet DoorDashSheet;
    Excel.Worksheet AmazonFlexSheet;
    public List<DeliveryUser> DeliveryUsers { get; set; }
    /// <summary>
    /// Users and DoorDash data start at row 2, below the header row; AmazonFlex starts at row 3
    /// because row 2 holds column descriptions.
    /// </summary>
    int UsersCurrentRow = 2;
    int DoorDashCurrentRow = 2;
    int AmazonFlexCurrentRow = 3;
    /// <summary>
    /// All work happens during construction; export errors are caught and printed, but errors from
    /// GetDeliveryUsers propagate to the caller.
    /// </summary>
    public DeliveryExport(KbotUsers kbotUsers, AcuityUsers acuityUsers, string filename) {
        this.DeliveryUsers = GetDeliveryUsers(kbotUsers, acuityUsers);
        this.MakeDeliveryExport(filename);
    }
    void MakeDeliveryExport(string filename) {
        // Any exception stops the export where it occurs, leaving the Excel window open with the
        // rows written so far.
        try {
            MakeExcelWorkbook();
            writeDeliveryUsers();
        }
        catch(Exception ex) {
            Console.WriteLine("Exception In MakeDeliveryExport: {0}", ex.Message);
        }
    }
    void MakeExcelWorkbook()
    {
        ExcelApp = new Excel.Application(); // this is our excel app
        ExcelApp.Visible = true;
        // Makes the new workbook start with exactly one sheet, which becomes the placeholder
        // deleted below.
        ExcelApp.SheetsInNewWorkbook = 1;
        // create an excel book
        DeliveryWorkbook = ExcelApp.Workbooks.Add(System.Reflection.Missing.Value);
        // keep the default sheet until the others exist, then delete it
        Excel.Worksheet defaultSheet = (Excel.Worksheet)DeliveryWorkbook.Worksheets[1];
        // An argument-less Worksheets.Add inserts before the active sheet and activates the new
        // one, so creating AmazonFlex, then DoorDash, then Users leaves the tabs ordered Users,
        // DoorDash, AmazonFlex.
        AmazonFlexSheet = createAmazonFlexSheet();
        DoorDashSheet = createDoorDashSheet();
        UserSheet = createUsersSheet();
        defaultSheet.Delete();
    }

    /// <summary>
    /// Produces exactly one DeliveryUser per appointment, attaching every candidate Kbot user to
    /// it, and prints match counts. Here a single candidate counts as an exact match even when its
    /// phone differs.
    /// </summary>
    public static List<DeliveryUser> GetDeliveryUsers(KbotUsers kbotUsers, AcuityUsers acuityUsers) {
        int exactMatches = 0;
        int multipleMatches = 0;
        int noMatches = 0;
        int apptsProcessed = 0;
        List<DeliveryUser> deliveryUsers = new List<DeliveryUser>();
        foreach(Appointment appt in acuityUsers.Appointments)
        {
            DeliveryUser du = new DeliveryUser(appt);
            //users can be entered with just a first and last name
            //instead of checking for a perfect name, just get a list of names that contain both the first and last names
            //doubt this comes up, but this is better than missing orders
            List<KbotUser> nameAndPhoneMatches = kbotUsers.getNameAndPhoneMatchingUsers(appt);
            // With no candidates the DeliveryUser carries only the appointment data.
            if(nameAndPhoneMatches.Count <= 0) {
                noMatches++;
            }
            else if(nameAndPhoneMatches.Count == 1) {
                exactMatches++;
                // Phones match if either contains the other, e.g. "5551234567" contains "1234567".
                // An empty phone on either side also matches because Contains("") is true, and a
                // null appt.phone throws. The true flag is the only difference between the two
                // branches.
                if(appt.phone.Contains(nameAndPhoneMatches[0].phone)||nameAndPhoneMatches[0].phone.Contains(appt.phone)) {
                    du.AddUser(nameAndPhoneMatches[0], true);
                }
                else {
                    du.AddUser(nameAndPhoneMatches[0]);
                }
            }
            else if(nameAndPhoneMatches.Count > 1) {
                multipleMatches++;
                foreach(KbotUser k in nameAndPhoneMatches) {
                    du.AddUser(k);
                }
            }
            deliveryUsers.Add(du);
            // Moving the cursor back to column 0 of the same line lets the next progress message
            // overwrite this one; the "\r\n" after the loop ends that line.
            Console.Write("Processed {0}/{1} Appointments", ++apptsProcessed, acuityUsers.Appointments.Count);
            int currline = Console.GetCursorPosition().Top;
            Console.SetCursorPosition(0,currline);
        }
        Console.Write("\r\n");
        Console.WriteLine(" 1 Match  : "+exactMatches.ToString());
        Console.WriteLine(">1 Matches: "+multipleMatches.ToString());
        Console.WriteLine(" 0 Matches: "+noMatches.ToString());
        return deliveryUsers;
    }
    /// <summary>
    /// The header row is always row 1, which is why the data counters start at row 2 or later.
    /// </summary>
    static void writeExcelHeaders(Excel.Worksheet sheet, string[] headers, string[] letters) {
        writeExcelRow(sheet, 1, headers, letters);
        sheet.Columns.AutoFit();
        sheet.Rows.AutoFit();
    }
    static Excel.Worksheet createExcelSheet(Excel.Workbook book, string name, string[] headers, string[] letters) {
        Excel.Worksheet sheet = book.Worksheets.Add();
        sheet.Name = name;
        writeExcelHeaders(sheet, headers,letters);
        return sheet;
    }
    Excel.Worksheet createUsersSheet() {
        return createExcelSheet(DeliveryWorkbook, "Users", DeliveryExportFields.UsersSheetHeaders, DeliveryExportFields.UsersSheetLetters);
    }
    Excel.Worksheet createDoorDashSheetV1() {
        return createExcelSheet(DeliveryWorkbook, "DoorDash", DeliveryExportFields.DoorDashHeadersV1, DeliveryExportFields.DoorDashUserLettersV1);
    }
    Excel.Worksheet createDoorDashSheet() {
        return createExcelSheet(DeliveryWorkbook, "DoorDash", DeliveryExportFields.DoorDashHeaders, DeliveryExportFields.DoorDashUserLetters);
    }
    /// <summary>
    /// Row 1 holds headers, row 2 holds descriptions, and rows 3 to 102 are prefilled. Headers are
    /// then coloured, and formatting is applied across columns A to U.
    /// </summary>
    Excel.Worksheet createAmazonFlexSheet() {
        Excel.Worksheet sheet = createExcelSheet(DeliveryWorkbook, "AmazonFlex", DeliveryExportFields.AmazonFlexHeaders, DeliveryExportFields.AmazonFlexLetters);
        writeExcelRow(sheet, 2, DeliveryExportFields.AmazonFlexDescriptions, DeliveryExportFields.AmazonFlexLetters);
        // With startRow 3 and numRows 100, rows 3 through 102 are prefilled; writeAmazonFlexUser
        // later writes over them from row 3 down.
        prefillSheetData(sheet, 3, 100, DeliveryExportFields.AmazonFlexPrefill, DeliveryExportFields.AmazonFlexLetters);
        setRowColors(sheet, 1, DeliveryExportFields.AmazonFlexHeaderColors, DeliveryExportFields.AmazonFlexLetters);
        Excel.Range row1 = sheet.Range["A1:U1"];
        row1.RowHeight = 75;
        row1.ColumnWidth = 21.25;
        row1.Font.Bold = true;
        row1.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
        row1.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
        Excel.Range row2 = sheet.Range["A2:U2"];
        row2.RowHeight = 120;
        row2.ColumnWidth = 21.25;
        row2.WrapText = true;
        row2.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
        row2.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
        return sheet;
    }
    /// <summary>
    /// colors[i] is applied to the cell in column letters[i], so colors must have at least as many
    /// entries as letters or an IndexOutOfRangeException is thrown.
    /// </summary>
    void setRowColors(Excel.Worksheet sheet, int row, Color[] colors, string[] letters) {
        for(int i = 0; i < letters.Length; i++) {
            sheet.Range[letters[i]+row.ToString()].Font.Color = colors[i];
        }
        return;
    }
    void prefillSheetData(Excel.Worksheet sheet, int startRow, int numRows, string[] rangeValues, string[] rangeLetters) {
        for(int i = startRow; i < numRows+startRow; i++) {
            writeExcelRow(sheet, i, rangeValues, rangeLetters);
        }
        return;
    }
    /// <summary>
    /// AutoFit runs once after every row is written, not once per row.
    /// </summary>
    void writeDeliveryUsers() {
        foreach(DeliveryUser du in DeliveryUsers) {
            writeDeliveryUser(du);
        }
        UserSheet.Columns.AutoFit(); UserSheet.Rows.AutoFit();
        DoorDashSheet.Columns.AutoFit(); DoorDashSheet.Rows.AutoFit();
        AmazonFlexSheet.Columns.AutoFit(); AmazonFlexSheet.Rows.AutoFit();

        Console.WriteLine("{0} users exported", DeliveryUsers.Count);
        return;
    }

    /// <summary>
    /// The DoorDash and AmazonFlex formulas reference UsersCurrentRow, so they must be written
    /// before the increment. Matched Kbot rows then fill the rows directly after. DoorDash is
    /// tested first, so a type containing both words goes to DoorDash. The tests are
    /// case-sensitive.
    /// </summary>
    void writeDeliveryUser(DeliveryUser du) {
        writeUser(du);
        if(du.deliveryType.Contains("DoorDash")) {
            writeDoorDashUser(du);
        }
        else if(du.deliveryType.Contains("Amazon Flex")) {
            writeAmazonFlexUser(du);
        }
        else {
            Console.WriteLine("Found Appointment missing delivery type: {0}", du.Appointment.ToString());
        }
        UsersCurrentRow++;
        writeMatchedUsers(du);
    }
    void writeUser(DeliveryUser du) {
        var rangeValues = new[] { du.SDFuserid, du.Source, du.fname, du.lname, du.streetaddress, du.AptUnitNumber, du.city, du.state, du.zip,  du.phone, du.email, du.DeliveryInstructions, du.deliverytime, du.getBoxType(), du.NumberOfAppointments.ToString(),  du.deliveryType, du.Message };
        // Candidates without a confirmed single phone match give "green", no candidates give
        // "blue", and a confirmed single match gives "".
        string color = du.Users.Count > 0 && !du.SingleUserPhoneMatch ? "green" : du.Users.Count == 0 ? "blue" : "";
        writeExcelRow(UserSheet, UsersCurrentRow, rangeValues, DeliveryExportFields.UsersSheetLetters, color);
    }
    void writeDoorDashUser(DeliveryUser du) {
        var letters = DeliveryExportFields.DoorDashUserLetters;
        // Each of the 11 cells becomes a reference into the Users sheet; for a letter F and Users
        // row 5 it would be "=Users!F5". Cell 1 is then replaced by the box formula built for the
        // same Users row.
        var vals = new string[]{"", "", "", "", "", "", "", "", "", "", ""};
        for(int i = 0; i < vals.Length; i++) {vals[i] = String.Format("=Users!{0}{1}", DeliveryExportFields.UserSheetDoorDashDataLetters[i], UsersCurrentRow);}
        vals[1] = String.Format(DeliveryExportFields.DoorDashBoxFormula, DeliveryExportFields.UserSheetDoorDashDataLetters[1], UsersCurrentRow);
        writeExcelRow(DoorDashSheet, DoorDashCurrentRow++, vals, letters);
    }
    /// <summary>
    /// When the box type contains "both boxes", the same row of formulas is written twice, one row
    /// per box.
    /// </summary>
    void writeDoorDashUserV1(DeliveryUser du) {
        var letters = DeliveryExportFields.DoorDashUserLettersV1;
        var vals = new string[]{"", "", "", "", "", "", "", "", "", "", ""};
        for(int i = 0; i < vals.Length; i++) {vals[i] = String.Format("=Users!{0}{1}", DeliveryExportFields.UserSheetDoorDashDataLettersV1[i], UsersCurrentRow);}
        writeExcelRow(DoorDashSheet, DoorDashCurrentRow++, vals, letters);
        if(du.getBoxType().ToLower().Trim().Contains("both boxes")) {
            writeExcelRow(DoorDashSheet, DoorDashCurrentRow++, vals, letters);
        }
    }

    void writeAmazonFlexUser(DeliveryUser du) {
        var letters = DeliveryExportFields.AmazonFlexUserLetters;
        // Cells 2 to 9 reference Users columns, cell 10 holds the delivery date, and cells 0 and 1
        // hold the label and box name set for each box below.
        var vals = new string[]{"", "", "", "", "", "", "", "", "", "", ""};
        // Only the text before the first " - " is parsed, e.g. "6/14/2024 9:00am - 11:00am" gives
        // "6/14/2024 9:00am". DateTime.Parse throws if the time is empty or unparseable, and the
        // exception reaches the catch in MakeDeliveryExport, so no further users are written.
        string startTime = du.deliverytime.Split(" - ")[0];
        DateTime sd = DateTime.Parse(startTime);
        for(int i = 2; i < vals.Length-1; i++) {vals[i] = String.Format("=Users!{0}{1}", DeliveryExportFields.UserSheetAmazonFlexDataLetters[i], UsersCurrentRow);}
        vals[10] = sd.ToString("M/d/yyyy");
        bool both = false;
        if(du.getBoxType().ToLower().Trim().Contains("both boxes")) {both = true;}
        // A box type containing none of "both boxes", "shelf" or "freezer" writes no AmazonFlex
        // row, though the Users row still exists.
        if(both || du.getBoxType().ToLower().Trim().Contains("shelf")) { 
            // The label is the sheet row minus 2: row 3 gives 1, padded to "01", and appended to
            // the start date as MMddyyyy-01. Labels follow sheet rows, so they keep counting
            // across dates, and from 100 they have three digits.
            int labelNumber = AmazonFlexCurrentRow - 2;
            string labelNumberText = labelNumber < 10 ? "0"+labelNumber.ToString() : labelNumber.ToString();
            vals[0] = string.Format("{0}-{1}", sd.ToString("MMddyyyy"), labelNumberText);
            // Builds a name such as "Red Box " followed by Users columns C and D of this user's
            // row. For both boxes, the red row and then the blue row get consecutive labels, with
            // only cells 0 and 1 overwritten between them.
            vals[1] = string.Format("=CONCAT(\"{0} Box \", Users!C{1}, \" \", Users!D{1})", "Red", UsersCurrentRow);
            writeExcelRow(AmazonFlexSheet, AmazonFlexCurrentRow++, vals, letters);
        }
        if(both || du.getBoxType().ToLower().Trim().Contains("freezer")) { 
            int labelNumber = AmazonFlexCurrentRow - 2;
            string labelNumberText = labelNumber < 10 ? "0"+labelNumber.ToString() : labelNumber.ToString();
            vals[0] = string.Format("{0}-{1}", sd.ToString("MMddyyyy"), labelNumberText);
            vals[1] = string.Format("=CONCAT(\"{0} Box \", Users!C{1}, \" \", Users!D{1})", "Blue", UsersCurrentRow);
            writeExcelRow(AmazonFlexSheet, AmazonFlexCurrentRow++, vals, letters);
        }
    }
    /// <summary>
    /// Nothing extra is written for a confirmed single match or for no candidates. Otherwise each
    /// candidate gets its own orange Users row tagged "KBOT", with "#" in the count column.
    /// </summary>
    void writeMatchedUsers(DeliveryUser du) {
        if(du.SingleUserPhoneMatch || du.Users.Count == 0) {
            return;
        }
        // Always "orange" at this point, because the confirmed case has already returned above.
        string color = !du.SingleUserPhoneMatch ? "orange" : "";
        foreach(KbotUser ku in du.Users) {
            var letters = DeliveryExportFields.UsersSheetLetters;
            var rangeValues = new[] {ku.SDFuserid, "KBOT", ku.fname, ku.lname, ku.getStreetAddress(), ku.getAptUnitNumber(), ku.city, ku.state, ku.zip, ku.phone, ku.email, ku.DeliveryInstructions, "", ku.box, "#", "", ""};
            writeExcelRow(UserSheet, UsersCurrentRow++, rangeValues, letters, color);
        }
    }
    /// <summary>
    /// Unlike GetDeliveryUsers, each candidate becomes a separate green DeliveryUser listed after
    /// an orange appointment entry. Only a phone-confirmed single match merges into one entry, and
    /// only that case counts as exact.
    /// </summary>
    public static List<DeliveryUser> getDeliveryUsers(KbotUsers kbotUsers, AcuityUsers acuityUsers)
    {
        int exactMatches = 0;
        int multipleMatches = 0;
        int noMatches = 0;
        int apptsProcessed = 0;
        List<DeliveryUser> deliveryUsers = new List<DeliveryUser>();
        foreach(Appointment appt in acuityUsers.Appointments)
        {
            //users can be entered with just a first and last name
            //instead of checking for a perfect name, just get a list of names that contain both the first and last names
            //doubt this comes up, but this is better than missing orders
            string deliveryTime = string.Format("{0} {1} - {2}", appt.date, appt.time, appt.endTime);
            List<KbotUser> nameAndPhoneMatches = kbotUsers.getNameAndPhoneMatchingUsers(appt);
            if(nameAndPhoneMatches.Count <= 0) {
                noMatches++;
                deliveryUsers.Add(new DeliveryUser(appt));
            }
            else if(nameAndPhoneMatches.Count == 1) {
                // The same containment test as in GetDeliveryUsers, so empty phones count as a
                // match and a null appt.phone throws.
                if(appt.phone.Contains(nameAndPhoneMatches[0].phone)||nameAndPhoneMatches[0].phone.Contains(appt.phone)) {
                    exactMatches++;
                    deliveryUsers.Add(new DeliveryUser(appt, nameAndPhoneMatches[0], ""));
                }
                else {
                    deliveryUsers.Add(new DeliveryUser(appt, "orange"));
                    deliveryUsers.Add(new DeliveryUser(nameAndPhoneMatches[0], deliveryTime, "green"));
                }
            }
            else if(nameAndPhoneMatches.Count > 1) {
                multipleMatches++;
                deliveryUsers.Add(new DeliveryUser(appt, "orange"));
                foreach(KbotUser k in nameAndPhoneMatches) {
                    deliveryUsers.Add(new DeliveryUser(k, deliveryTime, "green"));
                }
            }
            Console.Write("Processed {0}/{1} Appointments", ++apptsProcessed, acuityUsers.Appointments.Count);
            int currline = Console.GetCursorPosition().Top;
            Console.SetCursorPosition(0,currline);
        }
        Console.Write("\r\n");
        Console.WriteLine("Exact Matches: "+exactMatches.ToString());
        Console.WriteLine("Multiple Matches: "+multipleMatches.ToString());
        Console.WriteLine("No Matches: "+noMatches.ToString());
        return deliveryUsers;
    }
}
