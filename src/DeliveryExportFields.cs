namespace EvdeVik;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;

/// <summary>
/// Column layout of the courier workbook. Each headers array lines up with its letters array; the
/// UserSheet...DataLetters arrays name, for each courier column, the Users column it reads.
/// </summary>
public static class DeliveryExportFields
{
    // Same order as the values writeUser writes, so C and D are the first and last name.
    public static string[] UsersSheetHeaders = {"SDF User Id", "Source", "First Name", "Last Name", "Street Address", "Apt/Unit", "City", "State", "Zip", "Phone", "Email", "Delivery Instructions", "Delivery Time", "Box", "Appointments This Month", "Delivery Type", "Message"};
    public static string[] UsersSheetLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q"};

    public static string[] DoorDashHeaders = {"Delivery Time", "Number of Boxes", "First Name", "Last Name", "Street Address", "Apt/Unit", "City", "State", "Zip", "Phone", "Delivery Instructions"};
    public static string[] DoorDashUserLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K"};
    // Entry 1 is the box column, which DoorDashBoxFormula turns into a number of boxes.
    public static string[] UserSheetDoorDashDataLetters = {"M", "N", "C", "D", "E", "F", "G", "H", "I", "J", "L"};
    public static string DoorDashBoxFormula = "=IF(Users!{0}{1}=\"Both Boxes\",2,1)";
    // V1 wrote the box name as a plain reference and a second row for both boxes.
    public static string[] DoorDashHeadersV1 = {"Delivery Time", "Box", "First Name", "Last Name", "Street Address", "Apt/Unit", "City", "State", "Zip", "Phone", "Delivery Instructions"};
    public static string[] DoorDashUserLettersV1 = DoorDashUserLetters;
    public static string[] UserSheetDoorDashDataLettersV1 = UserSheetDoorDashDataLetters;

    public static string[] AmazonFlexHeaders = {"Package Label", "Package Name", "Street Address", "Apt/Unit", "City", "State", "Zip", "Phone", "Email", "Delivery Instructions", "Delivery Date", "Country", "Package Type", "Signature Required"};
    public static string[] AmazonFlexLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N"};
    public static string[] AmazonFlexDescriptions = {"Required. Delivery date and package number, MMddyyyy-NN", "Required. Box colour and recipient name", "Required. Street and house number", "Optional. Apartment or unit", "Required", "Required. Two-letter code", "Required. Five digits", "Required. Recipient's phone", "Optional", "Optional. Shown to the driver", "Required. M/d/yyyy", "Required", "Required", "Required. Yes or No"};
    public static string[] AmazonFlexPrefill = {"", "", "", "", "", "", "", "", "", "", "", "US", "Box", "No"};
    public static Color[] AmazonFlexHeaderColors = {Color.Red, Color.Red, Color.Red, Color.Black, Color.Red, Color.Red, Color.Red, Color.Red, Color.Black, Color.Black, Color.Red, Color.Red, Color.Red, Color.Red};
    // Label, box name, eight Users references, delivery date.
    public static string[] AmazonFlexUserLetters = {"A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K"};
    // Entries 2 to 9 are read; 0 and 1 are written as the label and the box name.
    public static string[] UserSheetAmazonFlexDataLetters = {"", "", "E", "F", "G", "H", "I", "J", "K", "L"};
}

public partial class DeliveryExport
{
    /// <summary>
    /// Writes values[i] into cell letters[i]+row; a null value leaves the cell empty. A colour name
    /// ("green", "blue", "orange") colours the row's text as setRowColors does.
    /// </summary>
    internal static void writeExcelRow(Excel.Worksheet sheet, int row, string[] values, string[] letters, string color = "") {
        for(int i = 0; i < values.Length; i++) {
            Excel.Range cell = sheet.Range[letters[i]+row.ToString()];
            cell.Value2 = values[i];
            if(color.Length > 0) { cell.Font.Color = Color.FromName(color); }
        }
    }
}
