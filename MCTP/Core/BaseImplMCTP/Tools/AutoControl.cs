/*
 * A Windows Forms control whose window handle is created in its constructor, on the constructing
 * thread, without ever being shown.
 */
namespace Core.BaseImplMCTP.Tools
{
    public class AutoControl
        : System.Windows.Forms.Control
    {
        public AutoControl()
            : base()
        {
            this.CreateHandle();
        }
    }
}
