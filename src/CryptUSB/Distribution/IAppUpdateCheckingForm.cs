/*
 * Callbacks for the start and result of an update check, plus Control-style Invoke overloads and
 * the form's culture.
 */
using System.Globalization;

namespace CryptUSB.Distribution {

  public interface IAppUpdateCheckingForm {
    void UpdateCheckStarted();
    void UpdateCheckCompleted(bool updateAvailable);

    object Invoke(System.Delegate method);
    object Invoke(System.Delegate method, params object[] args);

    CultureInfo LanguageCultureInfo { get; }
  }
}
