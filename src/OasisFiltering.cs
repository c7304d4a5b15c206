/*
 * Turns case-system users into FilteredUser rows flagged by how far their last appointment lies
 * from today. It then writes them into a new, visible Excel workbook, on a sheet named Users. The
 * constructor runs processUsers first, then writes a header row followed by one row per user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvdeVik
{
    public partial class OasisFiltering
    {
        public OasisFiltering(OasisUsers Ousers, string filename)
        {
            List<FilteredUser> users = processUsers(Ousers.Users);
            var excel = new Microsoft.Office.Interop.Excel.Application();
            excel.Visible = true;

            excel.SheetsInNewWorkbook = 1;
            Microsoft.Office.Interop.Excel.Workbook workBook = excel.Workbooks.Add(Type.Missing);
            // Row 1 holds the headers, so data starts at row 2 and moves down one row per user.
            int row = 2; //We'll always have the first row be the headers
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)workBook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            xlWorkSheet.Name = "Users";
            writeExcelHeaders(xlWorkSheet);
            foreach (FilteredUser user in users)
            {
                writeExcelRow(xlWorkSheet, user, row);
                row++;
            }
            Console.WriteLine("{0} rows exported", users.Count);
        }
        public List<FilteredUser> processUsers(List<OasisUser>users)
        {
            List<FilteredUser> filteredUsers = new List<FilteredUser>();
            foreach(var user in users)
            {
                var fuser = new FilteredUser(user);
                //Find Flags
                if(fuser.lastAppointment.Length > 0)
                {
                    // DateTime.Parse throws if the stored text is not a date.
                    var lastAppointment = DateTime.Parse(fuser.lastAppointment);
                    // Today's date at midnight minus the parsed value, so a time of day can make
                    // the count fractional; negative means the appointment is ahead. The bands
                    // are: below -30 FutureLead, -30 up to 0 SoonLead, 0 up to 30 RecentLead, and
                    // 30 or more StaleLead. For example, 10 days ago gives 10 and RecentLead, and
                    // 45 days ahead gives -45 and FutureLead.
                    var daysBetween = (DateTime.Now.Date - lastAppointment).TotalDays;
                    fuser.DaysSinceLastAppointment = daysBetween.ToString();
                    if (daysBetween < 0)
                    {
                        if(daysBetween < -30d)
                        {
                            fuser.flags = "FutureLead";
                        }
                        else
                        {
                            fuser.flags = "SoonLead";
                        }
                    }
                    else if (daysBetween < 30d)
                    {
                        fuser.flags = "RecentLead";
                    }
                    else
                    {
                        fuser.flags = "StaleLead";
                    }
                }
                else
                {
                    // A user with no recorded appointment becomes a NewLead with an empty day
                    // count.
                    fuser.flags = "NewLead";
                    fuser.DaysSinceLastAppointment = "";
                }
                filteredUsers.Add(fuser);
            }
            return filteredUsers;
        }
    }
}
