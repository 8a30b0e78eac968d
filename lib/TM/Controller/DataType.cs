/*
 * The value types that ComparisonTable and GridCtrl.ToTable understand; the aliases share the same
 * underlying values.
 */
namespace TM.Controller
{
    /// <summary>
    /// ComparisonTable 欄位型別；同義名稱為相同值。
    /// </summary>
    public enum DataType
    {
        String,
        Varchar = String,
        Int,
        Int32 = Int,
        Integer = Int,
        Int64,
        Bool,
        Boolean = Bool
    }
}
