/// <summary>
/// One video, with its name, optional localization tag and list, thumbnail URL and playback URL,
/// all set by the constructor and read-only outside the class.
/// </summary>
public class SWKVideoItem
{
	public SWKVideoItem(string name, string localizationTag, string localizationList, string thumbImageUrl, string url)
	{
		Name = name;
		LocalizationTag = localizationTag;
		LocalizationList = localizationList;
		ThumbImageUrl = thumbImageUrl;
		Url = url;
	}

	public string Name
	{
		get;
		private set;
	}

	public string LocalizationTag
	{
		get;
		private set;
	}

	public string LocalizationList
	{
		get;
		private set;
	}

	public string Url
	{
		get;
		private set;
	}

	public string ThumbImageUrl
	{
		get;
		private set;
	}
}
