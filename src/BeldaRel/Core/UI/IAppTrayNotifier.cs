/*
 * Contracts for a tray notifier and for forms the tray can close. SetState can be limited to the
 * onlyIfStates list, and the notifications accept an optional click handler that defaults to null.
 */
using System;

namespace BeldaRel.Core.UI {
  public interface IAppTrayNotifier {

    CryptUSBAppState SetState(CryptUSBAppState state, CryptUSBAppState[] onlyIfStates = null, object stateArg = null);

    void NotifyFileEncrypted(String fileName);

    void NotifyFileInfected(String fileName);
    void ShowGeneralNotification(String text, Boolean encryptionRelated=false, Action notificationClickedHandler = null);
    void ShowGeneralNotificationLongerTimeout(String text, Boolean encryptionRelated=false, Action notificationClickedHandler = null);
  }

    public interface IAppTrayControlledForm {

    Boolean OkToCloseFromTrayIcon { get; }
    Boolean CloseFromTray();
  }
}
