/*
 * Looks up the object at the target path by running a FeedPager through PageHandle.Execute and
 * taking the first content item of its first page. A pager failure copies the pager's error code
 * and message. An empty result sets this task's own error and returns false, so FoundObject is
 * only set on success.
 */
using System.Xml.Serialization;

public class ItemLookupTask : StorageRequest {
    private S3Object foundObject;

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(18865), context.SuffixedPath);
    }


    public ItemLookupTask(StorageConnection connection) : base(connection) {
        AssignStatus();
    }

    public S3Object FoundObject {
        get {
            return foundObject;
        }
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;

        if(this.isStopped == true)
            return true;

        FeedPager pager = new FeedPager(context, null, 1, 1, null);

        if(PageHandle.Execute(pager) == false)
        {
            ErrorCode = pager.ErrorCode;
            ErrorMessage = pager.ErrorMessage;
            return false;
        }
        
        // Both lengths are checked, so neither an empty page list nor an empty first page causes
        // an index error.
        if(pager.Pages.Length > 0 && pager.Pages[0].Contents.Length > 0)
        {
            this.foundObject = pager.Pages[0].Contents[0];
        }
        else
        {
            ErrorCode = ResourceLookup.GetString(18758);

            ErrorMessage = string.Format(ResourceLookup.GetString(18783), context.SuffixedPath);

            this.LogError(ErrorMessage);

            return false;
        }
        
        this.LogError(string.Format(ResourceLookup.GetString(18731), context.SuffixedPath));

        return true;
    }
}
