namespace DisplayAPIProxy
{
	/// <summary>
	/// A proxy to a Display hub (see DisplayProxy)
	/// </summary>
	public interface IDisplayProxy
	{
	}
}
