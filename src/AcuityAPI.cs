/*
 * Looks up appointments at the scheduling service. Each public lookup turns its arguments into
 * name/value pairs. GetAppointments builds a query string from them with a fixed maximum, and
 * GenericGETAPICall sends it as a GET with Basic credentials. The JSON reply is read into a list
 * of Appointment, and a failed status becomes an exception. The settings are read from the
 * environment, and one HttpClient is kept in static fields shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvdeVik
{
    /// <summary>
    /// Static wrapper over the scheduling service's API v1 appointment search, sharing one HttpClient
    /// for all calls; each call authenticates with the user id and API key.
    /// </summary>
    public static class AcuityAPI
    {
        /// <summary>
        /// These initializers run once, when the class is first used, so changes to the environment
        /// after that point are not seen.
        /// </summary>
        private static string BaseURL = Environment.GetEnvironmentVariable("ACUITY_URL") ?? "https://acuityscheduling.com/api/v1";
        private static string USERID = Environment.GetEnvironmentVariable("ACUITY_USER") ?? "YOUR_ACUITY_USER_ID";
        private static string APIKEY = Environment.GetEnvironmentVariable("ACUITY_KEY") ?? "YOUR_ACUITY_API_KEY";
        private static string HomeDeliveryTypeID = Environment.GetEnvironmentVariable("ACUITY_HOME_DELIVERY_TYPE_ID") ?? "YOUR_HOME_DELIVERY_TYPE_ID";
        /// <summary>
        /// The service returns 100 appointments unless told otherwise; this covers a day's bookings.
        /// </summary>
        private static int MaxAppointments = 5000;

        /// <summary>
        /// The client is reused by every call. Credentials go on each request rather than on the
        /// client, so the client's default headers are never changed.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public static async Task<List<Appointment>> GetHomeDeliveryAcuityAppointmentsByPhone(string phone)
        {
            return await GetAppointments(("appointmentTypeID", HomeDeliveryTypeID), ("phone", phone));
        }
        public static async Task<List<Appointment>> GetHomeDeliveryAcuityAppointmentsByName(string firstName, string lastName)
        {
            return await GetAppointments(("appointmentTypeID", HomeDeliveryTypeID), ("firstName", firstName), ("lastName", lastName));
        }
        public static async Task<List<Appointment>> GetHomeDeliveryAcuityAppointmentsByEmail(string email)
        {
            return await GetAppointments(("appointmentTypeID", HomeDeliveryTypeID), ("email", email));
        }
        /// <summary>
        /// All the home-delivery bookings of one day; date is any text DateTime.Parse reads.
        /// </summary>
        public static async Task<List<Appointment>> GetHomeDeliveryAcuityAppointmentsForDay(string date)
        {
            // Any text that DateTime.Parse reads is normalized first, so "June 14, 2024 9:00am"
            // becomes "2024-06-14". That value is both the minimum and the maximum, so the range
            // is the one day. Unreadable text throws FormatException.
            string day = DateTime.Parse(date).ToString("yyyy-MM-dd");
            return await GetAppointments(("minDate", day), ("maxDate", day), ("appointmentTypeID", HomeDeliveryTypeID));
        }
        /// <summary>
        /// Every booking of this phone, of any type, in the month of date ("June 14, 2024 9:00am ").
        /// </summary>
        public static async Task<List<Appointment>> GetAcuityAppointmentsForMonthByPhone(string date, string phone)
        {
            DateTime day = DateTime.Parse(date);
            // The range is the first to the last day of the month: June 14, 2024 gives 2024-06-01
            // to 2024-06-30, and February 2024 ends on 2024-02-29. No type filter is sent, so
            // bookings of every type count.
            DateTime first = new DateTime(day.Year, day.Month, 1);
            return await GetAppointments(("minDate", first.ToString("yyyy-MM-dd")), ("maxDate", first.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd")), ("phone", phone));
        }

        private static async Task<List<Appointment>> GetAppointments(params (string name, string value)[] query)
        {
            // Each value is escaped, so ("phone", "555 123") is sent as
            // "max=5000&phone=555%20123". A null value makes Uri.EscapeDataString throw.
            string url = $"{BaseURL}/appointments?max={MaxAppointments}&" + string.Join("&", query.Select(p => $"{p.name}={Uri.EscapeDataString(p.value)}"));
            return await GenericGETAPICall<List<Appointment>>(url);
        }
        private static async Task<T> GenericGETAPICall<T>(string url)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                // The header is Basic authentication: "user:key" encoded as UTF-8, then Base64,
                // set on each request.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{USERID}:{APIKEY}")));
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        return JsonSerializer.Deserialize<T>(json);
                    }
                    else
                    {
                        // Any non-success status throws, for example "Acuity API Error:
                        // Unauthorized". Callers that block with .Result receive it wrapped in an
                        // AggregateException.
                        throw new Exception("Acuity API Error: " + response.StatusCode.ToString());
                    }
                }
            }
        }
    }
}
