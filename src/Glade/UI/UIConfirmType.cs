/*
 * Confirmation prompt kinds with explicit values: Info 0, Warning 1, Confirm 2.
 */
namespace Glade.UI
{
    public enum UIConfirmType
    {
        Info = 0,
        Warning = 1,
        Confirm = 2,
    }
}
