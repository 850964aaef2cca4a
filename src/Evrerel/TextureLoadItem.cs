namespace Evrerel
{
	/// <summary>
	/// One texture file handed to a native texture loader (IQLoaderImpl).
	/// </summary>
	internal class TextureLoadItem
	{
	}
}
