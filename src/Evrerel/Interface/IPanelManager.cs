/*
 * Contract for an object that closes a given Panel on request.
 */
namespace Evrerel.Interface
{
public interface IPanelManager
{
    void ClosePanel(Panel panel);
}
}
