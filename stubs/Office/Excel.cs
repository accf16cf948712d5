// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): an in-memory workbook model
// with only the members the add-in calls. Workbooks are saved and opened as JSON files, whatever
// their extension. Formulas are stored as text and never calculated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlCellType { xlCellTypeFormulas = -4123 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }

    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Sheets Worksheets => ActiveWorkbook.Worksheets;
        public object Selection { get; internal set; }
        public object StatusBar { get; set; }
        public bool Interactive { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public CommandBars CommandBars { get; } = new CommandBars();
        public IEnumerable<Window> Windows => Workbooks.Select(w => w.Window).ToList();

        /// <summary>Application.Range["B1:D1"] reads the address on the active sheet.</summary>
        public Range Range => ((Worksheet)ActiveSheet).Cells;

        /// <summary>The cells both ranges hold, or null when they do not overlap.</summary>
        public Range Intersect(Range arg1, Range arg2)
        {
            if (arg1.Worksheet != arg2.Worksheet) return null;
            var cells = arg1.CellAddresses().Intersect(arg2.CellAddresses()).ToList();
            return cells.Count == 0 ? null : new Range(arg1.Worksheet, cells.Select(c => (c.Row, c.Column, c.Row, c.Column)));
        }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly Application _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            _application = application;
        }

        /// <summary>A new workbook with one sheet, "Sheet1", made active.</summary>
        public Workbook Add()
        {
            var workbook = new Workbook { Name = $"Book{_workbooks.Count + 1}" };
            workbook.AddSheet("Sheet1", 0);
            return Attach(workbook);
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null,
            object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            var workbook = JsonConvert.DeserializeObject<Workbook>(File.ReadAllText(Filename));
            workbook.Name = Path.GetFileName(Filename);
            workbook.FullName = Path.GetFullPath(Filename);
            workbook.ReadOnly = ReadOnly is true;
            return Attach(workbook);
        }

        private Workbook Attach(Workbook workbook)
        {
            workbook.Application = _application;
            workbook.Window = new Window { Caption = workbook.Name };
            foreach (var sheet in workbook.Sheets) sheet.Workbook = workbook;
            workbook.ActiveSheet = workbook.Sheets.First();
            _workbooks.Add(workbook);
            _application.ActiveWorkbook = workbook;
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            _workbooks.Remove(workbook);
            if (_application.ActiveWorkbook == workbook) _application.ActiveWorkbook = _workbooks.LastOrDefault();
        }

        public IEnumerator<Workbook> GetEnumerator() => _workbooks.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Window
    {
        public object Caption { get; set; }
        public bool Visible { get; set; } = true;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Workbook
    {
        [JsonProperty] internal List<Worksheet> Sheets = new List<Worksheet>();

        public Application Application { get; internal set; }
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public object ActiveSheet { get; internal set; }
        internal Window Window { get; set; }
        public Sheets Worksheets => new Sheets(this);

        public void Save()
        {
            if (ReadOnly) throw new COMException($"'{Name}' is read-only.");
            if (FullName != null) SaveCopyAs(FullName);
        }

        public void SaveCopyAs(object Filename) => File.WriteAllText((string)Filename, JsonConvert.SerializeObject(this));

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // Unless SaveChanges is true the workbook closes unsaved; Excel asks the user about
            // unsaved changes when the argument is omitted and DisplayAlerts is on.
            if (SaveChanges is true) Save();
            Application.Workbooks.Remove(this);
        }

        internal Worksheet AddSheet(string name, int index)
        {
            var sheet = new Worksheet { Name = name, Workbook = this };
            Sheets.Insert(index, sheet);
            return sheet;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _workbook.Sheets.Count;

        /// <summary>A sheet by its one-based position.</summary>
        public Worksheet this[object index] => _workbook.Sheets[Convert.ToInt32(index) - 1];

        /// <summary>Adds a sheet named "SheetN" after the one given (or before the active one) and activates it.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so exactly one worksheet is added, where Excel adds
            // Count sheets.
            var sheets = _workbook.Sheets;
            int index = After is Worksheet after ? sheets.IndexOf(after) + 1
                : sheets.IndexOf((Before as Worksheet) ?? (Worksheet)_workbook.ActiveSheet);
            var name = Enumerable.Range(1, sheets.Count + 1).Select(n => $"Sheet{n}").First(n => sheets.All(s => s.Name != n));
            var sheet = _workbook.AddSheet(name, index);
            _workbook.ActiveSheet = sheet;
            return sheet;
        }

        public IEnumerator GetEnumerator() => _workbook.Sheets.GetEnumerator();
    }

    /// <summary>One cell's stored state.</summary>
    internal class Cell
    {
        public object Value { get; set; }
        public string Formula { get; set; }
        public bool Locked { get; set; } = true;
        public bool FormulaHidden { get; set; }
        public object Color { get; set; } = 16777215;
        public object Pattern { get; set; } = -4142;
        public object BorderColor { get; set; }
        public object FontColor { get; set; }
        public bool Bold { get; set; }
        public bool WrapText { get; set; }
        public string Comment { get; set; }

        public Cell Clone() => (Cell)MemberwiseClone();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Worksheet
    {
        /// <summary>Cells by A1 address ("B2").</summary>
        [JsonProperty] internal Dictionary<string, Cell> CellStore = new Dictionary<string, Cell>();
        /// <summary>Sheet-scoped names: local name to A1 address.</summary>
        [JsonProperty] internal Dictionary<string, string> NameStore = new Dictionary<string, string>();
        [JsonProperty] public bool ProtectContents { get; internal set; }
        [JsonProperty] public string Name { get; set; }

        public Workbook Workbook { get; internal set; }
        public Application Application => Workbook.Application;
        public Range Cells => new Range(this, new[] { (1, 1, 1048576, 16384) });
        public Range Range => Cells;
        public Names Names => new Names(this);

        public event DocEvents_SelectionChangeEventHandler SelectionChange;

        public void Activate()
        {
            Workbook.ActiveSheet = this;
            Application.ActiveWorkbook = Workbook;
        }

        /// <summary>Removes the sheet; when it was active, the sheet now at its place becomes active.
        /// As in Excel, the last sheet of a workbook cannot be deleted.</summary>
        public void Delete()
        {
            var sheets = Workbook.Sheets;
            // No confirmation is asked here, whereas Excel asks before deleting when DisplayAlerts
            // is true.
            if (sheets.Count == 1) throw new COMException("A workbook must contain at least one visible worksheet.");
            int index = sheets.IndexOf(this);
            sheets.Remove(this);
            if (Workbook.ActiveSheet == this) Workbook.ActiveSheet = sheets[Math.Min(index, sheets.Count - 1)];
        }

        /// <summary>Copies this sheet, cells and names, in front of the sheet given and activates the copy.</summary>
        public void Copy(object Before = null, object After = null)
        {
            // Before or After must be given here; Excel copies the sheet into a new workbook when
            // both are omitted.
            var target = (Worksheet)(Before ?? After);
            // The copy keeps the same name, so a workbook can end up with two sheets of one name;
            // Excel renames a copy in the same workbook, as in Sheet1 (2).
            var copy = target.Workbook.AddSheet(Name, target.Workbook.Sheets.IndexOf(target) + (Before == null ? 1 : 0));
            copy.ProtectContents = ProtectContents;
            copy.NameStore = new Dictionary<string, string>(NameStore);
            copy.CellStore = CellStore.ToDictionary(c => c.Key, c => c.Value.Clone());
            target.Workbook.ActiveSheet = copy;
        }

        internal Cell CellAt(int row, int column, bool create)
        {
            var address = Range.ColumnName(column) + row;
            if (!CellStore.TryGetValue(address, out var cell) && create) CellStore[address] = cell = new Cell();
            return cell;
        }

        internal void RaiseSelectionChange(Range target) => SelectionChange?.Invoke(target);
    }

    public interface Name
    {
        string Name { get; }
        Range RefersToRange { get; }
    }

    internal class SheetName : Name
    {
        internal SheetName(Worksheet sheet, string localName)
        {
            _sheet = sheet;
            _localName = localName;
        }

        private readonly Worksheet _sheet;
        private readonly string _localName;

        /// <summary>"Sheet!Local", the sheet's name quoted when it holds a space, as Excel writes it.</summary>
        public string Name => (_sheet.Name.Contains(" ") ? $"'{_sheet.Name}'" : _sheet.Name) + "!" + _localName;
        public Range RefersToRange => _sheet.Cells[_sheet.NameStore[_localName]];
    }

    public class Names : IEnumerable
    {
        private readonly Worksheet _sheet;

        internal Names(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>A name by its "Sheet!Local" text or its local part; throws when the sheet has no such name.</summary>
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            var localName = ((string)Index).Split('!').Last();
            if (!_sheet.NameStore.ContainsKey(localName)) throw new COMException($"No name '{Index}'.");
            return new SheetName(_sheet, localName);
        }

        public IEnumerator GetEnumerator() => _sheet.NameStore.Keys.Select(n => new SheetName(_sheet, n)).GetEnumerator();
    }

    public class Comment
    {
        private readonly Cell _cell;

        internal Comment(Cell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// The arguments are ignored, so this only reads; Excel's Text sets the comment's text when
        /// Text is passed.
        /// </summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null) => _cell.Comment;
        public void Delete() => _cell.Comment = null;
    }

    public class Interior
    {
        private readonly Range _range;
        internal Interior(Range range) => _range = range;
        /// <summary>
        /// Getters here read the top-left cell only, and likewise in Font and Borders; Excel
        /// returns null when the cells differ.
        /// </summary>
        public object Color { get => _range.First().Color; set => _range.ForEachCell(true, c => c.Color = value); }
        public object Pattern { get => _range.First().Pattern; set => _range.ForEachCell(true, c => c.Pattern = value); }
    }

    public class Font
    {
        private readonly Range _range;
        internal Font(Range range) => _range = range;
        public object Color { get => _range.First().FontColor; set => _range.ForEachCell(true, c => c.FontColor = value); }
        public object Bold { get => _range.First().Bold; set => _range.ForEachCell(true, c => c.Bold = (bool)value); }
    }

    public class Borders
    {
        private readonly Range _range;
        internal Borders(Range range) => _range = range;
        public object Color { get => _range.First().BorderColor; set => _range.ForEachCell(true, c => c.BorderColor = value); }
    }

    /// <summary>Rows or Columns of a range: how many, and AutoFit (widths are not modelled).</summary>
    public class RangeLines
    {
        internal RangeLines(int count) => Count = count;
        public int Count { get; }
        public object AutoFit() => true;
    }

    /// <summary>Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle].</summary>
    public class RangeAddress
    {
        private readonly Range _range;
        internal RangeAddress(Range range) => _range = range;

        /// <summary>
        /// ReferenceStyle is ignored and A1 text is always written, while Excel writes R1C1 text
        /// for xlR1C1.
        /// </summary>
        public string this[object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1] =>
            string.Join(",", _range.Areas.Select(a =>
            {
                string Cell(int row, int column) => (ColumnAbsolute is false ? "" : "$") + Range.ColumnName(column) + (RowAbsolute is false ? "" : "$") + row;
                return a.Row1 == a.Row2 && a.Column1 == a.Column2 ? Cell(a.Row1, a.Column1) : Cell(a.Row1, a.Column1) + ":" + Cell(a.Row2, a.Column2);
            }));
    }

    /// <summary>One or more rectangular areas of a sheet; enumerates its cells as one-cell ranges.</summary>
    public class Range : IEnumerable
    {
        internal readonly List<(int Row1, int Column1, int Row2, int Column2)> Areas;

        internal Range(Worksheet sheet, IEnumerable<(int, int, int, int)> areas)
        {
            Worksheet = sheet;
            Areas = areas.ToList();
        }

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public Range Cells => this;
        /// <summary>
        /// A count over int.MaxValue is cut to it here; Excel raises an overflow error.
        /// </summary>
        public int Count => (int)Math.Min(CountLarge, int.MaxValue);
        public long CountLarge => Areas.Sum(a => (long)(a.Row2 - a.Row1 + 1) * (a.Column2 - a.Column1 + 1));
        public int Row => Areas[0].Row1;
        public int Column => Areas[0].Column1;
        public RangeLines Rows => new RangeLines(Areas[0].Row2 - Areas[0].Row1 + 1);
        public RangeLines Columns => new RangeLines(Areas[0].Column2 - Areas[0].Column1 + 1);
        public RangeAddress Address => new RangeAddress(this);
        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);

        /// <summary>
        /// Range["A2"], Range["A2", "B2"] and Range["B1:D1"] name cells of the sheet; Cells[row, column]
        /// counts from this range's top-left cell, one-based.
        /// </summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                // Address text names cells of the whole sheet here, while Excel reads it relative
                // to the range: for B2:C3, A1 means B2 in Excel and A1 here.
                if (Cell1 is string address)
                {
                    var areas = address.Split(',').Select(ParseArea).ToList();
                    if (Cell2 is string address2)
                    {
                        var second = ParseArea(address2);
                        areas[0] = (Math.Min(areas[0].Item1, second.Item1), Math.Min(areas[0].Item2, second.Item2),
                            Math.Max(areas[0].Item3, second.Item3), Math.Max(areas[0].Item4, second.Item4));
                    }

                    return new Range(Worksheet, areas);
                }

                // With one index, Cell2 becomes 0, the column left of the range; Excel's Cells[n]
                // counts n cells across the rows instead.
                int row = Row + Convert.ToInt32(Cell1) - 1, column = Column + Convert.ToInt32(Cell2) - 1;
                return new Range(Worksheet, new[] { (row, column, row, column) });
            }
        }

        /// <summary>The first cell's value for one cell; a [row, column] array, one-based, for more.</summary>
        public dynamic Value
        {
            get => Value2;
            set => Value2 = value;
        }

        public object Value2
        {
            get
            {
                if (Count == 1) return First().Value;
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { Rows.Count, Columns.Count }, new[] { 1, 1 });
                foreach (var (row, column) in CellAddresses()) values[row - Row + 1, column - Column + 1] = Worksheet.CellAt(row, column, false)?.Value;
                return values;
            }
            // An array value is stored whole in every cell; Excel spreads a two-dimensional array
            // over the cells.
            set => ForEachCell(true, c =>
            {
                c.Value = value;
                c.Formula = null;
            });
        }

        /// <summary>Text that starts with "=" is a formula (kept, not calculated); other text is a value.</summary>
        public object Formula
        {
            // Reads only the top-left cell; Excel gives an array of formulas for a range of
            // several cells.
            get => First().Formula ?? Convert.ToString(First().Value) ?? "";
            set => ForEachCell(true, c =>
            {
                var text = Convert.ToString(value);
                c.Formula = text.StartsWith("=") ? text : null;
                c.Value = text.StartsWith("=") ? null : value;
            });
        }

        public object HasFormula => Mixed(c => c.Formula != null);
        public object FormulaHidden => Mixed(c => c.FormulaHidden);
        public object WrapText { get => Mixed(c => c.WrapText); set => ForEachCell(true, c => c.WrapText = (bool)value); }

        /// <summary>False when the sheet is protected and any cell of the range is locked.</summary>
        public bool AllowEdit => !Worksheet.ProtectContents || CellAddresses().All(a => !(Worksheet.CellAt(a.Row, a.Column, false)?.Locked ?? true));

        public Comment Comment => First().Comment == null ? null : new Comment(First());

        public Comment AddComment(object Text = null)
        {
            var cell = Worksheet.CellAt(Row, Column, true);
            if (cell.Comment != null) throw new COMException("The cell already has a comment.");
            cell.Comment = Convert.ToString(Text);
            return new Comment(cell);
        }

        public object ClearFormats()
        {
            ForEachCell(false, c =>
            {
                var blank = new Cell();
                c.Color = blank.Color;
                c.Pattern = blank.Pattern;
                c.BorderColor = blank.BorderColor;
                c.FontColor = blank.FontColor;
                c.Bold = blank.Bold;
                c.WrapText = blank.WrapText;
            });
            return true;
        }

        /// <summary>The range's cells that hold formulas; throws COMException when none does.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var cells = CellAddresses().Where(a =>
            {
                var cell = Worksheet.CellAt(a.Row, a.Column, false);
                return cell?.Formula != null;
            }).ToList();
            if (cells.Count == 0) throw new COMException("No cells were found.");
            return new Range(Worksheet, cells.Select(c => (c.Row, c.Column, c.Row, c.Column)));
        }

        /// <summary>Inserts blank cells where the first area stands, moving the cells below it down by its height.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // Shift is ignored and cells always move down, and formulas and names keep their
            // addresses; Excel moves cells right for xlShiftToRight and updates references.
            var (row1, column1, row2, column2) = Areas[0];
            int height = row2 - row1 + 1;
            var moved = Worksheet.CellStore.Select(c => (Address: ParseArea(c.Key), Cell: c.Value))
                .Where(c => c.Address.Item1 >= row1 && c.Address.Item2 >= column1 && c.Address.Item2 <= column2)
                .ToList();
            foreach (var c in moved) Worksheet.CellStore.Remove(ColumnName(c.Address.Item2) + c.Address.Item1);
            foreach (var c in moved) Worksheet.CellStore[ColumnName(c.Address.Item2) + (c.Address.Item1 + height)] = c.Cell;
            return true;
        }

        /// <summary>Makes this range the selection and raises its sheet's SelectionChange.</summary>
        public object Select()
        {
            // Activates the sheet first; Excel fails to select a range on a sheet that is not
            // active.
            Worksheet.Activate();
            Application.Selection = this;
            Worksheet.RaiseSelectionChange(this);
            return true;
        }

        public IEnumerator GetEnumerator() => CellAddresses().Select(a => this.Worksheet.Cells[a.Row, a.Column]).GetEnumerator();

        internal IEnumerable<(int Row, int Column)> CellAddresses()
        {
            // A whole sheet's range holds more cells than can be listed: only the stored ones are visited.
            if (CountLarge > 1000000)
            {
                return Worksheet.CellStore.Keys.Select(ParseArea)
                    .Where(a => Areas.Any(r => a.Item1 >= r.Row1 && a.Item1 <= r.Row2 && a.Item2 >= r.Column1 && a.Item2 <= r.Column2))
                    .Select(a => (a.Item1, a.Item2)).OrderBy(a => a.Item1).ThenBy(a => a.Item2).ToList();
            }

            return Areas.SelectMany(a => Enumerable.Range(a.Row1, a.Row2 - a.Row1 + 1)
                .SelectMany(r => Enumerable.Range(a.Column1, a.Column2 - a.Column1 + 1).Select(c => (r, c)))).Distinct().ToList();
        }

        internal Cell First() => Worksheet.CellAt(Row, Column, false) ?? new Cell();

        internal void ForEachCell(bool create, Action<Cell> action)
        {
            foreach (var (row, column) in CellAddresses())
            {
                var cell = Worksheet.CellAt(row, column, create);
                if (cell != null) action(cell);
            }
        }

        /// <summary>The value that every cell shares, or DBNull when they differ.</summary>
        private object Mixed(Func<Cell, bool> read)
        {
            var values = CellAddresses().Select(a => read(Worksheet.CellAt(a.Row, a.Column, false) ?? new Cell())).Distinct().ToList();
            return values.Count == 1 ? values[0] : (object)DBNull.Value;
        }

        internal static string ColumnName(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        /// <summary>"$B$2" or "A1:C3" as (row1, column1, row2, column2).</summary>
        internal static (int, int, int, int) ParseArea(string address)
        {
            var cells = address.Replace("$", "").Split(':').Select(part =>
            {
                var match = Regex.Match(part.Trim(), "^([A-Za-z]+)([0-9]+)$");
                if (!match.Success) throw new COMException($"'{address}' is not a cell address.");
                int column = match.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
                return (Row: int.Parse(match.Groups[2].Value), Column: column);
            }).ToList();
            return (cells.Min(c => c.Row), cells.Min(c => c.Column), cells.Max(c => c.Row), cells.Max(c => c.Column));
        }
    }
}
