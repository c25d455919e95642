/*
 * Keeps a table of integer permission lists per grantee that mirrors an AccessControlPolicy. The
 * constructors seed four default rows (owner, authenticated users, all users, log delivery), and
 * the policy constructor then merges each policy grant in through Upsert. Callers edit the table
 * with Upsert, RemoveEntry, RemoveByKey, ClearAll and PruneSingles. BuildDocument flattens the
 * table back into one grant per stored value. Resolve reads the original policy's grants rather
 * than the edited table, and Describe turns the all-users and authenticated-users values into
 * text.
 */
using System.Collections.Generic;

public class RouteTable
{
    /// <summary>
    /// Grantees are matched by Identifier alone, and the first matching row takes the permission;
    /// with no match, a new row is appended after the default rows.
    /// </summary>
    public void Upsert(Grant grant)
    {
        foreach (IntegerSet entry in this.entries)
        {
            if (grant.Grantee.Identifier == entry.Owner.Identifier)
            {
                entry.Add(grant.Permission);
                return;
            }
        }
        IntegerSet newEntry = new IntegerSet(grant.Grantee);
        newEntry.Add(grant.Permission);
        this.entries.Add(newEntry);
    }

    public void RemoveEntry(Grant grant)
    {
        foreach (IntegerSet entry in this.entries)
        {
            if (grant.Grantee.Identifier == entry.Owner.Identifier)
            {
                // Removes only the first occurrence of the value, and the row stays even if
                // emptied, so BuildDocument simply emits no grants for it.
                entry.Values.Remove(grant.Permission);
                break;
            }
        }
    }

    public void RemoveByKey(Grantee grantee)
    {
        foreach (IntegerSet entry in this.entries)
        {
            if (grantee.Identifier == entry.Owner.Identifier)
            {
                // The break must follow Remove at once, because changing the list during foreach
                // makes the next MoveNext throw.
                this.entries.Remove(entry);
                break;
            }
        }
    }

    /// <summary>
    /// Keeps every row and empties only its values, so a later Upsert for any grantee in the table
    /// reuses its row.
    /// </summary>
    public void ClearAll()
    {
        using (List<IntegerSet>.Enumerator enumerator = this.entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                IntegerSet entry = enumerator.Current;
                entry.Values.Clear();
            }
        }
    }

    /// <summary>
    /// This order becomes the order of grants in BuildDocument, with the owner's grants first.
    /// </summary>
    private void AddDefaultEntries()
    {
        this.entries.Add(new IntegerSet(this.Owner));
        this.entries.Add(new IntegerSet(new AuthenticatedUsersGrantee()));
        this.entries.Add(new IntegerSet(new AllUsersGrantee()));
        this.entries.Add(new IntegerSet(new LogDeliveryGrantee()));
    }

    public RouteTable(AccessControlPolicy policy)
    {
        this.policy = policy;
        this.Owner = policy.Owner;
        // Defaults go in before the grants so that policy grants for these grantees merge into the
        // seeded rows instead of adding duplicates.
        this.AddDefaultEntries();
        Grant[] grants = policy.Grants;
        for (int i = 0; i < grants.Length; i++)
        {
            this.Upsert(grants[i]);
        }
    }

    public RouteTable(Grantee grantee)
    {
        this.Owner = grantee;
        this.AddDefaultEntries();
    }

    public AccessControlPolicy BuildDocument()
    {
        AccessControlPolicy document = new AccessControlPolicy();
        document.Owner = this.Owner;
        List<Grant> list = new List<Grant>();
        foreach (IntegerSet entry in this.entries)
        {
            foreach (int permission in entry.Values)
            {
                list.Add(new Grant(entry.Owner, permission));
            }
        }
        document.Grants = list.ToArray();
        return document;
    }

    /// <summary>
    /// Matches two grant shapes: a single grant of permission 4 to the owner; or exactly two
    /// grants, where each is either kind 2 with permission 0 or the owner with permission 4. For
    /// example, {owner:4, kind2:0} yields the second entry, while {owner:4, kind2:1} yields null.
    /// </summary>
    public FileTypeEntry Resolve()
    {
        Grant[] grants = this.policy.Grants;
        if (1 == grants.Length && this.IsSameAs(grants[0].Grantee) && 4 == grants[0].Permission)
        {
            return new FileTypeEntry(ResourceLookup.GetString(28596), ResourceLookup.GetString(27876));
        }
        if (2 != grants.Length)
        {
            return null;
        }
        foreach (Grant grant in grants)
        {
            if (2 == grant.Grantee.GranteeKind)
            {
                if (grant.Permission != 0)
                {
                    return null;
                }
            }
            else if (!this.IsSameAs(grant.Grantee) || 4 != grant.Permission)
            {
                return null;
            }
        }
        return new FileTypeEntry(ResourceLookup.GetString(28596), ResourceLookup.GetString(18407));
    }

    /// <summary>
    /// Each value's name is followed by the 18427 string, so both parts end with it.
    /// </summary>
    public string Describe()
    {
        string allUsersText = string.Empty;
        string authenticatedUsersText = string.Empty;
        using (List<IntegerSet>.Enumerator enumerator = this.entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                IntegerSet entry = enumerator.Current;
                using (List<int>.Enumerator enumerator2 = entry.Values.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        int permission = enumerator2.Current;
                        if (2 == entry.Owner.GranteeKind)
                        {
                            allUsersText = allUsersText + GrantPermissionConverter.ToGrantPermissionName(permission) + ResourceLookup.GetString(18427);
                        }
                        if (1 == entry.Owner.GranteeKind)
                        {
                            authenticatedUsersText = authenticatedUsersText + GrantPermissionConverter.ToGrantPermissionName(permission) + ResourceLookup.GetString(18427);
                        }
                    }
                }
            }
        }
        string result = string.Empty;
        if (!string.IsNullOrEmpty(allUsersText))
        {
            result = result + ResourceLookup.GetString(18425) + allUsersText;
        }
        // Because result can only be non-empty here when all-users text exists, the 26814 string
        // is added only then, even if no authenticated-users text follows.
        if (!string.IsNullOrEmpty(result))
        {
            result += ResourceLookup.GetString(26814);
        }
        if (!string.IsNullOrEmpty(authenticatedUsersText))
        {
            result = result + ResourceLookup.GetString(18380) + authenticatedUsersText;
        }
        return result;
    }

    /// <summary>
    /// Collects the kind 2 and kind 1 rows first and removes them afterwards, which avoids changing
    /// the list while it is being enumerated; a later Upsert for those grantees appends fresh rows
    /// at the end.
    /// </summary>
    public void PruneSingles()
    {
        List<IntegerSet> list = new List<IntegerSet>();
        using (List<IntegerSet>.Enumerator enumerator = this.entries.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                IntegerSet entry = enumerator.Current;
                if (2 == entry.Owner.GranteeKind)
                {
                    list.Add(entry);
                }
                if (1 == entry.Owner.GranteeKind)
                {
                    list.Add(entry);
                }
            }
        }
        using (List<IntegerSet>.Enumerator enumerator2 = list.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                IntegerSet item = enumerator2.Current;
                this.entries.Remove(item);
            }
        }
    }

    public bool IsSameAs(Grantee grantee)
    {
        return this.Owner.Identifier == grantee.Identifier;
    }

    /// <summary>
    /// Only the policy constructor sets this, and Resolve reads it.
    /// </summary>
    private AccessControlPolicy policy;

    public Grantee Owner = new Grantee();

    private List<IntegerSet> entries = new List<IntegerSet>();
}
