/*
 * Enumerations shared by the sign-flow code: form codes and case statuses.
 */
namespace SignFlow.BusinessLayer.Module
{
    /// <summary>
    /// 簽核表單代號：名稱即 sfwForm、sfwRecMain 的 FormID。
    /// </summary>
    public enum SignFlowForm
    {
        /// <summary>
        /// Only the names are tied to stored FormID values; the numbers run from 0 upward in
        /// declaration order and change if members are reordered.
        /// </summary>
        Payment0,
        Payment1,
        Payment2,
        Payment3,
        Advance,
        SubPayable,
        Expense,
        WorkingForm,
        Trip0Form,
        Trip1Form,
        NationalTripForm,
        CONFIRMABLE,
        BusBookWash,
        todoAndConfirm,
        PaymentList,
        PaymentRecord,
        INCOMEBASE,
        EXPENSEBASE
    }

    /// <summary>
    /// 案件（sfwRecTop）的狀態。
    /// </summary>
    public enum CaseStatus : short
    {
        /// <summary>
        /// The explicit value keeps this number fixed whatever other members are added.
        /// </summary>
        始辦中 = 2
    }
}
