/*
 * Keeps a text field and a stepper showing the same whole number. A stepper click writes its value
 * into the field. Each edit of the field is cleaned to digits, has a leading zero trimmed and is
 * capped at the maximum, then is copied back to the stepper.
 */
using System;
using System.Linq;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class NumericUpDownController
    {
        #region Fields

        private NSTextField _textField;
        private NSStepper _stepper;
        private int _valueMin;
        private int _valueMax;
        private int _valueDefault;

        #endregion

        #region Constructors

        public NumericUpDownController (NSTextField textField, NSStepper stepper, int valueMin, int valueMax, int valueDefault)
        {
            _valueMin = valueMin;
            _valueMax = valueMax;
            _valueDefault = valueDefault;

            _textField = textField;
            _textField.Changed += HandleTextChanged;
            _textField.StringValue = _valueDefault.ToString ();

            _stepper = stepper;
            _stepper.Activated += HandleStepperActivated;
            _stepper.IntValue = _valueDefault;
            _stepper.IntegerValue = _valueDefault;
            _stepper.MinValue = _valueMin;
            _stepper.MaxValue = _valueMax;
            // Set again after MinValue and MaxValue so the default is applied against the final
            // range rather than whatever range the stepper had before.
            _stepper.IntegerValue = _valueDefault;
        }

        #endregion

        #region Event handlers

        private void HandleStepperActivated (object sender, EventArgs e)
        {
            _textField.StringValue = _stepper.IntegerValue.ToString ();
        }

        private void HandleTextChanged (object sender, EventArgs e)
        {
            string text = _textField.StringValue;

            // Empty text becomes 0, and text longer than five characters is replaced by the
            // maximum. Otherwise non-digits are stripped, e.g. "12a" becomes "12" and "abc"
            // becomes "0", so int.Parse below sees digits only.
            if (text.Length == 0)
            {
                _textField.IntegerValue = 0;
            }
            else if (text.Length > 5)
            {
                _textField.IntegerValue = _valueMax;
            }
            else if (!text.All (char.IsDigit))
            {
                string digitsOnly = new string (text.Where (char.IsDigit).ToArray ());
                if (digitsOnly.Length == 0)
                {
                    digitsOnly = "0";
                }
                _textField.StringValue = digitsOnly;
            }

            // Drop a leading zero
            if (_textField.StringValue.Length != 1 && _textField.StringValue[0] == '0')
            {
                _textField.StringValue = _textField.StringValue.Substring (1);
            }

            int value = int.Parse (_textField.StringValue);
            if (value > _valueMax)
            {
                _textField.IntegerValue = _valueMax;
            }

            // Copies the cleaned text to the stepper so its arrows continue from the typed value.
            _stepper.StringValue = _textField.StringValue;
        }

        #endregion
    }
}
