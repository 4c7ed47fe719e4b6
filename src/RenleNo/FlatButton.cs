using System.ComponentModel;
using System.Windows.Forms;

namespace RenleNo
{
    /// <summary>
    /// A button owned by the form's component container; the designer sets its flat look.
    /// </summary>
    public class FlatButton : Button
    {
        public FlatButton(IContainer container)
        {
            container.Add(this);
        }
    }
}
