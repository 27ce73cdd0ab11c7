using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Control = System.Windows.Controls.Control;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;
using Thickness = System.Windows.Thickness;
using System.Windows.Controls.Primitives;

namespace ZalmeFen.Controls.Components.Controls.TextBoxs
{
    #region IntegerTextBox
    /// <summary>
    /// Represents the textbox for entering integer values
    /// </summary>
    public class IntegerTextBox : NumberTextBoxBase
    {
        #region Members

        #region Dependency Properties

        public static readonly DependencyProperty FormatProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty IsZeroAllowedProperty;
        public static readonly DependencyProperty CanSetMinimumProperty;
        public static readonly DependencyProperty CanSetMaximumProperty;
        public static readonly DependencyProperty ValidationHandlerProperty;
        public static readonly DependencyProperty IncrementProperty;

        #endregion Dependency Properties

        #region Properties

        protected int ZeroValue => 0;

        /// <summary>
        /// Negative number sign
        /// </summary>
        protected string NegativeSign => NumberFormatInfo.CurrentInfo.NegativeSign;

        /// <summary>
        /// Decimal separator character
        /// </summary>
        protected string DecimalSeparator => NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

        private bool IsNegativeAllowed => Minimum.HasValue ? Minimum.Value.CompareTo(ZeroValue) < 0 : true;

        /// <summary>
        /// Gets or sets the integer value
        /// </summary>
        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the format of the value
        /// </summary>
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets the lowest applicable value
        /// </summary>
        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the highest applicable value
        /// </summary>
        public int? Maximum
        {
            get { return (int?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether 0 value is allowed
        /// </summary>
        public bool IsZeroAllowed
        {
            get { return (bool)GetValue(IsZeroAllowedProperty); }
            set { SetValue(IsZeroAllowedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the lowest value is applicable
        /// </summary>
        public bool CanSetMinimum
        {
            get
            {
                int defaultValue = 0;
                ConvertToValue("0", out defaultValue);
                bool canSetMinimum = (bool)GetValue(CanSetMinimumProperty);
                if (Minimum.HasValue && Minimum.Value.CompareTo(defaultValue) == 0 && !IsZeroAllowed)
                {
                    canSetMinimum = false;
                }

                return canSetMinimum;
            }
            set { SetValue(CanSetMinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the highest value is applicable
        /// </summary>
        public bool CanSetMaximum
        {
            get
            {
                int defaultValue = 0;
                ConvertToValue("0", out defaultValue);
                bool canSetMaximum = (bool)GetValue(CanSetMaximumProperty);
                if (Maximum.HasValue && Maximum.Value.CompareTo(defaultValue) == 0 && !IsZeroAllowed)
                {
                    canSetMaximum = false;
                }

                return canSetMaximum;
            }
            set { SetValue(CanSetMaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the custom validation function
        /// </summary>
        public Action<InputValidationArgs<int>> ValidationHandler
        {
            get { return (Action<InputValidationArgs<int>>)GetValue(ValidationHandlerProperty); }
            set { SetValue(ValidationHandlerProperty, value); }
        }

        /// <summary>
        /// Gets or set the increment
        /// </summary>
        public int? Increment
        {
            get { return (int?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>
        /// Gets whether the value is valid
        /// </summary>
        public bool IsValueValid
        {
            get
            {
                int value;
                return ValidateTextAndSetError(TextBox.Text, out value);
            }
        }

        #endregion Properties

        #endregion Members

        #region Event handlers

        /// <summary>
        /// Value changed event handler for the value dependency property.
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).ValueChanged(e);
        }

        protected override void UpdateErrorVisibility()
        {
            base.UpdateErrorVisibility();
        }

        private void ValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();

            if (e.NewValue == null)
            {
                UpdateErrorVisibility(false);
            }
            else
            {
                ValidateValueAndSetError((int)e.NewValue);
            }

            TextModified = false;
        }

        /// <summary>
        /// Value changed event handler for the format dependency property.
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void FormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).FormatChanged(e);
        }

        private void FormatChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();
        }

        /// <summary>
        /// Event handler for when the minimum value is changed
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnMinimumChanged(e);
        }

        private void OnMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();

            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Event handler for when the maximum value is changed
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnMaximumChanged(e);
        }

        private void OnMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();

            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Event handler for when the zero value allowance is changed
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void OnIsZeroAllowedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnIsZeroAllowedChanged(e);
        }

        private void OnIsZeroAllowedChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Event handler for when the lowest applicable value setter is changed
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void OnCanSetMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnCanSetMinimumChanged(e);
        }

        private void OnCanSetMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Event handler for when the highest applicable value setter is changed
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The event argument</param>
        private static void OnCanSetMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnCanSetMaximumChanged(e);
        }

        private void OnCanSetMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Text changed event handler for the textbox
        /// </summary>
        /// <param name="oldValue">The old value</param>
        /// <param name="newValue">The new value</param>
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            int value;
            ValidateCustomTextAndSetError(newValue, out value);
            TextModified = true;
        }

        private bool ValidateTextAndSetError(string newValue, out int value)
        {
            bool validationResult = false;
            value = 0;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else if (ValidateValueAndSetError(value))
                {
                    validationResult = true;
                }
            }
            else
            {
                Error = "Value should be provided";
            }

            //Update the error state based on the validation result
            UpdateErrorVisibility(!validationResult);
            return validationResult;
        }

        private bool ValidateValueAndSetError(int value)
        {
            bool validationResult = false;
            if (CheckZero(value) && CheckLimits(value) && CheckValidationHandler(value))
            {
                validationResult = true;
            }

            UpdateErrorVisibility(!validationResult);
            return validationResult;
        }

        private bool ValidateCustomTextAndSetError(string newValue, out int value)
        {
            bool validationResult = false;
            value = 0;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else if (ValidateCustomValueAndSetError(value))
                {
                    validationResult = true;
                }
            }
            else
            {
                Error = "Value should be provided";
            }

            //Update the error state based on the validation result
            UpdateErrorVisibility(!validationResult);
            return validationResult;
        }
        private bool ValidateCustomValueAndSetError(int value)
        {
            bool validationResult = false;
            if (CheckZero(value) && CheckLimits(value) && CheckCustomValidationHandler(value))
            {
                validationResult = true;
            }

            UpdateErrorVisibility(!validationResult);
            return validationResult;
        }

        private bool CheckValidationHandler(int value)
        {
            //check for validation handler
            if (ValidationHandler != null)
            {
                var args = new InputValidationArgs<int> { Value = value };
                ValidationHandler(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }

            return true;
        }
        private bool CheckCustomValidationHandler(int value)
        {
            //check for validation handler
            if (ValidationHandler != null)
            {
                var args = new InputValidationArgs<int> { Value = value };
                ValidationHandler(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }

            return true;
        }
        private bool CheckZero(int value)
        {
            if (!IsZeroAllowed && value.CompareTo(ZeroValue) == 0)
            {
                Error = "Value cannot be zero";
                return false;
            }

            return true;
        }

        private bool CheckLimits(int value)
        {
            bool validationResult = true;
            //check limit
            if (Minimum.HasValue)
            {
                validationResult = validationResult
                    && (CanSetMinimum ? Minimum.Value.CompareTo(value) <= 0 : Minimum.Value.CompareTo(value) < 0);
            }

            if (validationResult && Maximum.HasValue)
            {
                validationResult = validationResult &&
                    (CanSetMaximum ? Maximum.Value.CompareTo(value) >= 0 : Maximum.Value.CompareTo(value) > 0);
            }

            if (!validationResult)
            {
                bool isMinimumInclusive = Minimum.HasValue && CanSetMinimum;
                bool isMaximumInclusive = Maximum.HasValue && CanSetMaximum;

                if (isMinimumInclusive && isMaximumInclusive)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else if (isMinimumInclusive)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than " + MaximumString;
                }
                else if (isMaximumInclusive)
                {
                    Error = "Value should be greater than " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else
                {
                    Error = "Value should be greater than " + MinimumString + " and less than " + MaximumString;
                }
            }

            return validationResult;
        }

        private static void OnValidationHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IntegerTextBox).OnValidationHandlerChanged(e);
        }

        private void OnValidationHandlerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Removes decimal separator
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="caret">Caret index</param>
        /// <param name="selectionLength">Selection length</param>
        /// <returns>Text</returns>
        private string RemoveAndInsertDecimalSeparator(string text, ref int caret, ref int selectionLength)
        {
            //remove old decimal separator
            int separator = -1;
            while ((separator = text.IndexOf(DecimalSeparator)) != -1)
            {
                text = text.Substring(0, separator) + text.Substring(separator + 1);
                if (caret > separator)
                {
                    //character that is deleted is before caret, so must reduce caret also
                    caret--;
                }
            }

            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                if (caret == 0)
                {
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 3;
                }
                else if (caret == 1)
                {
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 2;
                }
                else
                {
                    text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                    caret++;
                }
            }
            else if (caret == 0)
            {
                //insert the decimal separator at the start
                text = "0" + DecimalSeparator + text;
                caret += 2;
            }
            else
            {
                text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                caret++;
            }

            if (caret == text.Length)
            {
                //put trailing 0 at the end and select it
                selectionLength = 1;
                text += "0";
            }

            return text;
        }

        /// <summary>
        /// Inserts text at the current caret position if valid
        /// </summary>
        /// <param name="textToInsert">Text to insert</param>
        /// <returns>Is successful</returns>
        private bool TryInsertTextToCaret(string textToInsert)
        {
            if (IsSymbolValid(textToInsert))
            {
                //if two IME characters are being inputted, the first one maybe empty
                //empty string will be available for ignoration
                if (!IsTextChange)
                {
                    //get the current text
                    string text = TextBox.Text;
                    int selectionLength = 0;
                    //remove selection as we will replace it with the input text
                    if (TextBox.SelectionLength > 0)
                    {
                        //get the current text without selection
                        text = text.Substring(0, TextBox.SelectionStart) + text.Substring(TextBox.SelectionStart + TextBox.SelectionLength);
                    }

                    //get the caret position in the current text
                    int caret = TextBox.SelectionStart;
                    if (textToInsert == DecimalSeparator)
                    {
                        text = RemoveAndInsertDecimalSeparator(text, ref caret, ref selectionLength);
                    }
                    else if (textToInsert == NegativeSign)
                    {
                        //toggle negative sign
                        text = ToggleNegativeSign(text, ref caret);
                    }
                    else
                    {
                        //insert input text at caret position
                        text = text.Substring(0, caret) + textToInsert + (caret < text.Length ? text.Substring(caret) : string.Empty);
                        caret += textToInsert.Length;
                    }

                    TextBox.Text = text;
                    TextBox.CaretIndex = caret;
                    TextBox.SelectionStart = caret;
                    TextBox.SelectionLength = selectionLength;
                }

                IsTextChange = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Toggle negative number sign
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="caret">Caret index</param>
        /// <returns>Text</returns>
        private string ToggleNegativeSign(string text, ref int caret)
        {
            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                caret = caret == 0 ? 0 : caret - 1;
                return text.Substring(1);
            }
            else
            {
                caret++;
                return NegativeSign + text;
            }
        }

        /// <summary>
        /// Updates the visibility of the error
        /// </summary>
        /// <param name="visible">True if error is to be visible, else false</param>
        private void UpdateErrorVisibility(bool visible)
        {
            if (!visible)
            {
                Error = null;
            }

            ErrorVisibility = !visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Check whether value needs to be cast up
        /// </summary>
        /// <param name="value">Current value</param>
        /// <returns>Boolean result</returns>
        protected bool IsUpperCastNeed(double value)
        {
            //round up while the value is below the middle(min-max) value
            bool isCeiling = false;
            if (Minimum.HasValue && Maximum.HasValue && MinMaxMidValue().CompareTo(value) > 0)
            {
                isCeiling = true;
            }
            return isCeiling;
        }

        /// <summary>
        /// Generate formated text based on value
        /// </summary>
        /// <param name="currentValue">Current value</param>
        /// <returns>Resulting text</returns>
        protected string GenerateFormatedText(double currentValue)
        {
            string text = currentValue.ToString(Format, CultureInfo.CurrentCulture);

            //for lower value, check if the limit can be round down up to the significant number
            bool isCeiling = IsUpperCastNeed(currentValue);

            int integralDigitCount = (int)Math.Log10(Math.Abs(currentValue)) + 1;
            int precisionCount = 0;
            int decimalsToRound = 0;
            bool isValidGFormat = false;
            if (Format.StartsWith("g", StringComparison.InvariantCultureIgnoreCase) &&
                int.TryParse(Format.TrimStart('g', 'G'), out precisionCount))
            {
                //when Format is "g*", we had the flexibility of adjusting the the board number
                //since g of * represent significance of number
                isValidGFormat = true;
                if (precisionCount > integralDigitCount)
                {
                    decimalsToRound = precisionCount - integralDigitCount;
                }
            }

            if (isValidGFormat)
            {
                text = (isCeiling ? CeilingRound(currentValue, decimalsToRound) : FloorRound(currentValue, decimalsToRound)).ToString(CultureInfo.CurrentCulture);
            }

            return text;
        }

        /// <summary>
        /// Round down
        /// </summary>
        /// <param name="currentValue">Number</param>
        /// <param name="number">Number of decimal to round off</param>
        /// <returns>Rounded number</returns>
        protected double FloorRound(double currentValue, int number)
        {
            if (number > 0)
            {
                var powerValue = Math.Pow(10, number);
                return Math.Floor(currentValue * powerValue) / powerValue;
            }
            else
                return Math.Floor(currentValue);
        }

        /// <summary>
        /// Round up
        /// </summary>
        /// <param name="currentValue">Number</param>
        /// <param name="number">Number of decimal to round off</param>
        /// <returns>Rounded up number</returns>
        protected double CeilingRound(double currentValue, int number)
        {
            if (number > 0)
            {
                var powerValue = Math.Pow(10, number);
                return Math.Ceiling(currentValue * powerValue) / powerValue;
            }
            else
                return Math.Ceiling(currentValue);
        }

        /// <summary>
        /// Checks whether the string contains any characters that cannot be used in an integer input
        /// </summary>
        /// <param name="str">The string to check</param>
        /// <returns>True if the string is an allowed negative sign or contains only digits. Else false.</returns>
        protected virtual bool IsSymbolValid(string str)
        {
            if (IsNegativeAllowed && str == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return true;
            }
            else
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (!Char.IsDigit(str[i]))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Allows user to update the value using the text.
        /// </summary>
        protected override void UpdateValueFromText()
        {
            //Check if text property has been modified
            if (TextModified)
            {
                int newValue;
                if (ValidateTextAndSetError(TextBox.Text, out newValue))
                {
                    Value = newValue;
                }
                else
                {
                    UpdateTextFromValue();
                }
                TextModified = false;
            }
        }

        /// <summary>
        /// Updates the text of the textbox based on the value
        /// </summary>
        protected override void UpdateTextFromValue()
        {
            //Just set the text to the Formated Text
            Text = FormatedText;

            //Update the visibility of the error based on the value
            if (!Value.HasValue)
            {
                UpdateErrorVisibility(false);
            }
        }

        /// <summary>
        /// Processes the input from keyboard.
        /// </summary>
        /// <param name="e">TextComposition Argument from PreviewTextInput event</param>
        protected override void OnPreviewTextBoxTextInput(TextCompositionEventArgs e)
        {
            //Get the text input; what is not inserted is dropped
            TryInsertTextToCaret(e.Text);
            e.Handled = true;
        }

        /// <summary>
        /// Increments (+ or -) the value of the control by the increment and the number denoted
        /// </summary>
        /// <param name="incrementCount">The number of increments</param>
        protected override void DoIncrement(int incrementCount)
        {
            if (Increment.HasValue && !EqualityComparer<int>.Default.Equals(Increment.Value, ZeroValue))
            {
                //The value will be the textEntered if there is textEntered and it is greater than or less than lastValue 
                //Else, the value will be the lastValue
                int value = 0;
                bool isValue = true;

                //Check if text property has been modified or if text is valid value
                if (TextModified == false || ConvertToValue(Text, out value) == false)
                {
                    //if value is int, use Value as currentValue to increment from
                    if (Value.HasValue)
                    {
                        value = Value.Value;
                    }
                    else
                    {
                        isValue = false;
                    }
                }

                if (isValue)
                {
                    var incrementedValue = GetIncrementedValue(value, incrementCount);

                    //Checks whether the incremented value is lower than lastValue, or than the typed value when there is no lastValue.
                    if(incrementedValue.CompareTo(Value ?? value) < 0)
                    {
                        //Check if there is a minimum value, 
                        //if there is no minimum value, there is no lower limit.
                        //
                        //If there is a minimum value,
                        //check whether the incremented value is beyond the min value.
                        //
                        //If the incremented value does not go beyond the min value,
                        //then the value will still be the incrementedValue
                        //
                        //Else, if the min value is less than the lastValue and the value can become the min value,
                        //the value will be the min value.
                        //else, the value will be the lastValue.
                        if (Minimum.HasValue == false)
                        {
                            Value = incrementedValue;
                        }
                        else if (Minimum.Value.CompareTo(incrementedValue) < 0)
                        {
                            Value = incrementedValue;
                        }
                        else if (Minimum.Value.CompareTo(Value ?? value) < 0 && CanSetMinimum)
                        {
                            Value = Minimum.Value;
                        }
                    }
                    //Checks whether the incremented value is greater than lastValue.
                    else if (incrementedValue.CompareTo(Value ?? value) > 0)
                    {
                        //Check if there is a maximum value, 
                        //if there is no maximum value, there is no upper limit.
                        //
                        //if there is a maximum value,
                        //Check whether the incremented value is beyond the max value.
                        //
                        //If the incremented value does not go beyond the max value,
                        //then the value will still be the incrementedValue
                        //
                        //Else, if the max value is greater than the lastValue and the value can become the max value,
                        //the value will be the max value.
                        //else, the value will be the lastValue.
                        if (Maximum.HasValue == false)
                        {
                            Value = incrementedValue;
                        }
                        else if (Maximum.Value.CompareTo(incrementedValue) > 0)
                        {
                            Value = incrementedValue;
                        }
                        else if (Maximum.Value.CompareTo(Value ?? value) > 0 && CanSetMaximum)
                        {
                            Value = Maximum.Value;
                        }
                    }
                }
            }

            TextModified = false;
        }

        /// <summary>
        /// Pasting event handler, which pastes the given text to the input textbox
        /// </summary>
        /// <param name="clipboardText"></param>
        protected override void OnTextPasting(string clipboardText)
        {
            for (var i = 0; i < clipboardText.Length; i++)
            {
                TryInsertTextToCaret(clipboardText[i].ToString());
            }
        }

        /// <summary>
        /// To check whether the current value is valid
        /// </summary>
        /// <returns>True if valid, else false</returns>
        protected override bool IsValidValue()
        {
            //Validate the current value
            var source = TextBox.Text;
            bool isValueValid = false;
            int value = 0;

            if (!string.IsNullOrWhiteSpace(source) &&
                ConvertToValue(source, out value) &&
                CheckZero(value) &&
                CheckLimits(value) &&
                CheckValidationHandler(value))
            {
                isValueValid = true;
            }

            return isValueValid;
        }

        protected string FormatedText
        {
            get
            {
                string result = !Value.HasValue ? string.Empty : Value.Value.ToString(CultureInfo.CurrentCulture);
                //convert value to decimal string that closest matched the format
                if (result.IndexOf('e') >= 0 || result.IndexOf('E') >= 0)
                {
                    result = Value.Value.ToString("f0", CultureInfo.CurrentCulture);
                }
                return result;
            }
        }

        /// <summary>
        /// Converts the minimum value to text
        /// </summary>
        /// <returns>The minimum value in string format</returns>
        protected string MinimumString
        {
            get
            {
                if (Minimum.HasValue)
                {
                    return Minimum.Value.ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    return int.MinValue.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Converts the maximum value to text
        /// </summary>
        /// <returns>The maximum value in string format</returns>
        protected string MaximumString
        {
            get
            {
                if (Maximum.HasValue)
                {
                    return Maximum.Value.ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    return int.MaxValue.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Gets min max avarage
        /// </summary>
        /// <returns></returns>
        protected double MinMaxMidValue()
        {
            double midValue = 0;

            if (Minimum.HasValue && Maximum.HasValue)
            {
                midValue = (Minimum.Value + Maximum.Value) / 2;
            }

            return midValue;
        }

        /// <summary>
        /// Converts the input value to the actual core value
        /// </summary>
        /// <param name="text">The textbox value</param>
        /// <param name="value">The resulting core value</param>
        /// <returns>True if conversion is successful else false</returns>
        protected bool ConvertToValue(string text, out int value)
        {
            return int.TryParse(text, out value);
        }

        /// <summary>
        /// Increments the value and returns the new value
        /// </summary>
        /// <param name="value">The initial value</param>
        /// <returns>The incremented value</returns>
        protected int GetIncrementedValue(int value, int incrementCount)
        {
            return value + Increment.Value * incrementCount;
        }

        #endregion Supporting functions

        static IntegerTextBox()
        {
            FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(IntegerTextBox),
                new UIPropertyMetadata("g5", FormatChanged));
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(int?), typeof(IntegerTextBox),
                new UIPropertyMetadata(null, OnMinimumChanged));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(int?), typeof(IntegerTextBox),
                new UIPropertyMetadata(null, OnMaximumChanged));
            ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));
            IsZeroAllowedProperty = DependencyProperty.Register("IsZeroAllowed", typeof(bool), typeof(IntegerTextBox),
                new UIPropertyMetadata(true, OnIsZeroAllowedChanged));
            CanSetMinimumProperty = DependencyProperty.Register("CanSetMinimum", typeof(bool), typeof(IntegerTextBox),
                new UIPropertyMetadata(true, OnCanSetMinimumChanged));
            CanSetMaximumProperty = DependencyProperty.Register("CanSetMaximum", typeof(bool), typeof(IntegerTextBox),
                new UIPropertyMetadata(true, OnCanSetMaximumChanged));
            ValidationHandlerProperty = DependencyProperty.Register("ValidationHandler", typeof(Action<InputValidationArgs<int>>), typeof(IntegerTextBox),
                new UIPropertyMetadata(null, OnValidationHandlerChanged));
            IncrementProperty = DependencyProperty.Register("Increment", typeof(int?), typeof(IntegerTextBox), new UIPropertyMetadata(null));
        }
    }

    #endregion IntegerTextBox
}
