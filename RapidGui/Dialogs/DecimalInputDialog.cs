/*
 * Builds a fixed-size form in code with a label, a number box and OK and Cancel buttons, shows it
 * modally, and copies the box's value back through the ref parameter only when the dialog closes
 * with OK; the using block disposes the form once the value has been read.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RapidGui.Dialogs
{
    /// <summary>
    /// Small modal prompt for one decimal number.
    /// </summary>
    public static class DecimalInputDialog
    {
        /// <summary>
        /// Shows aPromptText and a number box holding aValue. OK writes the entered number back to
        /// aValue; Cancel leaves it unchanged.
        /// </summary>
        public static DialogResult InputBox(string aTitle, string aPromptText, ref decimal aValue)
        {
            using (var form = new Form())
            {
                var label = new Label { Text = aPromptText, AutoSize = true, Location = new Point(9, 12) };
                // Object initializers run in order, so Minimum and Maximum widen the range to all
                // of decimal before Value is set; any aValue then fits, whereas with the default 0
                // to 100 range an out-of-range value would throw ArgumentOutOfRangeException.
                var numericUpDown = new NumericUpDown
                {
                    Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 4,
                    Value = aValue, Location = new Point(12, 32), Width = 252
                };
                var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(108, 66) };
                var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(189, 66) };

                form.Text = aTitle;
                form.ClientSize = new Size(276, 101);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.Controls.AddRange(new Control[] { label, numericUpDown, buttonOk, buttonCancel });
                // Enter and Escape press these buttons, and each button's DialogResult closes the
                // modal form with that result.
                form.AcceptButton = buttonOk;
                form.CancelButton = buttonCancel;

                DialogResult dialogResult = form.ShowDialog();
                // Any other result, including closing with the title bar button (which gives
                // Cancel), leaves aValue as passed in.
                if (dialogResult == DialogResult.OK)
                    aValue = numericUpDown.Value;
                return dialogResult;
            }
        }
    }
}
