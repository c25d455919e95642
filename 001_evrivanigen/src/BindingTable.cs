/*
 * Keeps one set of integer permissions per grantee, built from an AccessControlPolicy or from a
 * root grantee, and turns it back into a policy. Both constructors add four default sets before
 * anything else: one for the root and three for other grantee kinds. Upsert, RemoveMatch and
 * RemoveNode find a set by comparing grantee Identifier values. Export flattens the sets into
 * grants in list order. FindPair reads only the policy given at construction, while Describe and
 * RemoveSingles read the current sets.
 */
using System.Collections.Generic;
using System.Linq;

public class BindingTable
{
    public Grantee Root = new Grantee();

    private List<IntSet> sets = new List<IntSet>();

    private AccessControlPolicy policy;

    /// <summary>
    /// The first set whose owner Identifier equals the grant's gets the permission. If none
    /// matches, a new set is appended after the defaults. For example, grant (X,3) on sets [root,
    /// X{1}] makes X{1,3}, while grant (Y,3) appends Y{3}.
    /// </summary>
    public void Upsert(Grant grant)
    {
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                if (grant.Grantee.Identifier == set.Owner.Identifier)
                {
                    set.Add(grant.Permission);
                    return;
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        IntSet newSet = new IntSet(grant.Grantee);
        newSet.Add(grant.Permission);
        this.sets.Add(newSet);
    }

    /// <summary>
    /// Only the first set with a matching identifier is touched. The set stays in the list even
    /// when emptied, and an unknown grantee or absent permission changes nothing.
    /// </summary>
    public void RemoveMatch(Grant grant)
    {
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                if (grant.Grantee.Identifier == set.Owner.Identifier)
                {
                    set.Ids.Remove(grant.Permission);
                    break;
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }

    /// <summary>
    /// The break right after Remove means the enumerator is never advanced over the changed list,
    /// which would otherwise throw. Only the first matching set is removed.
    /// </summary>
    public void RemoveNode(Grantee grantee)
    {
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                if (grantee.Identifier == set.Owner.Identifier)
                {
                    this.sets.Remove(set);
                    break;
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }

    /// <summary>
    /// Every set and its owner stay in place with no ids, so later Upsert calls refill these sets
    /// instead of appending new ones.
    /// </summary>
    public void ClearAll()
    {
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                set.Ids.Clear();
            }
        }
        finally
        {
            enumerator.Dispose();
        }
    }

    /// <summary>
    /// This order fixes the first four positions in the list and so the start of Export's grant
    /// order.
    /// </summary>
    private void AddDefaultGrantees()
    {
        this.sets.Add(new IntSet(this.Root));
        this.sets.Add(new IntSet(new GroupUriGrantee()));
        this.sets.Add(new IntSet(new EmailAddressGrantee()));
        this.sets.Add(new IntSet(new CanonicalUserGrantee()));
    }

    /// <summary>
    /// Root is assigned before the defaults are added, so the first default set belongs to the
    /// policy owner. A grant whose grantee has the owner's Identifier is therefore merged into that
    /// set by Upsert.
    /// </summary>
    public BindingTable(AccessControlPolicy accessPolicy)
    {
        this.policy = accessPolicy;
        Grant[] rules = accessPolicy.Grants;
        this.Root = accessPolicy.Owner;
        this.AddDefaultGrantees();
        for (int i = 0; i < rules.Length; i++)
        {
            Grant rule = rules[i];
            this.Upsert(rule);
        }
    }

    /// <summary>
    /// No policy is stored on this path.
    /// </summary>
    public BindingTable(Grantee root)
    {
        this.Root = root;
        this.AddDefaultGrantees();
    }

    /// <summary>
    /// Emits one Grant per id in each set, in set order and then id order, and empty sets add
    /// nothing. For example, root{4} and X{0,2} give (root,4), (X,0), (X,2).
    /// </summary>
    public AccessControlPolicy Export()
    {
        List<Grant> list = new List<Grant>();
        AccessControlPolicy result = new AccessControlPolicy();
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                List<int>.Enumerator idEnumerator = set.Ids.GetEnumerator();
                try
                {
                    while (idEnumerator.MoveNext())
                    {
                        int num = idEnumerator.Current;
                        list.Add(new Grant(set.Owner, num));
                    }
                }
                finally
                {
                    idEnumerator.Dispose();
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        result.Owner = this.Root;
        result.Grants = list.ToArray();
        return result;
    }

    /// <summary>
    /// Uses the grants captured at construction, so later Upsert or Remove calls do not change the
    /// answer. A single grant matches only when it is held by the root with permission 4.
    /// </summary>
    public ExtensionInfo FindPair()
    {
        Grant[] rules = this.policy.Grants;
        if (1 == rules.Length)
        {
            bool isRoot = this.MatchesRoot(rules[0].Grantee);
            if (isRoot && (4 == rules[0].Permission))
            {
                return new ExtensionInfo(StringTable.Get(38860), StringTable.Get(38311));
            }
        }
        // Past this point, exactly two grants are required, and each is checked on its own. A
        // type-2 grantee needs permission 0, and any other grantee must be the root with
        // permission 4. So two root grants with permission 4 also pass.
        if (2 != rules.Length)
        {
            return null;
        }
        for (int num = 0; num < rules.Length; num++)
        {
            Grant x = rules[num];
            if (2 == x.Grantee.GranteeType)
            {
                if (0 != x.Permission)
                {
                    return null;
                }
            }
            else
            {
                if (!this.MatchesRoot(x.Grantee))
                {
                    return null;
                }
                if (4 != x.Permission)
                {
                    return null;
                }
            }
        }
        return new ExtensionInfo(StringTable.Get(38860), StringTable.Get(48838));
    }

    /// <summary>
    /// Only grantees of type 2 and type 1 are collected, each permission name followed by the same
    /// separator. Other types are ignored.
    /// </summary>
    public string Describe()
    {
        string str1 = "";
        string str2 = "";
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                using (List<int>.Enumerator idEnumerator = set.Ids.GetEnumerator())
                {
                    while (idEnumerator.MoveNext())
                    {
                        int num = idEnumerator.Current;
                        if (2 == set.Owner.GranteeType)
                        {
                            str1 = str1 + GrantPermissionConverter.ToName(num) + StringTable.Get(48850);
                        }
                        if (1 == set.Owner.GranteeType)
                        {
                            str2 = str2 + GrantPermissionConverter.ToName(num) + StringTable.Get(48850);
                        }
                    }
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        string resultList = "";
        if (!string.IsNullOrEmpty(str1))
        {
            resultList += StringTable.Get(48852) + str1;
        }
        // This text is appended whenever the type-2 part exists, even when no type-1 part follows.
        if (!string.IsNullOrEmpty(resultList))
        {
            resultList += StringTable.Get(37277);
        }
        if (!string.IsNullOrEmpty(str2))
        {
            resultList += StringTable.Get(48879) + str2;
        }
        return resultList;
    }

    /// <summary>
    /// Matching sets are gathered first and removed in a second pass, because removing from sets
    /// while enumerating it would invalidate the enumerator. The two type tests cannot both hold,
    /// so each set is listed once.
    /// </summary>
    public void RemoveSingles()
    {
        List<IntSet> list = new List<IntSet>();
        List<IntSet>.Enumerator enumerator = this.sets.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                IntSet set = enumerator.Current;
                if (2 == set.Owner.GranteeType)
                {
                    list.Add(set);
                }
                if (1 == set.Owner.GranteeType)
                {
                    list.Add(set);
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        List<IntSet>.Enumerator enumerator2 = list.GetEnumerator();
        try
        {
            while (enumerator2.MoveNext())
            {
                IntSet set = enumerator2.Current;
                this.sets.Remove(set);
            }
        }
        finally
        {
            enumerator2.Dispose();
        }
    }

    /// <summary>
    /// The comparison uses only Identifier values, not object identity.
    /// </summary>
    public bool MatchesRoot(Grantee grantee)
    {
        return this.Root.Identifier == grantee.Identifier;
    }
}
