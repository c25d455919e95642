/// <summary>
/// Base for options that write themselves as text; here Serialize returns an empty string.
/// </summary>
public class SerializableOptions
{
    public SerializableOptions()
    {
    }

    public virtual string Serialize()
    {
        return string.Empty;
    }
}
