/*
 * Loads case-system client records either from a spreadsheet, where setUserField maps each
 * numbered column to a property, or from a JSON cache. It can also fetch each client's further
 * data one by one, with console progress. FilteredUser copies one client's contact and appointment
 * fields for export, and processUsers in OasisFiltering then fills its flags and
 * DaysSinceLastAppointment. Phone descriptions and numbers arrive as ";"-separated text and are
 * kept as lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace EvdeVik
{
    public class FilteredUser
    {
        /// <summary>
        /// Copies only the single-valued fields, and phone comes from Phone rather than the
        /// PhoneNumbers list. StreetName, address, flags and DaysSinceLastAppointment are left
        /// unset here.
        /// </summary>
        public FilteredUser(OasisUser user)
        {
            this.fname = user.FirstName;
            this.lname = user.LastName;
            this.suffix = user.Suffix;
            this.phone = user.Phone;
            this.email = user.Email;
            this.streetaddress = user.StreetAddress;
            this.AptUnitNumber = user.ApartmentNumber;
            this.city = user.City;
            this.state = user.State;
            this.zip = user.Zip;
            this.county = user.County;
            this.age = user.Age;
            this.dob = user.DateOfBirth;
            this.lastAppointment = user.LastAppointment;
        }

        public string fname { get; set; }
        public string lname { get; set; }
        public string suffix { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string flags { get; set; }
        public string streetaddress { get; set; }
        public string AptUnitNumber { get; set; }
        public string StreetName { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string county { get; set; }
        public string age { get; set; }
        public string dob { get; set; }
        public string DaysSinceLastAppointment { get; set; }
        public string lastAppointment { get; set; }
    }
    public class OasisUsers : UsersGeneric
    {
        /// <summary>
        /// Replaced wholesale by readUsersFile and openUsersData.
        /// </summary>
        public List<OasisUser> Users = new List<OasisUser>();

        public OasisUsers() { }
        public OasisUsers(string FileName)
        {
            readUsersFile(FileName);
        }
        /// <summary>
        /// Hands setUserField to the generic reader as the per-cell callback.
        /// </summary>
        public void readUsersFile(string FileName)
        {
            Users = readUsersFile<OasisUser>(FileName, setUserField);
        }
        /// <summary>
        /// Writes Users as JSON, replacing any file at path; openUsersData reads it back into a new
        /// OasisUsers.
        /// </summary>
        public void saveUsersData(string path)
        {
            var serialized = JsonSerializer.Serialize(Users);
            File.WriteAllText(path, serialized);
        }
        /// <summary>
        /// File.ReadAllText throws when the file does not exist.
        /// </summary>
        public static OasisUsers openUsersData(string path)
        {
            OasisUsers ret = new OasisUsers();
            var data = File.ReadAllText(path);
            ret.Users = JsonSerializer.Deserialize<List<OasisUser>>(data);
            return ret;
        }
        /// <summary>
        /// Calls getRestOfData on each user in list order, one at a time.
        /// </summary>
        public void getRestOfUserData()
        {
            Console.WriteLine("Getting appointment data for each client...");
            int i = 0;
            foreach (OasisUser user in Users)
            {
                user.getRestOfData();
                Console.Write("Read {0}/{1} users", i++, Users.Count);
                

                // Moving the cursor back to column 0 of the same line makes the next progress
                // message overwrite this one instead of adding a new line.
                int currentLineCursor = Console.GetCursorPosition().Top;
                Console.SetCursorPosition(0, currentLineCursor);
            }
            // Ends the progress line so that later output starts on a fresh line.
            Console.Write("\r\n");
        }

        /// <summary>
        /// Column numbers follow OasisHeaders, e.g. column 5 sets FirstName and column 19 sets
        /// Email; other columns are ignored.
        /// </summary>
        public void setUserField(OasisUser user, int column, string data)
        {
            switch (column)
            {
                case (int)OasisHeaders.Case:
                    user.Case = data;
                    break;
                case (int)OasisHeaders.EntryAgent:
                    user.EntryAgent = data;
                    break;
                case (int)OasisHeaders.EntryAgency:
                    user.EntryAgency = data;
                    break;
                case (int)OasisHeaders.EntryDate:
                    user.EntryDate = data;
                    break;
                case (int)OasisHeaders.FirstName:
                    user.FirstName = data;
                    break;
                case (int)OasisHeaders.MiddleName:
                    user.MiddleName = data;
                    break;
                case (int)OasisHeaders.LastName:
                    user.LastName = data;
                    break;
                case (int)OasisHeaders.Suffix:
                    user.Suffix = data;
                    break;
                case (int)OasisHeaders.DateOfBirth:
                    user.DateOfBirth = data;
                    break;
                case (int)OasisHeaders.Age:
                    user.Age = data;
                    break;
                case (int)OasisHeaders.StreetAddress:
                    user.StreetAddress = data;
                    break;
                case (int)OasisHeaders.ApartmentNumber:
                    user.ApartmentNumber = data;
                    break;
                case (int)OasisHeaders.City:
                    user.City = data;
                    break;
                case (int)OasisHeaders.State:
                    user.State = data;
                    break;
                case (int)OasisHeaders.Zip:
                    user.Zip = data;
                    break;
                case (int)OasisHeaders.County:
                    user.County = data;
                    break;
                case (int)OasisHeaders.PhoneDesc:
                    // Split keeps every piece, so "a;b" gives two entries, and an empty cell gives
                    // one empty entry.
                    user.PhoneDesc = data.Split(";").ToList();
                    break;
                case (int)OasisHeaders.PhoneNumbers:
                    user.PhoneNumbers = data.Split(";").ToList();
                    break;
                case (int)OasisHeaders.Email:
                    user.Email = data;
                    break;
            }
        }
    }
    /// <summary>
    /// Column numbers of the case system's client spreadsheet, counted from 1.
    /// </summary>
    public enum OasisHeaders
    {
        /// <summary>
        /// Numbering starts at 1 and follows the list order, so PhoneDesc is 17, PhoneNumbers is 18
        /// and Email is 19.
        /// </summary>
        Case = 1, EntryAgent, EntryAgency, EntryDate, FirstName, MiddleName, LastName, Suffix, DateOfBirth, Age,
        StreetAddress, ApartmentNumber, City, State, Zip, County, PhoneDesc, PhoneNumbers, Email
    }
}
