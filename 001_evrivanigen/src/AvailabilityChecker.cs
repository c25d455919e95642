/// <summary>
/// Checks whether the account's path can be listed by running a PagedFeedLoader limited to one
/// entry on one page through OperationHelper.Execute, then keeps that outcome for IsAvailable and
/// logs it. If the base check fails or the request is already stopped, IsAvailable stays false.
/// </summary>
public class AvailabilityChecker : S3RequestBase
{
    public bool IsAvailable
    {
        get
        {
            return this.available;
        }
    }

    protected override void AssignStatus()
    {
        base.Status = string.Format(StringTable.Get(34857), this.Context.FullPath);
    }

    public AvailabilityChecker(StorageAccount account) : base(account)
    {
        this.AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        while (!this.Stopped)
        {
            PagedFeedLoader loader = new PagedFeedLoader(this.Context, null, 1, 1, UrlBuilder.TrailingSlash);
            this.available = OperationHelper.Execute(loader);
            this.LogError(string.Format(StringTable.Get(34875), this.Context.FullPath, (!this.available) ? StringTable.Get(35272) : StringTable.Get(35271)));
            return true;
        }
        return true;
    }

    private bool available;
}
