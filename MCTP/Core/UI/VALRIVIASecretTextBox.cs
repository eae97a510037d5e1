/*
 * A WinForms TextBox that, when it loses focus, masks the last MaskSuffixLength characters of its
 * value with MaskChar and keeps the unmasked value in _real. Entering the box clears it for fresh
 * input. RealText returns the stored value while masked and the typed text otherwise.
 */
using System;
using System.Windows.Forms;

namespace Core.UI
{
    [System.ComponentModel.ToolboxItem(true)]
    public class VALRIVIASecretTextBox : TextBox
    {
        private string _real   = "";
        private int    _maskLen = 4;
        private char   _maskChar = '*';
        private bool   _masked;

        [System.ComponentModel.Category("Masking")]
        [System.ComponentModel.DefaultValue(4)]
        public int MaskSuffixLength
        {
            get => _maskLen;
            // Negative lengths are clamped to 0, which shows the value unmasked.
            set { _maskLen = Math.Max(0, value); if (_masked) ApplyMask(); }
        }

        [System.ComponentModel.Category("Masking")]
        [System.ComponentModel.DefaultValue('*')]
        public char MaskChar
        {
            get => _maskChar;
            set { _maskChar = value; if (_masked) ApplyMask(); }
        }

        [System.ComponentModel.Browsable(false)]
        public string RealText
        {
            get => _masked ? _real : (Text ?? "");
            // The setter only stores the value; ApplyMask must be called to display it.
            set => _real = value;
        }

        protected override void OnLeave(EventArgs e)
        {
            if (!_masked) _real = Text ?? "";
            ApplyMask();
            base.OnLeave(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            _masked = false;
            // Focusing the box discards the previous value, so the user must type it again.
            _real   = "";
            Text    = "";
            base.OnEnter(e);
        }

        public void ApplyMask()
        {
            _masked = true;
            // Example: "abcdef" with length 4 shows "ab****"; "ab" shows "**".
            int visible = Math.Min(_real.Length, _maskLen);
            Text = _real.Substring(0, _real.Length - visible) + new string(_maskChar, visible);
        }
    }
}
