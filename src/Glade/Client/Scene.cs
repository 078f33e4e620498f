/*
 * The two scenes; Title is value 0, so it is the default.
 */
namespace Glade.Client
{
    public enum Scene
    {
        Title,
        Game
    }
}
