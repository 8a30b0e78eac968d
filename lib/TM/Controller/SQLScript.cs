/*
 * Accumulates a SQL batch for CtrlDB, one line per assignment to SQL; ToString returns the text,
 * with a newline ending each line.
 */
using System.Text;

namespace TM.Controller
{
    /// <summary>
    /// 一段 SQL 批次。每次設定 SQL 即附加一行；各行以換行相接，行尾的 -- 註解不會吞掉下一行。
    /// </summary>
    public class SQLScript
    {
        private readonly StringBuilder _text = new StringBuilder();

        public string SQL
        {
            // Assigning appends to the batch; there is no getter, so the batch is read through
            // ToString.
            set { _text.Append(value).Append('\n'); }
        }

        public void Clear()
        {
            _text.Clear();
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
