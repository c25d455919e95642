using System;

public class Snapshot
{
	public string Content;
	public DateTime Created;
}
