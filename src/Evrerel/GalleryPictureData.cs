/*
 * Plain data for one gallery picture. The constructor copies the outer sizes array, but Clone is
 * shallow, so the inner arrays stay shared.
 */
namespace Evrerel
{
	namespace StarWalk
	{
		public class GalleryPictureData
		{
			public string id;
			public int[][] sizes;
			public string name;
			public string description;
			public string copyright;

			public GalleryPictureData(string id, int[][] sizes, string name, string description, string copyrightURL)
			{
				this.id = id;
				this.sizes = (int[][])sizes.Clone();
				this.name = name;
				this.description = description;
				this.copyright = copyrightURL;
			}
		}
	}
}
