using System;
using System.Collections.Generic;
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
        /// Reads the first sheet of a spreadsheet: row 1 holds the headers and each later row is one
        /// user, every column's text ("" when empty) going to setUserField with its column number.
        /// </summary>
        protected static List<T> readUsersFile<T>(string FileName, Action<T, int, string> setUserField) where T : new()
        {
            List<T> users = new List<T>();
            Application excel = new Application();
            Workbook book = excel.Workbooks.Open(System.IO.Path.GetFullPath(FileName));
            var used = ((Worksheet)book.Worksheets[1]).UsedRange;
            for (int row = 2; row <= used.Rows.Count; row++)
            {
                T user = new T();
                for (int column = 1; column <= used.Columns.Count; column++)
                {
                    setUserField(user, column, Convert.ToString(used.Cells[row, column].Text));
                }
                users.Add(user);
            }
            book.Close(false);
            return users;
        }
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
