/*
 * Holds one user's contact record and, through getRestOfData, fills in a phone number and last
 * appointment that the record lacks. A number is chosen first, preferring one described as a
 * mobile, then one described as main. That number drives a chain of AcuityAPI lookups that falls
 * back to name and then to email. The lookups block on each task's Result. From whatever
 * appointments come back, the date nearest to now in either direction is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Web;
using System.Net.Http;
using System.Text.Json.Serialization;

namespace EvdeVik
{
    public class OasisUser
    {
        public string Case { get; set; }
        public string EntryAgent { get; set; }
        public string EntryAgency { get; set; }
        public string EntryDate { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string DateOfBirth { get; set; }
        public string Age { get; set; }
        public string StreetAddress { get; set; }
        public string ApartmentNumber { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string County { get; set; }
        public List<string> PhoneDesc { get; set; }
        public List<string> PhoneNumbers { get; set; }
        public string Phone { get; set; } = "";
        public bool ValidPhoneFound { get; set; }
        public string Email { get; set; }
        public string LastAppointment { get; set; }
        /// <summary>
        /// Each entry is matched with fieldsContain, so a lowercase description such as "cell
        /// phone" counts as mobile.
        /// </summary>
        string[] ValidMobilePhoneDescriptions = new string[] { "cell", "mobile", "smart" };

        public override String ToString()
        {
            // PhoneNumbers must be non-null here, because it is joined with ";" inside the
            // parentheses.
            return String.Format("OASIS:{0} {1}, ({2},{3})", FirstName, LastName, string.Join(";", PhoneNumbers), Email);
        }
        public string AddressString() { return String.Format("({0} {1}) && {2}, {3}, {4}", StreetAddress, ApartmentNumber, City, State, Zip); }
        /// <summary>
        /// Expects a lowercase description. It matches in either direction, so "mobile phone"
        /// matches "mobile"; an empty description matches nothing.
        /// </summary>
        public bool PhoneDescriptionContainsValidCellName(string Phonedesc)
        {
            foreach (var desc in ValidMobilePhoneDescriptions)
            {
                if (UsersGeneric.fieldsContain(desc, Phonedesc))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters: the appointment lookup reads the Phone chosen by
        /// determineCorrectPhoneNumber.
        /// </summary>
        public void getRestOfData()
        {
            determineCorrectPhoneNumber();
            determineLastAppointment();
        }

        public void determineCorrectPhoneNumber()
        {
            // PhoneDesc[i] is read at each PhoneNumbers index, so both lists must run in parallel.
            // If neither loop finds a match, Phone keeps its earlier value, which is "" by
            // default.
            if (PhoneDesc.Count > 1)
            {
                for (int i = 0; i < PhoneNumbers.Count; i++)
                {
                    string lowerdesc = PhoneDesc[i].ToLower();
                    if (PhoneDescriptionContainsValidCellName(lowerdesc))
                    {
                        Phone = PhoneNumbers[i].Replace("-", "");
                        return;
                    }
                }
                // This loop only runs when no description names a mobile. Its check is a plain
                // substring test, not fieldsContain.
                for (int i = 0; i < PhoneNumbers.Count; i++)
                {
                    if (PhoneDesc[i].ToLower().Contains("main"))
                    {
                        Phone = PhoneNumbers[i].Replace("-", "");
                        return;
                    }
                }
            }
            else
            {
                // With zero or one description, the first number is taken as is. First() throws if
                // PhoneNumbers is empty.
                Phone = PhoneNumbers.First();
            }
            // Here hyphens are stripped from the number taken by the else branch, or from whatever
            // Phone already held.
            Phone = Phone.Replace("-", "");

        }
        public void determineLastAppointment()
        {
            List<Appointment> apts = new List<Appointment>();
            if (Phone.Length > 0)
            {
                apts = AcuityAPI.GetHomeDeliveryAcuityAppointmentsByPhone(Phone).Result;
            }
            // A number shorter than 11 characters is retried with a leading 1, so "5551234567"
            // becomes "15551234567".
            if (apts.Count == 0 && Phone.Length < 11)
            {
                apts = AcuityAPI.GetHomeDeliveryAcuityAppointmentsByPhone("1"+Phone).Result;
            }
            if (apts.Count == 0) // find by name instead
            {
                apts = AcuityAPI.GetHomeDeliveryAcuityAppointmentsByName(FirstName, LastName).Result;
            }
            if (apts.Count == 0 && Email.Length > 0) //try finding by email if that's available
            {
                apts = AcuityAPI.GetHomeDeliveryAcuityAppointmentsByEmail(Email).Result;
            }
            if (apts.Count == 0)
            {
                LastAppointment = "";
            }
            else // results found
            {
                // Phone is only filled from the first result when every phone lookup had nothing
                // to query.
                if (Phone.Length==0) // try to get phone number from Acuity result
                {
                    Phone = apts[0].phone;
                }
                LastAppointment = findNearestAppointment(apts).date;
            }
            Thread.Sleep(50);
        }
        /// <summary>
        /// The list must not be empty, since apts[0] is returned when nothing beats it. Each date
        /// is parsed with DateTime.Parse and can throw on bad text.
        /// </summary>
        public Appointment findNearestAppointment(List<Appointment> apts)
        {
            DateTime now = DateTime.Now;
            int ind = 0;
            for (int i = 1; i < apts.Count; i++)
            {
                DateTime d1 = DateTime.Parse(apts[ind].date);
                DateTime d2 = DateTime.Parse(apts[i].date);
                double origdelta = (now-d1).TotalDays;
                // Distances are absolute day counts, and ties keep the earlier index. One date 9
                // days past and one 5 days ahead yields the second.
                if (Math.Abs((now - d2).TotalDays) < Math.Abs(origdelta))
                {
                    ind = i;
                }
            }
            return apts[ind];
        }
    }
}
