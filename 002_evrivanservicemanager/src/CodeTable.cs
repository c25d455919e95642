/// <summary>
/// The global transfer scheduler: queued uploads wait in Pending for a free worker.
/// </summary>
public static class CodeTable
{
    public static class Scheduler
    {
        public static readonly PageHandle Pending = new PageHandle(4);
    }
}
