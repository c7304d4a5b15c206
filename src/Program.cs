/*
 * Picks one of two jobs from the command-line arguments. It loads client data from the chatbot
 * service, a saved JSON file or a spreadsheet, and builds that job's workbook through a
 * constructor. It returns 0 on success, or prints the usage and returns 1 for any other arguments.
 */
using System;
using System.IO;

namespace EvdeVik
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The delivery job takes the date plus an optional clients file, so it accepts two or
            // three arguments.
            if (args.Length >= 2 && args.Length <= 3 && args[0] == "delivery")
            {
                KbotUsers kbotUsers;
                if (args.Length == 2)
                {
                    // A fresh pull from the service is saved to KbotUsers.json, so a later run can
                    // pass that file instead of calling the service.
                    kbotUsers = KbotUsers.GetFromApi();
                    kbotUsers.saveUsersData("KbotUsers.json");
                }
                else if (Path.GetExtension(args[2]).ToLower() == ".json") { kbotUsers = KbotUsers.openUsersData(args[2]); }
                else { kbotUsers = new KbotUsers(args[2]); }
                // The constructors do all the work, so the objects are not kept. args[1] is the
                // delivery date, which AcuityUsers parses.
                new DeliveryExport(kbotUsers, new AcuityUsers(args[1]), "DeliveryExport.xlsx");
                return 0;
            }
            if (args.Length == 2 && args[0] == "oasis")
            {
                OasisUsers oasisUsers;
                // The extension is compared in lower case, so ".JSON" also counts as saved data.
                // Any other file is read as a spreadsheet.
                if (Path.GetExtension(args[1]).ToLower() == ".json") { oasisUsers = OasisUsers.openUsersData(args[1]); }
                else
                {
                    oasisUsers = new OasisUsers(args[1]);
                    // Only clients read from a spreadsheet get the extra lookups. A JSON file is
                    // taken as already complete and is used without them.
                    oasisUsers.getRestOfUserData();
                    oasisUsers.saveUsersData("OasisUsers.json");
                }
                new OasisFiltering(oasisUsers, "OasisFiltering.xlsx");
                return 0;
            }
            Console.WriteLine("usage: delivery <date> [<chatbot users file: .json or spreadsheet>]");
            Console.WriteLine("       oasis <clients file: .json or spreadsheet>");
            return 1;
        }
    }
}
