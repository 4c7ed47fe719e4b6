/*
 * Lets a caller check close permission and request a close.
 */
namespace RenleNo
{
    public interface IAppTrayControlledForm
    {
        bool OkToCloseFromTrayIcon { get; }
        bool CloseFromTray();
    }
}
