/*
 * Three activity states; Inactive is first, so an unset value reads as Inactive.
 */
namespace Caves.Game
{
    enum ObjectActiveState
    {
        Inactive,
        Static,
        Active
    }
}
