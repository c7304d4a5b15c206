/*
 * Keeps a list of KbotUser records and answers lookups by name, phone or email. The list can come
 * from a spreadsheet via readUsersFile, where setUserField maps each numbered column to a
 * property. It can also come from a JSON cache written by saveUsersData, or from the KBot API.
 * Every lookup filters Users with the inherited fieldsContain and returns a new list, which is
 * empty when nothing matches. Name tests always need both first and last name, and the wider
 * lookups join them by OR with phone or email.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace EvdeVik
{
    public class KbotUsers : UsersGeneric
    {
        /// <summary>
        /// Replaced wholesale by readUsersFile and openUsersData, but appended to by
        /// getUsersFromAPI.
        /// </summary>
        public List<KbotUser> Users = new List<KbotUser>();

        public KbotUsers() { }
        public KbotUsers(string FileName) 
        {
            readUsersFile(FileName);
        }
        /// <summary>
        /// A user matches on first and last name together, or on phone alone.
        /// </summary>
        public List<KbotUser> getMatchingUsers(string fname, string lname, string email, string phone)
        {
            return Users.Where(user =>
                (fieldsContain(user.fname, fname) && fieldsContain(user.lname, lname))
                || fieldsContain(user.phone, phone)).ToList();
        }
        public List<KbotUser> getMatchingUsers(Appointment apt)
        {
            return getMatchingUsers(apt.firstName, apt.lastName, apt.email, apt.phone);
        }
        public List<KbotUser> getPhoneMatchingUsers(string phone)
        {
            return Users.Where(user => fieldsContain(user.phone, phone)).ToList();
        }
        public List<KbotUser> getPhoneMatchingUsers(Appointment apt)
        {
            return getPhoneMatchingUsers(apt.phone);
        }
        /// <summary>
        /// This is the widest lookup: a match on phone, on email, or on the full name is enough.
        /// </summary>
        public List<KbotUser> getNameEmailPhoneMatchingUsers(string fname, string lname, string phone, string email)
        {
            return Users.Where(user =>
                fieldsContain(user.phone, phone)
                || fieldsContain(user.email, email) 
                || (fieldsContain(user.fname, fname) && fieldsContain(user.lname, lname))).ToList();
        }
        public List<KbotUser> getNameEmailPhoneMatchingUsers(Appointment apt)
        {
            return getNameEmailPhoneMatchingUsers(apt.firstName, apt.lastName, apt.phone, apt.email);
        }
        /// <summary>
        /// Uses the same test as getMatchingUsers: phone, or first and last name together.
        /// </summary>
        public List<KbotUser> getNameAndPhoneMatchingUsers(string fname, string lname, string phone)
        {
            return Users.Where(user =>                
                fieldsContain(user.phone, phone) || (fieldsContain(user.fname, fname) && fieldsContain(user.lname, lname))).ToList();
        }
        public List<KbotUser> getNameAndPhoneMatchingUsers(Appointment apt)
        {
            return getNameAndPhoneMatchingUsers(apt.firstName, apt.lastName, apt.phone);
        }
        public List<KbotUser> getEmailMatchingUsers(string email)
        {
            return Users.Where(user => fieldsContain(user.email, email)).ToList();
        }
        public List<KbotUser> getEmailMatchingUsers(Appointment apt)
        {
            return getEmailMatchingUsers(apt.email);
        }
        /// <summary>
        /// Both names must match; a first-name match alone is not enough.
        /// </summary>
        public List<KbotUser> getNameMatchingUsers(string fname, string lname)
        {
            return Users.Where(user => 
                fieldsContain(user.fname, fname) && fieldsContain(user.lname, lname)).ToList();
        }
        public List<KbotUser> getNameMatchingUsers(Appointment apt)
        {
            return getNameMatchingUsers(apt.firstName,apt.lastName);
        }
        /// <summary>
        /// Hands setUserField to the generic reader as the callback that stores each cell by its
        /// column number.
        /// </summary>
        public void readUsersFile(string FileName)
        {
            Users = readUsersFile<KbotUser>(FileName, setUserField);
        }
        /// <summary>
        /// Writes Users as JSON, replacing any file already at path; openUsersData reads it back.
        /// </summary>
        public void saveUsersData(string path)
        {
            var serialized = JsonSerializer.Serialize(Users);
            File.WriteAllText(path, serialized);
        }
        /// <summary>
        /// Missing files throw from File.ReadAllText.
        /// </summary>
        public static KbotUsers openUsersData(string path)
        {
            KbotUsers ret = new KbotUsers();
            var data = File.ReadAllText(path);
            ret.Users = JsonSerializer.Deserialize<List<KbotUser>>(data);
            return ret;
        }

        public static KbotUsers GetFromApi()
        {
            KbotUsers ret = new KbotUsers();
            ret.getUsersFromAPI();
            return ret;
        }
        /// <summary>
        /// Blocks on the task with Wait, so an API failure surfaces wrapped in an
        /// AggregateException. Users are appended to the existing list, so a second call adds every
        /// user again.
        /// </summary>
        public void getUsersFromAPI()
        {
            var task = KBotAPI.GetKBotUsers();
            task.Wait();
            foreach (var user in task.Result.myArrayList)
            {
                this.Users.Add(user.map);
            }
        }

        /// <summary>
        /// Column numbers follow UsersHeaders, e.g. column 13 sets phone and column 19 sets
        /// address. Columns not in the enum are ignored, and no column sets caseid.
        /// </summary>
        public void setUserField(KbotUser user, int column, string data)
        {
            switch (column)
            {
                case (int)UsersHeaders.SDFUserId:
                    user.SDFuserid = data;
                    break;
                case (int)UsersHeaders.StreetName:
                    user.StreetName = data;
                    break;
                case (int)UsersHeaders.HouseAptNumber:
                    user.HouseAptNumber = data;
                    break;
                case (int)UsersHeaders.AptUnitNumber:
                    user.AptUnitNumber = data;
                    break;
                case (int)UsersHeaders.DeliveryInstructions:
                    user.DeliveryInstructions = data;
                    break;
                case (int)UsersHeaders.refrigerator:
                    user.refrigerator = data;
                    break;
                case (int)UsersHeaders.city:
                    user.city = data;
                    break;
                case (int)UsersHeaders.state:
                    user.state = data;
                    break;
                case (int)UsersHeaders.zip:
                    user.zip = data;
                    break;
                case (int)UsersHeaders.email:
                    user.email = data;
                    break;
                case (int)UsersHeaders.fname:
                    user.fname = data;
                    break;
                case (int)UsersHeaders.lname:
                    user.lname = data;
                    break;
                case (int)UsersHeaders.phone:
                    user.phone = data;
                    break;
                case (int)UsersHeaders.deliverytime:
                    user.deliverytime = data;
                    break;
                case (int)UsersHeaders.box:
                    user.box = data;
                    break;
                case (int)UsersHeaders.streetaddress:
                    user.streetaddress = data;
                    break;
                case (int)UsersHeaders.unittype:
                    user.unittype = data;
                    break;
                case (int)UsersHeaders.unitno:
                    user.unitno = data;
                    break;
                case (int)UsersHeaders.address:
                    user.address = data;
                    break;
            }
        }
    }    
    /// <summary>
    /// Column numbers of the chatbot service's user spreadsheet, counted from 1.
    /// </summary>
    public enum UsersHeaders
    {
        /// <summary>
        /// Numbering starts at 1 and each later name takes the next number, so the list order is
        /// the column order: StreetName is 2 and address is 19.
        /// </summary>
        SDFUserId = 1, StreetName, HouseAptNumber, AptUnitNumber, DeliveryInstructions, refrigerator, city, state, zip,
        email, fname, lname, phone, deliverytime, box, streetaddress, unittype, unitno, address
    }
}
