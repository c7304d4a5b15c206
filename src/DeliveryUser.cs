/*
 * Builds one delivery record for a person from a booked appointment, a KBot user, or both, and
 * settles name, address, phone, box type and instructions. It then counts that phone's bookings in
 * the delivery month. Four constructors cover these sources: the appointment-only one fills fields
 * through Init, and AddUser can later merge a matched KBot user in through setWithKbotFields.
 * Missing text fields are held as Blank so that Trim-based checks treat them as empty. Every
 * constructor ends with getExistingAppointments, which needs phone and deliverytime to be set
 * already.
 */
using Microsoft.Office.Interop.Excel;
using System.Collections.Generic;

namespace EvdeVik
{
    public class DeliveryUser
    {
        /// <summary>
        /// Six spaces mark a missing field: Length is nonzero but Trim().Length is zero, so both
        /// setWithKbotFields and getExistingAppointments treat the field as empty.
        /// </summary>
        private static string Blank = "      ";
        /// <summary>
        /// box and caseid start as the empty string, so the Length == 0 tests in setWithKbotFields
        /// see no box yet and apply the user's box or the default.
        /// </summary>
        private static string Empty = "";
        /// <summary>
        /// Set to true only by AddUser, when a single phone match was merged into this record.
        /// </summary>
        public bool SingleUserPhoneMatch = false;
        private Appointment appointment;
        public Appointment Appointment { get { return this.appointment; } set { this.appointment = value; } }
        /// <summary>
        /// Holds every KbotUser passed to AddUser, whether it was merged or not.
        /// </summary>
        public List<KbotUser> Users = new List<KbotUser>();
        /// <summary>
        /// Fields are first set to Blank or Empty, and then Init overwrites those it can fill from
        /// the appointment, so the address fields keep Blank. appointment must be assigned before
        /// Init runs, because Init reads it.
        /// </summary>
        public DeliveryUser(Appointment apt) 
        { 
            this.Appointment = apt;
            email = Blank;
            phone = Blank;
            streetaddress = Blank;
            AptUnitNumber = Blank;
            city = Blank;
            state = Blank;
            zip = Blank;
            DeliveryInstructions = Blank;
            box = Empty;
            caseid = Empty;
            Init();            
        }
        /// <summary>
        /// Appends the user in every case. With singlePhoneMatch true it also copies that user's
        /// name, address, city, state and zip, fills an empty phone or email, and combines box and
        /// instructions. A second call with true merges again, so the second user's instructions
        /// are prefixed once more.
        /// </summary>
        public void AddUser(KbotUser user, bool singlePhoneMatch= false)
        {
            Users.Add(user);
            if (singlePhoneMatch) { this.SingleUserPhoneMatch = true;setWithKbotFields(user); }
        }
        /// <summary>
        /// Builds an appointment-only record with Source ACUITY. The box comes from keywords in the
        /// notes, tested in the order both, shelf, freezer: notes "shelf and freezer" give Shelf
        /// Stable, and "both please" give Both Boxes. Notes with none of these words give None
        /// Found, and empty notes give an empty box.
        /// </summary>
        public DeliveryUser(Appointment apt, string color = "")
        {
            Color = color;
            SDFuserid = "";
            Source = "ACUITY";
            fname = apt.firstName;
            lname = apt.lastName;
            phone = apt.phone;
            email = apt.email;            
            deliveryType = apt.calendar;
            DeliveryInstructions = $"{apt.notes}";
            // deliverytime has the form "date start - end"; getExistingAppointments relies on the
            // " - " separator to cut out the date and start time.
            deliverytime = $"{apt.date} {apt.time} - {apt.endTime}";
            if(apt.notes.Length > 0)
            {
                string notesFinder = apt.notes.ToLower();
                if (notesFinder.Contains("both")) { box = "Both Boxes"; }
                else if(notesFinder.Contains("shelf")) { box = "Shelf Stable"; }
                else if(notesFinder.Contains("freezer")) { box = "Refrigerator/Freezer Box"; }
                else { box = "None Found"; }
            }
            else { box = ""; }
            NumberOfAppointments = getExistingAppointments();
        }
        /// <summary>
        /// Combines an appointment with its KBot user, Source BOTH. Names, address, city, state,
        /// zip and email come from the user when present, while phone, delivery type and time come
        /// from the appointment. Message records the appointment's own name when either name
        /// differs from the user's.
        /// </summary>
        public DeliveryUser(Appointment apt, KbotUser user, string color = "") 
        {
            Color = color;
            SDFuserid = user.SDFuserid;
            Source = "BOTH";
            if (user.fname.Length > 0) { fname = user.fname; if (!apt.firstName.Equals(fname)) { Message = $"Appointment Name: {apt.firstName} {apt.lastName}"; } }
            else { fname = apt.firstName; }
            if (user.lname.Length > 0) { lname = user.lname; if (!apt.lastName.Equals(lname)) { Message = $"Appointment Name: {apt.firstName} {apt.lastName}"; } }
            else { lname = apt.lastName; }
            // Street address precedence is the user's address, then streetaddress, then
            // HouseAptNumber and StreetName joined by a space, e.g. "12" and "Oak St" give "12 Oak
            // St".
            if (user.address.Trim().Length > 0) { streetaddress = user.address; }
            else if (user.streetaddress?.Trim().Length > 0) { streetaddress = user.streetaddress; }            
            else { streetaddress = user.HouseAptNumber+" "+user.StreetName; }
            // A nonblank unitno wins, prefixed with unittype, e.g. "Apt" and "4" give "Apt 4";
            // otherwise the stored AptUnitNumber is used.
            if(user.unitno?.Trim().Length > 0) {AptUnitNumber = user.unittype +" "+user.unitno; }
            else { AptUnitNumber = user.AptUnitNumber; }
            city = user.city;
            state = user.state;
            zip = user.zip;
            phone = apt.phone;
            email = user.email;
            deliveryType = apt.calendar;
            deliverytime = $"{apt.date} {apt.time} - {apt.endTime}";
            if (apt.notes.Length > 0)
            {
                string notesFinder = apt.notes.ToLower();
                // Unlike the other constructors there is no "both" test here: shelf is checked,
                // then freezer, and any other nonempty notes give Both Boxes.
                if (notesFinder.Contains("shelf")) { box = "Shelf Stable"; }
                else if (notesFinder.Contains("freezer")) { box = "Refrigerator/Freezer Box"; }
                else { box = "Both Boxes"; }
                //Skip the ifs here and remove the stuff we know is unnecessary
                notesFinder = apt.notes.Replace("manual / both boxes", "", System.StringComparison.OrdinalIgnoreCase).Trim();
                notesFinder = notesFinder.Replace("manual/ both boxes", "", System.StringComparison.OrdinalIgnoreCase).Trim();
                // The phrases are stripped longest first, because removing "manual / both" first
                // would leave " boxes" behind from "Manual / Both Boxes". For example, "Manual /
                // Both Boxes ring bell" becomes "ring bell".
                notesFinder = notesFinder.Replace("manual / both", "", System.StringComparison.OrdinalIgnoreCase).Trim();
                // The user's instructions come first and the cleaned notes follow after " | ",
                // e.g. "Gate code 12" and "ring bell" give "Gate code 12 | ring bell". If either
                // side is empty, only the other is kept.
                if (user.DeliveryInstructions.Trim().Length > 0)
                {                    
                    
                    if (notesFinder.Length > 0) 
                    { DeliveryInstructions = $"{user.DeliveryInstructions} | {notesFinder}"; }
                    else
                    { DeliveryInstructions = user.DeliveryInstructions; }
                }
                else 
                { DeliveryInstructions = notesFinder; }
            }
            else
            {
                // Without notes, instructions and box come from the user, and an empty user box
                // defaults to Both Boxes.
                DeliveryInstructions = user.DeliveryInstructions;
                if(user.box.Length > 0) { box = user.box; }
                else { box = "Both Boxes"; } 
            }
            NumberOfAppointments = getExistingAppointments();
        }
        /// <summary>
        /// Builds a record from a KBot user alone, Source KBOT, with the caller's aptTime as
        /// deliverytime and delivery type NONE. Phone comes from the user, so the month count uses
        /// the user's phone.
        /// </summary>
        public DeliveryUser(KbotUser user, string aptTime, string color = "") 
        {
            Color = color;
            SDFuserid = user.SDFuserid;
            Source = "KBOT";            
            fname = user.fname;
            lname = user.lname;
            if (user.streetaddress?.Trim().Length > 0) { streetaddress = user.streetaddress; }
            else { streetaddress = user.HouseAptNumber+" "+user.StreetName; }
            AptUnitNumber = user.AptUnitNumber;
            city = user.city;
            state = user.state;
            zip = user.zip;
            phone = user.phone;
            email = user.email;
            deliveryType = "NONE";
            deliverytime = aptTime;
            DeliveryInstructions = user.DeliveryInstructions;
            if(user.box.Length > 0) { box = user.box; }
            else { box = "Both Boxes"; }
            NumberOfAppointments = getExistingAppointments();
        }
        public string SDFuserid { get; set; }
        public string Source { get; set; }
        public string fname { get; set; }
        public string lname { get; set; }
        public string streetaddress { get; set; }
        public string AptUnitNumber { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string caseid { get; set; }
        public string DeliveryInstructions { get; set; }
        public string deliverytime { get; set; }
        public string box { get; set; }
        public string deliveryType { get; set; }

        public int NumberOfAppointments { get; set; }
        public string Message { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// Fills the record from the stored appointment. An empty phone, email or notes becomes
        /// Blank; with a Blank phone, getExistingAppointments returns 0 without querying. Box is
        /// set only when the notes contain both, shelf or freezer; otherwise it keeps the Empty set
        /// by the constructor. deliverytime is set before the count because the count reads it.
        /// </summary>
        private void Init()
        {
            SDFuserid = "";
            Source = "ACUITY";
            fname = appointment.firstName;
            lname = appointment.lastName;
            string apt_phone = appointment.phone;
            phone = apt_phone.Length > 0 ? apt_phone : Blank;
            string apt_email = appointment.email;
            email = apt_email.Length > 0 ? apt_email : Blank;            
            deliveryType = appointment.calendar;
            DeliveryInstructions = appointment.notes;
            if(DeliveryInstructions.Length == 0) { DeliveryInstructions = Blank; }            
            deliverytime = $"{appointment.date} {appointment.time} - {appointment.endTime}";
            if (appointment.notes.Length > 0)
            {
                string notesFinder = appointment.notes.ToLower();
                if (notesFinder.Contains("both")) { box = "Both Boxes"; }
                else if (notesFinder.Contains("shelf")) { box = "Shelf Stable"; }
                else if (notesFinder.Contains("freezer")) { box = "Refrigerator/Freezer Box"; }
            }
            NumberOfAppointments = getExistingAppointments();
        }
        /// <summary>
        /// Merges a KBot user into an appointment record. Name, address, unit, city, state and zip
        /// are taken from the user, while email and phone only replace values that are empty or
        /// Blank. An existing box is kept, else the user's box is used, else Both Boxes. Existing
        /// instructions get the user's instructions prefixed, e.g. "Gate code 12 | ring bell".
        /// </summary>
        private void setWithKbotFields(KbotUser user)
        {
            SDFuserid = user.SDFuserid;
            caseid = user.caseid;
            Source = "BOTH";            
            if (user.fname.Length > 0) { fname = user.fname; } else {fname = appointment.firstName;}
            if (user.lname.Length > 0) { lname = user.lname; }else { lname = appointment.lastName;}
            
            if (user.email.Length > 0 && email.Trim().Length == 0) { email = user.email; }
            if (user.phone.Length > 0 && phone.Trim().Length == 0) { phone = user.phone; }
            // If either name differs from the user's, including by case, Message is set to the
            // appointment's name.
            if(!appointment.firstName.Equals(user.fname) || !appointment.lastName.Equals(user.lname)) { Message = $"Appointment Name: {appointment.firstName} {appointment.lastName}"; }
            
            if (user.address.Trim().Length > 0) { streetaddress = user.address; }
            else if(user.streetaddress?.Trim().Length > 0) { streetaddress = user.streetaddress;}            
            else { streetaddress = user.HouseAptNumber + " " + user.StreetName; }
            if(user.unitno?.Trim().Length > 0)  { AptUnitNumber = user.unittype+" "+user.unitno; }            
            else { AptUnitNumber = user.AptUnitNumber; }
            city = user.city;
            state = user.state;
            zip = user.zip;
            if (user.box.Length == 0 && box.Length == 0) { box = "Both Boxes"; }
            else if(box.Length == 0 && user.box.Length > 0) { box = user.box; }
            if(DeliveryInstructions.Trim().Length == 0) { DeliveryInstructions = user.DeliveryInstructions; }
            else if(user.DeliveryInstructions.Length > 0) { DeliveryInstructions = $"{user.DeliveryInstructions} | {DeliveryInstructions}"; }
            // Any merged field left empty goes back to Blank, so empty fields keep the six-space
            // form set by the constructor.
            if(streetaddress.Length == 0) { streetaddress = Blank; }
            if(AptUnitNumber.Length == 0) { AptUnitNumber = Blank; }
            if(city.Length == 0) { city = Blank; }
            if(state.Length == 0) { state = Blank; }
            if(zip.Length == 0) { zip = Blank; }
            if(DeliveryInstructions.Length == 0) { DeliveryInstructions = Blank; }
        }
        /// <summary>
        /// Counts bookings for this phone in the month of the delivery date; text before the first
        /// " - " of deliverytime is the date and start time, e.g. "2024-05-03 10:00" from
        /// "2024-05-03 10:00 - 10:30".
        /// </summary>
        public int getExistingAppointments()
        {
            if(phone.Trim().Length > 0)
            {
                // The date and start time before the first " - " go to the monthly lookup together
                // with the phone. The call blocks on Result, and only the count of returned
                // appointments is kept; a string without " - " is passed whole.
                return AcuityAPI.GetAcuityAppointmentsForMonthByPhone(deliverytime.Split(" - ", System.StringSplitOptions.None)[0], phone).Result.Count;
            }
            return 0;
        }

        /// <summary>
        /// Falls back to Both Boxes when box is empty, e.g. after Init found no keyword.
        /// </summary>
        public string getBoxType()
        {
            if (box.Length > 0) { return box; }
            return "Both Boxes";
        }

        public override string ToString()
        {
            // Shows the Source in brackets, then the phone, name, box and delivery time.
            return $"[{Source}]{phone}: {fname} {lname}, {box} {deliverytime}";
        }
    }
}
