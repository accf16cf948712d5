// Does Excel's part and no more: makes the Excel stand-in with a workbook, loads the add-in as
// the VSTO runtime would (ThisAddIn, its ribbon's Load, Startup) and prints what the ribbon shows.
using System;
using Microsoft.Office.Tools;
using Torrora.Platform;
using Excel = Microsoft.Office.Interop.Excel;

var excel = new Excel.Application();
excel.Workbooks.Add();

var addIn = AddInRuntime.Start(excel, (factory, application) => new ThisAddIn(factory, application));

foreach (var ribbon in addIn.Ribbons)
{
    foreach (var tab in ribbon.Tabs)
    {
        foreach (var group in tab.Groups)
        {
            foreach (var control in group.Items)
            {
                Console.WriteLine($"{tab.Label} / {group.Name} / {control.Label}: {(control.Visible ? "visible" : "hidden")}");
            }
        }
    }
}
