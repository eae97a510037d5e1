/*
 * Editing control type the hint cell reports; it adds nothing to the base text box.
 */
using System.Windows.Forms;

public class HintTextBoxEditingControl : DataGridViewTextBoxEditingControl
{
    public HintTextBoxEditingControl() : base() { }
}
