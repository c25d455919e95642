/// <summary>
/// Base for option sets; Serialize returns an empty string unless a subclass overrides it.
/// </summary>
public class OptionsBase
{
    public OptionsBase()
    {
    }

    public virtual string Serialize()
    {
        return string.Empty;
    }
}
