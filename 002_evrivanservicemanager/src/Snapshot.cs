/*
 * Plain data holder pairing a name with its creation time.
 */
using System;

public class Snapshot
{
	public string Name;
	public DateTime Created;
}
