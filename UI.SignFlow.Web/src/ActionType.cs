/// <summary>
/// Seven action kinds, numbered 0 to 6, with int underneath.
/// </summary>
public enum ActionType : int
{
    APPROVE = 0,
    APPROVE_FOR_PRE_EXPENSE = 1,
    SENDING = 2,
    BACK_TO_PREVIOUS_LEVEL = 3,
    BACK_TO_APPLICANT = 4,
    DECIDE = 5,
    REPLACE_DECIDE = 6,
}
