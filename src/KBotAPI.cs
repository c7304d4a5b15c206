/*
 * Fetches the whole KBot user list over HTTP and maps the JSON reply onto plain classes.
 * GetKBotUsers builds a JSON body with the security token, a date range ending today, a timezone
 * offset and a filter. It hands this through GenericPOSTAPICall to GenericAPICall, which sends it
 * with one shared HttpClient and deserializes the reply. The reply nests as
 * KBotAPIUsers.myArrayList, with each entry wrapping a KbotUser in map. KbotUser also offers
 * helpers that choose between its two address forms.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvdeVik
{
    public static class KBotAPI
    {
        /// <summary>
        /// Both settings come from environment variables and fall back to built-in defaults when a
        /// variable is unset.
        /// </summary>
        private static string BaseURL = Environment.GetEnvironmentVariable("KBOT_URL") ?? "https://kbot-tenant.example";
        private static string APIKEY = Environment.GetEnvironmentVariable("KBOT_TOKEN") ?? "YOUR_KBOT_SECURITY_TOKEN";

        /// <summary>
        /// One HttpClient is shared by all calls, so connections are reused rather than opened per
        /// request.
        /// </summary>
        private static HttpClient client = new HttpClient();
        public static async Task<KBotAPIUsers> GetKBotUsers(int limit = 20000)
        {
            string url = $"{BaseURL}/chatapi/smartdash/public/getUsersJSON";
            // The range runs from a fixed start date to today, both sent as yyyy-MM-dd; the
            // timezone is sent as a literal offset string.
            var startDate = new DateTime(2023, 1, 1);
            var endDate = DateTime.Now;
            var values = new Dictionary<string, string>
                      {
                         { "securityToken", APIKEY },
                         { "startDate", startDate.ToString("yyyy-MM-dd") },
                         { "endDate", endDate.ToString("yyyy-MM-dd") },
                         { "timezone", "-7:00" },
                         { "filter", "all" }
                      };
            string jsondata_request = JsonSerializer.Serialize(values);
            return await GenericPOSTAPICall<KBotAPIUsers>(url, jsondata_request);
        }        
        
        private static async Task<T> GenericPOSTAPICall<T>(string url, string jsondata)
        {
            var content = new StringContent(jsondata, Encoding.UTF8, "application/json");
            return await GenericAPICall<T>(url, HttpMethod.Post, content);
        }
        private static async Task<T> GenericAPICall<T>(string url, HttpMethod method, StringContent content)
        {
            // The request is sent with PostAsync, and the response is disposed once read. Any
            // non-success status throws with the status code in the message, so callers get no
            // partial result.
            using (HttpResponseMessage response = await client.PostAsync(url, content))
            {
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // System.Text.Json matches property names case-sensitively by default, so the
                    // target classes' property names must equal the JSON keys exactly.
                    var result = JsonSerializer.Deserialize<T>(json);
                    return result;
                }
                else
                {
                    throw new Exception("KBot API Error: " + response.StatusCode.ToString());
                }
            }
        }
    }
    public class KBotAPIUsers
    {
        /// <summary>
        /// Named to match the reply's JSON key; each entry holds one user under map.
        /// </summary>
        public List<KBotAPIUser> myArrayList { get; set; }
    }
    public class KBotAPIUser
    {
        public KbotUser map { get; set; }
    }    
    public class KbotUser
    {
        public override string ToString()
        {
            return $"KBOT:{fname} {lname}, ({phone},{email})";
        }
        public string AddressString()
        {
            // Shows both address forms side by side, the street form and the house-number form,
            // followed by city, state and zip.
            return $"({streetaddress} {AptUnitNumber} || {HouseAptNumber} {StreetName}) && {city}, {state}, {zip}";
        }
        public string getStreetAddress()
        {
            // Uses the same precedence DeliveryUser applies after address: a nonblank
            // streetaddress, else HouseAptNumber and StreetName joined by a space.
            if (streetaddress?.Trim().Length > 0) { return streetaddress; }
            return HouseAptNumber + " " + StreetName;
        }
        public string getAptUnitNumber()
        {
            // For example, unittype "Apt" and unitno "4" give "Apt 4"; a null or blank unitno
            // returns AptUnitNumber.
            if (unitno?.Trim().Length > 0) { return unittype + " " + unitno; }
            else { return AptUnitNumber; }
        }

        public string SDFuserid { get; set; }
        public string fname { get; set; }
        public string lname { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string caseid { get; set; }
        public string streetaddress { get; set; }
        public string AptUnitNumber { get; set; }
        public string StreetName { get; set; }
        public string HouseAptNumber { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string country { get; set; }
        public string unittype { get; set; }
        public string unitno { get; set; }
        public string DeliveryInstructions { get; set; }
        public string refrigerator { get; set; }
        public string deliverytime { get; set; }
        public string box { get; set; }
        public string appointmentdate { get; set; }
        public string appointmentdatetime { get; set; }
        public string appointmentstarttime { get; set; }
        public string appointmentendtime { get; set; }
    }
}
