/*
 * Version values backed by short, with explicit numbers so reordering members keeps them fixed.
 */
namespace Caves.Game
{
    enum ExportSaveVersion : short
    {
        Development1 = 0,
        Development2 = 1
    }
}
