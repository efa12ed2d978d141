/*
 * A text box that keeps an integer in step with its text: each text change is parsed into Value,
 * unparsable text resets to "0", keys other than digits, minus and control characters are dropped,
 * and MaxDigits sets the character limit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RapidGui.Controls {
    [ToolboxItem(true)]
    public class NumericTextBox : TextBox {
        private int _maxDigits = 5;
        private int _value = 1;
        public NumericTextBox() {
            HideSelection = false;
            SetValue();
            SetMaxDigits();
            TextChanged += NumericTextBox_TextChanged;
        }

        // ReSharper disable once InconsistentNaming
        private void NumericTextBox_TextChanged(object sender, EventArgs e) {
            // Empty text gives Value 0 but leaves the box blank, so the user can clear it before
            // typing.
            if (string.IsNullOrEmpty(Text)) _value = 0;
            else {
                bool res = int.TryParse(Text, out int value);
                _value = res ? value : 0;
                // Unparsable text such as "-" or "1-2" sets Value to 0 and rewrites the text to
                // "0".
                if (!res) SetValue();
            }
        }

        public int Value {
            get {
                return _value;
            }
            set {
                _value = value;
                SetValue();
            }
        }

        public int MaxDigits {
            get {
                return _maxDigits;
            }
            set {
                _maxDigits = value;
                SetMaxDigits();
            }
        }
        private void SetValue() {
            // Detaching the handler keeps the Text assignment from re-running the parse step.
            TextChanged -= NumericTextBox_TextChanged;
            Text = _value.ToString();
            TextChanged += NumericTextBox_TextChanged;
        }
        private void SetMaxDigits() {
            // MaxLength counts characters, so a minus sign takes one of the MaxDigits places.
            MaxLength = _maxDigits;
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            char key = e.KeyChar;
            base.OnKeyPress(e);
            // Minus is allowed at any position, so typing "5-" passes here and the parse step then
            // resets the text to "0".
            if(!char.IsControl(key) && (key < '0' || key > '9') && key != '-') e.Handled = true;
        }
    }
}
