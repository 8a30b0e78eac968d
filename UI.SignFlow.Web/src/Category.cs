/*
 * Seven list categories, numbered 0 to 6, stored as int values.
 */
namespace UI.SignFlow.Web
{
    public enum Category : int
    {
        Todo = 0,
        ReadyTodo = 1,
        Done = 2,
        Trace = 3,
        Decide = 4,
        SignHistoryPrint = 5,
        QA = 6,
    }
}
