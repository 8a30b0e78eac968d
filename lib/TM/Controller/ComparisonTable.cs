/*
 * Collects column-to-control mappings in the order they are added. CtrlWebControl.GridCtrl.ToTable
 * reads Items to build one table column per mapping, then fills that column from the control with
 * the mapped ID in each grid row.
 */
using System.Collections.Generic;

namespace TM.Controller
{
    /// <summary>
    /// GridView 列內控制項與資料表欄位的對照，供 CtrlWebControl.GridCtrl.ToTable 使用。
    /// </summary>
    public class ComparisonTable
    {
        /// <summary>
        /// Column names are not checked for duplicates here; ToTable's Columns.Add throws on a
        /// repeated name.
        /// </summary>
        internal readonly List<Item> Items = new List<Item>();

        public void Add(string column, string controlID)
        {
            Add(column, controlID, DataType.String);
        }

        public void Add(string column, string controlID, DataType type)
        {
            Items.Add(new Item { Column = column, ControlID = controlID, Type = type });
        }

        internal class Item
        {
            public string Column;
            public string ControlID;
            public DataType Type;
        }
    }
}
