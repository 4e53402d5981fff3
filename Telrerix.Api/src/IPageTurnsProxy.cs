/*
 * Contract for navigating to the page described by a menu item.
 */
namespace Telrerix.Api
{
    public interface IPageTurnsProxy
    {
        void GoToPage(MenuItemModel arg);
    }
}
