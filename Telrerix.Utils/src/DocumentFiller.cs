/*
 * Loads a .docx template through Spire.Doc, finds a table in its first section and adds one
 * formatted row per RowModel. GetColor compares each result with its Min/Max range, writes the low
 * or high trend text back onto the model and picks a text colour. addRows then writes the tag,
 * result, trend and range into borderless cells. When both bounds exist, it also draws a 30-cell
 * strip: the colour picks one of three ten-cell segments and getSpaceNumber picks the cell inside
 * it. The segment choice compares against the shared red and blue fields, so GetColor must return
 * exactly those values.
 */
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Interface;
using System;
using System.Collections.Generic;
using System.Drawing;
namespace Telrerix.Utils
{
    public class DocumentFiller{
        /// <summary>
        /// The file is always parsed as Docx, whatever its extension; the stream is closed as soon
        /// as loading ends.
        /// </summary>
        public static Spire.Doc.Document getDocument(string path) {
            Spire.Doc.Document doc = new Spire.Doc.Document();
            
            using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
                doc.LoadFromStream(stream, Spire.Doc.FileFormat.Docx);
          
            return doc;
        }

        /// <summary>
        /// Returns table i of the first section, or null when the lookup throws (no section, or an
        /// index out of range), so callers must check for null.
        /// </summary>
        public static ITable getTable(Spire.Doc.Document doc, int i) {
            ITable table = null;
            try {
                table = doc.Sections[0].Tables[i] as ITable; 
            }catch {
                table = null;
            }

            return table;
        }
        /**
          * 向指定的表单添加多行数据
          * */
        public static void addRows(ITable table, int size) {
            // Appends size empty rows; zero or a negative size adds nothing.
            for(int i = 0; i < size; i++) {
                table.AddRow();
            }
        }


        /// <summary>
        /// Below Min gives blue and sets Trend to l; above Max gives red and sets Trend to h;
        /// inside the range gives null and clears Trend. If either bound is null, Trend is left as
        /// it was and null is returned. Example: Min 3, Max 8, Result 2 gives Trend = l and blue.
        /// </summary>
        public static Color? GetColor(model.RowModel rm, string l, string h)
        {
            Color? color = null;
            if(rm.Min != null && rm.Max != null)
            {
                if (rm.Result < rm.Min)
                {
                    rm.Trend = l;
                    color = blue;
                }else if (rm.Result > rm.Max) {
                    rm.Trend = h;
                    color = red;
                }
                else
                {
                    rm.Trend = null;
                }
            }

            return color;
        }

        /// <summary>
        /// addRows compares a row's colour with red and blue to choose the strip segment; green
        /// fills the marker only when the colour is null, that is, when the result is in range.
        /// </summary>
        private static Color red = Color.FromArgb(255,0,0);
        private static  Color blue = Color.FromArgb(0, 176, 240);
        private static  Color green = Color.FromArgb(0, 176, 80);
        /**
         * 向指定的表单中添加多行数据
         * */
        public static void addRows(ITable table, List<model.RowModel> ls, string l, string h) {
            // i counts the rows written; each row goes to position 2 + i, so the table's first two
            // rows stay above the data in list order.
            int i = 0;
            foreach(model.RowModel rm in ls) {
                Color? c = GetColor(rm, l, h);

                //添加普通数据行
                int index = 2 + i++;
                // The new row's own borders are cleared before it is inserted at index, and its
                // cells are then read back through table.Rows[index].
                TableRow tableRow = table.AddRow(false, true);
                //去除格子的边框
                tableRow.RowFormat.Borders.Top.BorderType = BorderStyle.None;
                tableRow.RowFormat.Borders.Top.Color = Color.White;

                tableRow.RowFormat.Borders.Bottom.BorderType = BorderStyle.None;
                tableRow.RowFormat.Borders.Bottom.Color = Color.White;

                tableRow.RowFormat.Borders.Left.BorderType = BorderStyle.None;
                tableRow.RowFormat.Borders.Left.Color = Color.White;

                tableRow.RowFormat.Borders.Right.BorderType = BorderStyle.None;
                tableRow.RowFormat.Borders.Right.Color = Color.White;

                table.Rows.Insert(index, tableRow);
                TableCell cell = table.Rows[index].Cells[0];
                // The tag is bold and takes the row colour only when the result is out of range;
                // in range it keeps the default text colour.
                SetCharacterFormat(cell.AddParagraph().AppendText(rm.Tag), "Microsoft JhengHei", 10, true, c);
                CleanBorders(cell);

                TableCell cellResult = table.Rows[index].Cells[1];
                // The text is an optional "*", the optional Flag, the result rounded to two
                // places, then the unit. Example: startTag true, Flag "<", Result 3.14159, Unit
                // "g/L" gives "*<3.14g/L".
                string result = "";
                if (rm.startTag)
                {
                    result += "*";
                }
                if (!string.IsNullOrEmpty(rm.Flag))
                {
                    result += rm.Flag;
                }
                result += Math.Round(rm.Result, 2);
                result += rm.Unit;

                SetCharacterFormat(cellResult.AddParagraph().AppendText(result), "Microsoft JhengHei", 10, false, c);

                CleanBorders(cellResult);

                TableCell unitCell = table.Rows[index].Cells[2];
                // Only out-of-range rows have a Trend after GetColor, so in-range rows leave this
                // cell empty.
                if (!string.IsNullOrEmpty(rm.Trend))
                {
                    SetCharacterFormat(unitCell.AddParagraph().AppendText(rm.Trend), "Microsoft JhengHei", 10, false, c);
                }
                CleanBorders(unitCell);

                if (rm.Min != null && rm.Max != null)
                {
                    //添加图

                    TableCell cellPicture = table.Rows[index].Cells[3];
                    // The range text is Min and Max rounded to two places, e.g. "3-8"; the casts
                    // rely on the null check just above.
                    string range = Math.Round((double)rm.Min, 2) + "-" + Math.Round((double)rm.Max, 2);
                    SetCharacterFormat(cellPicture.AddParagraph().AppendText(range), "Microsoft JhengHei", 10, false, c);
                    CleanBorders(cellPicture);

                    //水平合并单元格
                    table.ApplyHorizontalMerge(index, 4, 6);

                    //在该单元格添加一个表格
                    TableCell subCell = table.Rows[index].Cells[4];
                    // Zero padding lets the nested strip fill the whole merged cell.
                    subCell.CellFormat.Paddings.Left = 0;
                    subCell.CellFormat.Paddings.Right = 0;
                    Spire.Doc.Table subTable = subCell.AddTable(false);

                    // One row of 30 cells at an exact height of 12, read as three ten-cell
                    // segments: below range, in range, above range.
                    subTable.ResetCells(1, 30);
                    subTable.Rows[0].Height = 12;
                    subTable.Rows[0].HeightType = TableRowHeightType.Exactly;

                    //遍历这个表格中的单元格设置每个单元格的纵向线条
                    for (int j = 0; j < subTable.Rows[0].Cells.Count; j++)
                    {
                        // setBorders draws the top and bottom lines on every cell, dividers at
                        // cells 0, 10 and 20, and a right edge on cell 29.
                        setBorders(subTable.Rows[0].Cells[j],j);
                    }

                    //根据计算位置设置偏移
                    int start = 10;
                    // The segment start comes from the colour: blue 0, red 20, otherwise 10.
                    // Example: an in-range result with space 5 fills cell 15 green.
                    if (c == blue)
                    {
                        start = 0;
                    }
                    else if (c == red)
                    {
                        start = 20;
                    }
                    // getSpaceNumber returns 0 to 9, so start + space stays within the 30 cells.
                    int space = getSpaceNumber(rm);

                    subTable.Rows[0].Cells[start + space].CellFormat.BackColor = c == null ? green : (Color)c;
                }
                //给没有图的单元格加线条
                for (int j = 3; j < 7; j++)
                {
                    // Runs for every row, with or without a range, clearing the borders of cells 3
                    // to 6.
                    CleanBorders(table.Rows[index].Cells[j]);
                }

            }
        }

        /// <summary>
        /// Sets the font name, size and weight; when color is null the text colour is not touched.
        /// </summary>
        private static void SetCharacterFormat(TextRange range, string name, int size, bool isBold, Color? color) {
            range.CharacterFormat.FontName = name;
            range.CharacterFormat.FontSize = size;
            range.CharacterFormat.Bold = isBold;

            if(color != null)
            {
                range.CharacterFormat.TextColor = (Color)color;
            }
        }
        /**
         * 设置每个表格的边框都是白色线条并且宽度都为0
         * */
        private static void CleanBorders(TableCell tc) {
            //上下左右边框的类型设置为Non，颜色设置为白色
            tc.CellFormat.Borders.Bottom.BorderType = BorderStyle.None;
            tc.CellFormat.Borders.Bottom.Color = Color.White;

            tc.CellFormat.Borders.Top.BorderType = BorderStyle.None;
            tc.CellFormat.Borders.Top.Color = Color.White;

            tc.CellFormat.Borders.Left.BorderType = BorderStyle.None;
            tc.CellFormat.Borders.Left.Color = Color.White;

            tc.CellFormat.Borders.Right.BorderType = BorderStyle.None;
            tc.CellFormat.Borders.Right.Color = Color.White;

            //设置边框线的宽度为0
            tc.CellFormat.Borders.Top.LineWidth = 0f;
            tc.CellFormat.Borders.Bottom.LineWidth = 0f;
            tc.CellFormat.Borders.Left.LineWidth = 0f;
            tc.CellFormat.Borders.Right.LineWidth = 0f;
        }


        /// <summary>
        /// Each cell gets a 1-point black top and bottom. A left line is drawn only when index is a
        /// multiple of 10, which marks the three segments. Only cell 29 gets a right edge, at 0.1
        /// width; all other sides are set to None and white.
        /// </summary>
        private static void setBorders(TableCell tc,int index)
        {
            tc.CellFormat.Borders.Bottom.BorderType = BorderStyle.Thick;
            tc.CellFormat.Borders.Bottom.LineWidth = 1f;
            tc.CellFormat.Borders.Bottom.Color = Color.Black;

            tc.CellFormat.Borders.Top.BorderType = BorderStyle.Thick;
            tc.CellFormat.Borders.Top.LineWidth = 1f;
            tc.CellFormat.Borders.Top.Color = Color.Black;

            if (index % 10 == 0)
            {
                tc.CellFormat.Borders.Left.BorderType = BorderStyle.Thick;
                tc.CellFormat.Borders.Left.LineWidth = 1f;
                tc.CellFormat.Borders.Left.Color = Color.Black;
            }
            else
            {
                tc.CellFormat.Borders.Left.BorderType = BorderStyle.None;
                tc.CellFormat.Borders.Left.LineWidth = 0f;
                tc.CellFormat.Borders.Left.Color = Color.White;
            }

            if (index == 29)
            {
                tc.CellFormat.Borders.Right.BorderType = BorderStyle.Thick;
                tc.CellFormat.Borders.Right.LineWidth = 0.1f;
                tc.CellFormat.Borders.Right.Color = Color.Black;
            }
            else
            {
                tc.CellFormat.Borders.Right.BorderType = BorderStyle.None;
                tc.CellFormat.Borders.Right.LineWidth = 0f;
                tc.CellFormat.Borders.Right.Color = Color.White;
            }
        }




        //根据检测值发挥整条线上偏移的表格数
        private static int getSpaceNumber(model.RowModel rm) {
            // offset is one tenth of the range width, and each loop walks in these steps. It is
            // called only when both bounds are present. If Min equals Max, offset is 0 and the
            // results are 0 below, 9 above and 9 in range.
            double offset = Math.Abs((double)(rm.Max - rm.Min) / 10);
            // Walks down from Min and returns 9 - i at the first step below the result, so values
            // just under Min sit next to the normal segment. Since Result < Min, i = 0 never
            // matches and the highest value returned is 8. Example: Min 3, Max 8, offset 0.5,
            // Result 2.2: 3 and 2.5 fail, 2.0 matches at i = 2, giving 7. Results ten or more
            // steps down give 0.
            if (rm.Result < rm.Min)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (rm.Min - offset * i < rm.Result)
                    {
                        return 9 - i;
                    }
                }
                return 0;
            }
            else if (rm.Result > rm.Max)
            {
                // Returns the first i where Max + offset*i passes the result; i = 0 never matches,
                // so the lowest value is 1. Example: Result 8.2 gives 1 (8.5 > 8.2). Results ten
                // or more steps above give 9.
                for (int i = 0; i < 10; i++)
                {
                    if (rm.Max + offset * i > rm.Result)
                    {
                        return i;
                    }
                }
                return 9;
            }
            else
            {
                // Example: Min 3, Max 8, Result 5: 5.0 > 5 fails, 5.5 matches, so i = 5. Result
                // equal to Min gives 1; equal to Max gives 9.
                for (int i = 0; i < 10; i++)
                {
                    if (rm.Min + offset * i > rm.Result)
                    {
                        return i;
                    }
                }
                return 9;
            }

        }
    }

}
