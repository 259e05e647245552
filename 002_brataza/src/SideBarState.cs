/*
 * Display states of the side bar: expanded, iconized or hidden.
 */
namespace brataza
{
    enum SideBarState
    {
        Expanded,
        Iconized,
        Hidden
    }
}
