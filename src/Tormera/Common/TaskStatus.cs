namespace Tormera.Common
{
    /// <summary>
    /// The outcome of a task. Tasks written at different times use different names for the same
    /// outcome, so the names of each group share one value and compare equal.
    /// </summary>
    public enum TaskStatus
    {
        NotStarted = 0,
        Pending = NotStarted,

        Started = 1,
        Running = Started,
        InProgress = Started,

        Completed = 2,
        Done = Completed,
        Success = Completed,
        Succeeded = Completed,
        SuccessfulCompletion = Completed,

        Failed = 3,
        Fail = Failed
    }
}
