using System.Collections.Generic;

namespace EvdeVik
{
    /// <summary>
    /// The home-delivery bookings of one day from the scheduling service.
    /// </summary>
    public class AcuityUsers
    {
        public List<Appointment> Appointments = new List<Appointment>();

        public AcuityUsers(string date)
        {
            Appointments = AcuityAPI.GetHomeDeliveryAcuityAppointmentsForDay(date).Result;
        }
    }
}
