using System.Runtime.CompilerServices;
using ClosedXML.Excel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvdeVik.Tests;

static class StandIns
{
    /// <summary>
    /// Starts stubs/Services on a free loopback port and points the settings at it before AcuityAPI or
    /// KBotAPI is first touched.
    /// </summary>
    [ModuleInitializer]
    internal static void Start()
    {
        string url = ServicesStandIn.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data")).Urls.First();
        Environment.SetEnvironmentVariable("KBOT_URL", url);
        Environment.SetEnvironmentVariable("KBOT_TOKEN", "test-token");
        Environment.SetEnvironmentVariable("ACUITY_URL", url + "/api/v1");
        Environment.SetEnvironmentVariable("ACUITY_HOME_DELIVERY_TYPE_ID", "1001");
    }

    /// <summary>A sheet of the workbook the program left open last in the Excel stand-in.</summary>
    internal static IXLWorksheet Shown(string sheet)
    {
        return Microsoft.Office.Interop.Excel.Application.Shown.Last().Workbooks.Last().Contents.Worksheet(sheet);
    }

    /// <summary>Writes a header row and the given rows to a new spreadsheet file.</summary>
    internal static string Spreadsheet(params string[][] rows)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        using var book = new XLWorkbook();
        var sheet = book.Worksheets.Add("Sheet1");
        for (int row = 0; row < rows.Length; row++)
        {
            for (int column = 0; column < rows[row].Length; column++) { sheet.Cell(row + 2, column + 1).Value = rows[row][column]; }
        }
        sheet.Cell(1, 1).Value = "header";
        book.SaveAs(path);
        return path;
    }
}
