// Stand-in for Spire.Doc (not served here): tables, rows, cells and their formatting over
// DocumentFormat.OpenXml, written from the project's callers. Sizes are in points.
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using Spire.Doc.Collections;
using Spire.Doc.Documents;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Interface
{
    /// <summary>
    /// Spire.Doc's ITable has far more members; only these five are declared here.
    /// </summary>
    public interface ITable
    {
        TableRow FirstRow { get; }
        RowCollection Rows { get; }
        TableRow AddRow();
        TableRow AddRow(bool isCopyFormat, bool autoPopulateCells);
        void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex);
    }

    /// <summary>
    /// Spire.Doc's IParagraph has far more members; only these two are declared here.
    /// </summary>
    public interface IParagraph
    {
        string Text { get; set; }
        Fields.TextRange AppendText(string text);
    }
}

namespace Spire.Doc
{
    public class Table : ITable
    {
        internal Table(W.Table element) { Element = element; }

        internal W.Table Element { get; }

        public RowCollection Rows => new RowCollection(Element);

        public TableRow FirstRow => Rows.Count > 0 ? Rows[0] : null;

        public TableRow AddRow() { return AddRow(true, true); }

        /// <summary>Appends a row with as many cells as the last row, each holding an empty paragraph.</summary>
        public TableRow AddRow(bool isCopyFormat, bool autoPopulateCells)
        {
            W.TableRow last = Element.Elements<W.TableRow>().LastOrDefault();
            W.TableRow row;
            if (isCopyFormat && last != null)
            {
                row = (W.TableRow)last.CloneNode(true);
                foreach (W.TableCell cell in row.Elements<W.TableCell>())
                {
                    foreach (OpenXmlElement child in cell.ChildElements.Where(c => !(c is W.TableCellProperties)).ToList()) child.Remove();
                    cell.AppendChild(new W.Paragraph());
                }
            }
            else
            {
                row = new W.TableRow();
                if (autoPopulateCells && last != null)
                    foreach (W.TableCell cell in last.Elements<W.TableCell>())
                    {
                        var width = cell.TableCellProperties?.TableCellWidth;
                        row.AppendChild(new W.TableCell(new W.TableCellProperties(width == null ? new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto } : (W.TableCellWidth)width.CloneNode(true)), new W.Paragraph()));
                    }
            }
            Element.AppendChild(row);
            return new TableRow(row);
        }

        /// <summary>Merges the cells from start to end of the row into one (the cells stay, marked as merged).</summary>
        public void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex)
        {
            CellCollection cells = Rows[rowIndex].Cells;
            for (int i = startCellIndex; i <= endCellIndex; i++)
                cells[i].Properties.HorizontalMerge = new W.HorizontalMerge { Val = i == startCellIndex ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
        }

        /// <summary>Replaces the rows with rows x columns empty cells of equal width.</summary>
        public void ResetCells(int rowsNum, int columnsNum)
        {
            foreach (W.TableRow r in Element.Elements<W.TableRow>().ToList()) r.Remove();
            // the width of the cell that holds the table, with the cells merged into it
            W.TableCell parent = Element.Ancestors<W.TableCell>().FirstOrDefault();
            var span = parent == null ? new W.TableCell[0] : new[] { parent }.Concat(parent.ElementsAfter().OfType<W.TableCell>()
                .TakeWhile(c => c.TableCellProperties?.HorizontalMerge?.Val?.Value == W.MergedCellValues.Continue));
            int total = span.Sum(c => int.TryParse(c.TableCellProperties?.TableCellWidth?.Width?.Value, out int w) ? w : 0);
            if (total == 0) total = 5000;
            int each = total / columnsNum;
            Element.GetFirstChild<W.TableGrid>()?.Remove();
            var grid = new W.TableGrid(Enumerable.Range(0, columnsNum).Select(i => new W.GridColumn { Width = each.ToString() }));
            Element.InsertAfter(grid, Element.GetFirstChild<W.TableProperties>());
            for (int r = 0; r < rowsNum; r++)
                Element.AppendChild(new W.TableRow(Enumerable.Range(0, columnsNum).Select(i =>
                    new W.TableCell(new W.TableCellProperties(new W.TableCellWidth { Width = each.ToString(), Type = W.TableWidthUnitValues.Dxa }), new W.Paragraph()))));
        }
    }

    public class TableRow
    {
        internal TableRow(W.TableRow element) { Element = element; }

        internal W.TableRow Element { get; }

        public CellCollection Cells => new CellCollection(Element.Elements<W.TableCell>().Select(c => new TableCell(c)));

        public RowFormat RowFormat => new RowFormat(Element);

        private W.TableRowProperties RowProperties
        {
            get
            {
                if (Element.TableRowProperties == null) Element.InsertAfter(new W.TableRowProperties(), Element.TablePropertyExceptions);
                return Element.TableRowProperties;
            }
        }

        private W.TableRowHeight RowHeight => RowProperties.GetFirstChild<W.TableRowHeight>() ?? RowProperties.AppendChild(new W.TableRowHeight());

        public float Height
        {
            get { return (RowHeight.Val?.Value ?? 0) / 20f; }
            set { RowHeight.Val = (uint)(value * 20); }
        }

        public TableRowHeightType HeightType
        {
            get { return RowHeight.HeightType?.Value == W.HeightRuleValues.Exact ? TableRowHeightType.Exactly : RowHeight.HeightType?.Value == W.HeightRuleValues.Auto ? TableRowHeightType.Auto : TableRowHeightType.AtLeast; }
            set { RowHeight.HeightType = value == TableRowHeightType.Exactly ? W.HeightRuleValues.Exact : value == TableRowHeightType.Auto ? W.HeightRuleValues.Auto : W.HeightRuleValues.AtLeast; }
        }
    }

    public class TableCell
    {
        internal TableCell(W.TableCell element) { Element = element; }

        internal W.TableCell Element { get; }

        internal W.TableCellProperties Properties => Element.TableCellProperties ?? Element.PrependChild(new W.TableCellProperties());

        public CellFormat CellFormat => new CellFormat(Properties);

        public ParagraphCollection Paragraphs => new ParagraphCollection(Element.Elements<W.Paragraph>().Select(p => new Paragraph(p)));

        /// <summary>Adds a paragraph; a cell that holds only one empty paragraph gets that one.</summary>
        public Paragraph AddParagraph()
        {
            var content = Element.ChildElements.Where(c => !(c is W.TableCellProperties)).ToList();
            if (content.Count == 1 && content[0] is W.Paragraph only && !only.Elements<W.Run>().Any()) return new Paragraph(only);
            return new Paragraph(Element.AppendChild(new W.Paragraph()));
        }

        /// <summary>Adds an empty table to the cell, before the paragraph that must end a cell.</summary>
        public Table AddTable(bool showBorder)
        {
            var borders = new W.TableBorders(
                new W.TopBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil },
                new W.LeftBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil },
                new W.BottomBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil },
                new W.RightBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil },
                new W.InsideHorizontalBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil },
                new W.InsideVerticalBorder { Val = showBorder ? W.BorderValues.Single : W.BorderValues.Nil });
            var table = new W.Table(new W.TableProperties(new W.TableWidth { Width = "5000", Type = W.TableWidthUnitValues.Pct }, borders,
                new W.TableLayout { Type = W.TableLayoutValues.Fixed }), new W.TableGrid());
            W.Paragraph last = Element.Elements<W.Paragraph>().LastOrDefault();
            if (last != null && !last.Elements<W.Run>().Any()) Element.InsertBefore(table, last);
            else { Element.AppendChild(table); Element.AppendChild(new W.Paragraph()); }
            return new Table(table);
        }
    }
}

namespace Spire.Doc.Formatting
{
    public class RowFormat
    {
        private readonly W.TableRow row;
        internal RowFormat(W.TableRow row) { this.row = row; }

        /// <summary>The row's own borders (table property exceptions of the row).</summary>
        public Borders Borders
        {
            get
            {
                if (row.TablePropertyExceptions == null) row.PrependChild(new W.TablePropertyExceptions());
                W.TablePropertyExceptions ex = row.TablePropertyExceptions;
                if (ex.TableBorders == null) ex.TableBorders = new W.TableBorders();
                return new Borders(ex.TableBorders);
            }
        }
    }

    public class CellFormat
    {
        private readonly W.TableCellProperties props;
        internal CellFormat(W.TableCellProperties props) { this.props = props; }

        public Borders Borders
        {
            get
            {
                if (props.TableCellBorders == null) props.TableCellBorders = new W.TableCellBorders();
                return new Borders(props.TableCellBorders);
            }
        }

        public Paddings Paddings
        {
            get
            {
                if (props.TableCellMargin == null) props.TableCellMargin = new W.TableCellMargin();
                return new Paddings(props.TableCellMargin);
            }
        }

        public Color BackColor
        {
            get { return Colors.Parse(props.Shading?.Fill?.Value); }
            set { props.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = Colors.Hex(value) }; }
        }
    }

    public class Paddings
    {
        private readonly W.TableCellMargin margin;
        internal Paddings(W.TableCellMargin margin) { this.margin = margin; }

        public float Left
        {
            get { return float.Parse(margin.LeftMargin?.Width?.Value ?? "0") / 20f; }
            set { margin.LeftMargin = new W.LeftMargin { Width = ((int)(value * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa }; }
        }

        public float Right
        {
            get { return float.Parse(margin.RightMargin?.Width?.Value ?? "0") / 20f; }
            set { margin.RightMargin = new W.RightMargin { Width = ((int)(value * 20)).ToString(), Type = W.TableWidthUnitValues.Dxa }; }
        }
    }

    /// <summary>The four borders of a cell or row.</summary>
    public class Borders
    {
        private readonly OpenXmlCompositeElement parent;
        internal Borders(OpenXmlCompositeElement parent) { this.parent = parent; }

        private Border Get<T>() where T : W.BorderType, new()
        {
            T element = parent.GetFirstChild<T>();
            // Reading a border that the element lacks adds it as a single line, so a mere read
            // such as Top.BorderType changes the saved document and reports Single. Spire.Doc's
            // reads leave the document as it is.
            if (element == null) parent.AddChild(element = new T { Val = W.BorderValues.Single });
            return new Border(element);
        }

        public Border Top => Get<W.TopBorder>();
        public Border Bottom => Get<W.BottomBorder>();
        public Border Left => Get<W.LeftBorder>();
        public Border Right => Get<W.RightBorder>();
    }

    public class Border
    {
        private readonly W.BorderType element;
        internal Border(W.BorderType element) { this.element = element; }

        public BorderStyle BorderType
        {
            get { return element.Val?.Value == W.BorderValues.Thick ? BorderStyle.Thick : element.Val?.Value == W.BorderValues.Single ? BorderStyle.Single : BorderStyle.None; }
            set { element.Val = value == BorderStyle.Thick ? W.BorderValues.Thick : value == BorderStyle.Single ? W.BorderValues.Single : W.BorderValues.Nil; }
        }

        /// <summary>The width in points (stored in eighths of a point).</summary>
        public float LineWidth
        {
            get { return (element.Size?.Value ?? 0) / 8f; }
            set { element.Size = (uint)(value * 8); }
        }

        public Color Color
        {
            get { return Colors.Parse(element.Color?.Value); }
            set { element.Color = Colors.Hex(value); }
        }
    }

    internal static class Colors
    {
        public static string Hex(Color c) { return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

        public static Color Parse(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex == "auto") return Color.Empty;
            return Color.FromArgb(System.Convert.ToInt32(hex, 16) | unchecked((int)0xFF000000));
        }
    }
}
