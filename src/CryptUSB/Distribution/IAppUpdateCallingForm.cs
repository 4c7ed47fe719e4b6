/*
 * Callbacks a form implements to follow an app update: start, status text, progress, failure with
 * a message, and completion. The Invoke overloads match Control.Invoke, so a Windows Forms form
 * satisfies them through inheritance. Delegates with the same signatures are declared alongside.
 */
using System.Globalization;

namespace CryptUSB.Distribution {

  /// <summary>Callbacks for a form that needs to handle events for app updates
  /// </summary>
  public interface IAppUpdateCallingForm {
    void AppUpdateStarted();
    void AppUpdateStatusMessage(string statusMessage);
    void AppUpdateProgress(int progress);
    void AppUpdateNotCompleted(string message);
    void AppUpdateCompleted();

    object Invoke(System.Delegate method);
    object Invoke(System.Delegate method, params object[] args);

    CultureInfo LanguageCultureInfo { get; }
  }

  public delegate void AppUpdateCompleted();

  public delegate void AppUpdateNotCompleted(string message);

  public delegate void AppUpdateProgress(int progress);

  public delegate void AppUpdateStarted();

  public delegate void AppUpdateStatusMessageUpdate(string statusMessage);
}
