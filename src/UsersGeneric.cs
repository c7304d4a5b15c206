using System;
using System.Text.Json;
using System.Web;
using System.Net.Http;
using System.Text.Json.Serialization;
using Microsoft.Office.Interop.Excel;
using EvdeVik;
using Task = System.Threading.Tasks.Task;

namespace EvdeVik
{
    public class UsersGeneric
    {
        /// <summary>
        /// Case-insensitive match where either value contains the other, so "Smith" matches
        /// "smithson". Null input throws.
        /// </summary>
        public static bool fieldsContain(string field1, string field2)
        {
            field1 = field1.ToLower();
            field2 = field2.ToLower();
            if (field1.Contains(field2) || field2.Contains(field1))
            {
                if (field1.Length > 0 && field2.Length > 0) { return true; } //Both fields must not be empty. Empty fields don't "match".
            }
            return false;
        }


        /// <summary>
        /// Case-insensitive exact match. Null input throws.
        /// </summary>
        public static bool fieldsEqual(string field1, string field2)
        {
            field1 = field1.ToLower();
            field2 = field2.ToLower();
            if (field1.Equals(field2)) {
                if (field1.Length > 0 && field2.Length > 0)// Both fields must not be empty. Empty fields don't "match".
                {
                    return true;
                }
            } 
            
            return false;
        }
    }
}
