/*
 * Binds data to Web Forms controls and reads it back. SetVal chooses between ListItemCtrl and the
 * Text property by control kind. GridCtrl.ToTable walks each GridView row, finds the controls
 * named in a ComparisonTable, reads each value by control type and converts it to the column's
 * DataType. The helpers take controls by ref but never replace them.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace TM.Controller
{
    /// <summary>
    /// 網頁控制項的資料繫結與讀取。
    /// </summary>
    public static class CtrlWebControl
    {
        /// <summary>清單選取值相符的項目，文字控制項則設定文字。</summary>
        public static void SetVal(ref Control control, string value)
        {
            // ListControl is tested first because list controls also implement ITextControl. A
            // DropDownList's Text setter throws on a value not in its items, whereas
            // SetSelectedValue leaves the selection unchanged.
            if (control is ListControl)
            {
                Control list = control;
                ListItemCtrl.SetSelectedValue(ref list, value);
            }
            else if (control is ITextControl)
            {
                ((ITextControl)control).Text = value;
            }
        }

        public static class GridCtrl
        {
            public static void SetDataSourceAndBind(ref GridView grid, object dataSource)
            {
                grid.DataSource = dataSource;
                grid.DataBind();
            }

            /// <summary>
            /// 將每一列讀回資料表：欄位依對照表，值取自列內同 ID 的控制項並依其型別轉換；空值為 DBNull。
            /// </summary>
            public static DataTable ToTable(ref GridView grid, ComparisonTable comparison)
            {
                DataTable table = new DataTable();
                foreach (ComparisonTable.Item item in comparison.Items)
                {
                    // Each mapping becomes a column whose type ClrType derives from the DataType;
                    // a repeated column name throws here.
                    table.Columns.Add(item.Column, ClrType(item.Type));
                }
                foreach (GridViewRow row in grid.Rows)
                {
                    DataRow dataRow = table.NewRow();
                    foreach (ComparisonTable.Item item in comparison.Items)
                    {
                        // FindControl searches within the row; a missing control reads as null,
                        // which Convert stores as DBNull.
                        dataRow[item.Column] = Convert(ReadControl(row.FindControl(item.ControlID)), item.Type);
                    }
                    table.Rows.Add(dataRow);
                }
                return table;
            }

            /// <summary>
            /// String and any other value map to string, which matches the fall-through in Convert.
            /// </summary>
            private static Type ClrType(DataType type)
            {
                switch (type)
                {
                    case DataType.Int: return typeof(int);
                    case DataType.Int64: return typeof(long);
                    case DataType.Bool: return typeof(bool);
                    default: return typeof(string);
                }
            }

            private static object ReadControl(Control control)
            {
                // Check boxes give bool, hidden fields and HTML inputs give their Value, and text
                // controls give Text; a DropDownList counts as a text control, so its selected
                // value is read. Anything else gives null.
                if (control is ICheckBoxControl) return ((ICheckBoxControl)control).Checked;
                if (control is HtmlInputCheckBox) return ((HtmlInputCheckBox)control).Checked;
                if (control is HiddenField) return ((HiddenField)control).Value;
                if (control is ITextControl) return ((ITextControl)control).Text;
                if (control is HtmlInputControl) return ((HtmlInputControl)control).Value;
                return null;
            }

            private static object Convert(object value, DataType type)
            {
                if (value == null)
                {
                    return DBNull.Value;
                }
                // Bool, Int and Int64 work on the trimmed text, while String keeps the original
                // text untrimmed.
                string text = value.ToString().Trim();
                if (type == DataType.String)
                {
                    return value.ToString();
                }
                if (type == DataType.Bool)
                {
                    // Only "1" or "true" in any case counts as true, so a checked box (ToString
                    // "True") is true. Empty or other text gives false, never DBNull.
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                if (text.Length == 0)
                {
                    return DBNull.Value;
                }
                // For example, " 42 " becomes int 42. Non-numeric text throws FormatException and
                // values out of range throw OverflowException.
                return type == DataType.Int64 ? (object)long.Parse(text) : int.Parse(text);
            }
        }

        public static class ListItemCtrl
        {
            /// <summary>將資料表各列附加為清單項目（文字欄、值欄以欄序指定）。</summary>
            public static void ImportItems(ref DropDownList list, DataTable table, int textColumn, int valueColumn)
            {
                foreach (DataRow row in table.Rows)
                {
                    // Items are appended after any existing ones; a DBNull cell gives empty text
                    // or value.
                    list.Items.Add(new ListItem(row[textColumn].ToString(), row[valueColumn].ToString()));
                }
            }

            /// <summary>選取值相符的項目；沒有相符項目時不變。</summary>
            public static void SetSelectedValue(ref Control control, string value)
            {
                // Throws InvalidCastException when the control is not a ListControl; a null value
                // looks up the item whose value is empty.
                ListControl list = (ListControl)control;
                ListItem item = list.Items.FindByValue(value ?? "");
                if (item != null)
                {
                    // The selection is cleared first so that a multi-select list ends with only
                    // this item selected.
                    list.ClearSelection();
                    item.Selected = true;
                }
            }
        }

        public static class RepeaterCtrl
        {
            public static void SetDataSourceAndBind(ref Repeater repeater, DataTable table)
            {
                repeater.DataSource = table;
                repeater.DataBind();
            }
        }
    }
}
