/*
 * Writes the lead report's Users sheet: the headers go in row 1, then each FilteredUser fills one
 * row. Both go through DeliveryExport.writeExcelRow, using the shared Letters array.
 */
using Microsoft.Office.Interop.Excel;

namespace EvdeVik
{
    /// <summary>
    /// The Users sheet of the lead report: one column for each FilteredUser field that is filled.
    /// </summary>
    public partial class OasisFiltering
    {
        static string[] Headers = { "First Name", "Last Name", "Suffix", "Phone", "Email", "Street Address", "Apt/Unit", "City", "State", "Zip", "County", "Age", "Date of Birth", "Flags", "Last Appointment", "Days Since Last Appointment" };
        /// <summary>
        /// Headers, Letters and the values array built in writeExcelRow must keep the same length
        /// and order. writeExcelRow loops over the values and indexes the letters by position, so a
        /// value without a letter throws IndexOutOfRangeException.
        /// </summary>
        static string[] Letters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P" };

        void writeExcelHeaders(Worksheet sheet)
        {
            DeliveryExport.writeExcelRow(sheet, 1, Headers, Letters);
        }
        void writeExcelRow(Worksheet sheet, FilteredUser user, int row)
        {
            // The order follows Headers, so flags land in column N, lastAppointment in column O
            // and DaysSinceLastAppointment in column P.
            var values = new[] { user.fname, user.lname, user.suffix, user.phone, user.email, user.streetaddress, user.AptUnitNumber, user.city, user.state, user.zip, user.county, user.age, user.dob, user.flags, user.lastAppointment, user.DaysSinceLastAppointment };
            DeliveryExport.writeExcelRow(sheet, row, values, Letters);
        }
    }
}
