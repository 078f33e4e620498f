/*
 * Two-state time of day; Day is value 0, so it is the default.
 */
namespace Glade
{
    public enum DayTime
    {
        Day,
        Night
    }
}
