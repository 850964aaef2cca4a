/*
 * Menu actions: open an item by name, open a market path, and share.
 */
using Evrerel.StarWalk;
namespace Evrerel.Interface.Menu
{
	public interface IMenu
    {
    	void OpenItem (string name);
		void OpenMarket(string path);
		void Share();
    }
}
