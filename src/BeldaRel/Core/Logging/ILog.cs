/*
 * A logging contract that accepts an exception, a plain or colored message, or a format string
 * with arguments.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BeldaRel.Core.Logging {
  public interface ILog {

    void Log(Exception ex);

    void Log(String message);

    void Log(Color color, String message);

    void Log(String format, params object[] args);
  }
}
