/*
 * Single-method contract that returns a MenuDefinition from GetMenu.
 */
namespace Evrerel.Interface.Menu
{
	public interface IMenuProvider
    {
		MenuDefinition GetMenu();
    }
}
