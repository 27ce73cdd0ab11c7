/*
 * Provides a numeric text box bound to a nullable double Value, with optional Minimum and Maximum
 * bounds, a zero ban, a caller-supplied validation handler, display formatting and stepping by
 * Increment. Typed or pasted characters are intercepted and applied by TryInsertTextToCaret. Each
 * text change is validated and sets TextModified. UpdateValueFromText later commits valid text to
 * Value or restores the text from Value. A Value change reformats the text, revalidates and clears
 * TextModified. Changes to the bounds, the zero flag or the handler revalidate the current Value.
 * All paths report through the shared Error and ErrorVisibility state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace ZalmeFen.Controls.Components.Controls.TextBoxs
{
    public class DoubleTextBox : NumberTextBoxBase
    {
        #region Public Properties

        /// <summary>
        /// Default format "g5" is a general format with five significant digits;
        /// GenerateFormatedText gives such "g" formats special rounding toward the Minimum–Maximum
        /// midpoint.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(string), typeof(DoubleTextBox),
                new UIPropertyMetadata("g5", FormatChanged));

        /// <summary>
        /// Binds two-way by default, so a committed edit flows back to the bound source without the
        /// binding having to set Mode.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(DoubleTextBox),
                new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double?), typeof(DoubleTextBox),
                new UIPropertyMetadata((double?)null, OnMinimumChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double?), typeof(DoubleTextBox),
                new UIPropertyMetadata((double?)null, OnMaximumChanged));

        /// <summary>
        /// When false, zero fails CheckZero, and a Minimum or Maximum equal to zero is made
        /// exclusive through CanSetMinimum and CanSetMaximum.
        /// </summary>
        public static readonly DependencyProperty IsZeroAllowedProperty =
            DependencyProperty.Register("IsZeroAllowed", typeof(bool), typeof(DoubleTextBox),
                new UIPropertyMetadata(true, OnIsZeroAllowedChanged));

        /// <summary>
        /// Decides whether Minimum itself is an accepted value (inclusive bound) or only values
        /// strictly above it are; the getter can override a stored true.
        /// </summary>
        public static readonly DependencyProperty CanSetMinimumProperty =
            DependencyProperty.Register("CanSetMinimum", typeof(bool), typeof(DoubleTextBox),
                new UIPropertyMetadata(true, OnCanSetMinimumChanged));

        public static readonly DependencyProperty CanSetMaximumProperty =
            DependencyProperty.Register("CanSetMaximum", typeof(bool), typeof(DoubleTextBox),
                new UIPropertyMetadata(true, OnCanSetMaximumChanged));



        /// <summary>
        /// Invoked with an InputValidationArgs carrying the candidate value; the handler reports
        /// rejection by leaving IsValid false and supplying Error text.
        /// </summary>
        public static readonly DependencyProperty ValidationHandlerProperty =
            DependencyProperty.Register("ValidationHandler", typeof(Action<InputValidationArgs<double>>), typeof(DoubleTextBox),
                new UIPropertyMetadata(null, OnValidationHandlerChanged));

        /// <summary>
        /// A null or zero Increment makes DoIncrement change nothing.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(double?), typeof(DoubleTextBox), new UIPropertyMetadata(null));

        protected double ZeroValue
        {
            get { return 0d; }
        }

        protected string NegativeSign
        {
            get
            {
                return NumberFormatInfo.CurrentInfo.NegativeSign;
            }
        }

        protected string DecimalSeparator
        {
            get
            {
                return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            }
        }

        /// <summary>
        /// Negative input is allowed when there is no Minimum or the Minimum is below zero; with
        /// Minimum 0 or 5 the negative sign key is rejected by IsSymbolValid.
        /// </summary>
        private bool IsNegativeAllowed
        {
            get
            {
                if (Minimum.HasValue)
                {
                    return Minimum.Value.CompareTo(ZeroValue) < 0;
                }
                return true;
            }
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }
        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public bool IsZeroAllowed
        {
            get { return (bool)GetValue(IsZeroAllowedProperty); }
            set { SetValue(IsZeroAllowedProperty, value); }
        }

        public bool CanSetMinimum
        {
            // Returns false even if the stored flag is true when Minimum is exactly zero and zero
            // is not allowed, because an inclusive bound of 0 would contradict the zero ban. For
            // example, Minimum 0 with IsZeroAllowed false accepts 0.1 but not 0.
            get
            {
                var zeroValue = 0.0;
                ConvertToValue("0", out zeroValue);
                var result = (bool)GetValue(CanSetMinimumProperty);
                if (Minimum.HasValue && Minimum.Value.CompareTo(zeroValue) == 0 && !IsZeroAllowed)
                {
                    result = false;
                }
                return result;
            }
            set
            {
                SetValue(CanSetMinimumProperty, value);
            }
        }

        public bool CanSetMaximum
        {
            // Mirrors CanSetMinimum: a Maximum of exactly zero is forced exclusive when zero is
            // not allowed.
            get
            {
                var zeroValue = 0.0;
                ConvertToValue("0", out zeroValue);
                var result = (bool)GetValue(CanSetMaximumProperty);
                if (Maximum.HasValue && Maximum.Value.CompareTo(zeroValue) == 0 && !IsZeroAllowed)
                {
                    result = false;
                }
                return result;
            }
            set
            {
                SetValue(CanSetMaximumProperty, value);
            }
        }


        public Action<InputValidationArgs<double>> ValidationHandler
        {
            get { return (Action<InputValidationArgs<double>>)GetValue(ValidationHandlerProperty); }
            set { SetValue(ValidationHandlerProperty, value); }
        }

        public double? Increment
        {
            get { return (double?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public bool IsValueValid
        {
            // Validates the current displayed text, not Value, and as a side effect updates Error
            // and ErrorVisibility.
            get
            {
                double res;
                return ValidateTextAndSetError(TextBox.Text, out res);
            }
        }

        #endregion

        #region Event Handler

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).ValueChanged(e);
        }

        protected override void UpdateErrorVisibility()
        {
            base.UpdateErrorVisibility();
        }

        /// <summary>
        /// Regenerates the text from the new value, then validates the value itself; a null Value
        /// hides any error instead of reporting "Value should be provided". TextModified is cleared
        /// last so a later UpdateValueFromText or DoIncrement works from Value rather than treating
        /// the regenerated text as a user edit.
        /// </summary>
        private void ValueChanged(DependencyPropertyChangedEventArgs e)
        {

            UpdateTextFromValue();
            if (e.NewValue == null)
            {
                UpdateErrorVisibility(false);
            }
            else
            {
                ValidateValueAndSetError((double)e.NewValue);
            }
            TextModified = false;
        }

        private static void FormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).FormatChanged(e);
        }

        private void FormatChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnMinimumChanged(e);
        }

        /// <summary>
        /// A bound change can alter the formatted text, because GenerateFormatedText rounds toward
        /// the bounds' midpoint, and can make the current Value invalid, so both are refreshed.
        /// </summary>
        private void OnMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnMaximumChanged(e);
        }

        private void OnMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTextFromValue();
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnIsZeroAllowedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnIsZeroAllowedChanged(e);
        }

        /// <summary>
        /// Only revalidates; the text is unaffected because formatting does not depend on the zero
        /// flag.
        /// </summary>
        private void OnIsZeroAllowedChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnCanSetMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnCanSetMinimumChanged(e);
        }

        private void OnCanSetMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnCanSetMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnCanSetMaximumChanged(e);
        }

        private void OnCanSetMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        /// <summary>
        /// Runs on every text change and shows the error immediately. It does not write Value; it
        /// only flags the text as pending so UpdateValueFromText can commit it later.
        /// </summary>
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            double res;
            ValidateCustomTextAndSetError(newValue, out res);
            TextModified = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Order of checks: blank text, then parse failure, then the value checks. The first
        /// failing step owns the Error message, and the visibility update at the end hides the
        /// error and clears Error when valid. ConvertToValue parses with the current culture, so
        /// "1,5" is a number only where the comma is the decimal separator.
        /// </summary>
        private bool ValidateTextAndSetError(string newValue, out double value)
        {
            var isValid = false;
            value = 0d;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else if (ValidateValueAndSetError(value))
                {
                    isValid = true;
                }
            }
            else
            {
                Error = "Value should be provided";
            }
            UpdateErrorVisibility(!isValid);
            return isValid;
        }

        /// <summary>
        /// Short-circuits in the order zero, limits, handler, so the handler is never called for a
        /// value already rejected by the zero or range rules.
        /// </summary>
        private bool ValidateValueAndSetError(double value)
        {
            var isValid = false;
            if (CheckZero(value) && CheckLimits(value) && CheckValidationHandler(value))
            {
                isValid = true;
            }
            UpdateErrorVisibility(!isValid);
            return isValid;
        }

        /// <summary>
        /// Path used while typing; it keeps the same step order and messages as
        /// ValidateTextAndSetError but finishes through ValidateCustomValueAndSetError and
        /// CheckCustomValidationHandler.
        /// </summary>
        private bool ValidateCustomTextAndSetError(string newValue, out double value)
        {
            var isValid = false;
            value = 0d;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else if (ValidateCustomValueAndSetError(value))
                {
                    isValid = true;
                }
            }
            else
            {
                Error = "Value should be provided";
            }
            UpdateErrorVisibility(!isValid);
            return isValid;
        }

        private bool ValidateCustomValueAndSetError(double value)
        {
            var isValid = false;
            if (CheckZero(value) && CheckLimits(value) && CheckCustomValidationHandler(value))
            {
                isValid = true;
            }
            UpdateErrorVisibility(!isValid);
            return isValid;
        }

        /// <summary>
        /// A fresh args object is built per call, so the handler sees only Value and must set
        /// IsValid and Error itself. No handler means every value passes this step.
        /// </summary>
        private bool CheckValidationHandler(double value)
        {
            if (ValidationHandler != null)
            {
                var args = new InputValidationArgs<double> { Value = value };
                ValidationHandler(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }
            return true;
        }

        private bool CheckCustomValidationHandler(double value)
        {
            if (ValidationHandler != null)
            {
                var args = new InputValidationArgs<double> { Value = value };
                ValidationHandler(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }
            return true;
        }

        private bool CheckZero(double value)
        {
            if (!IsZeroAllowed && value.CompareTo(ZeroValue) == 0)
            {
                Error = "Value cannot be zero";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each bound is inclusive or exclusive depending on CanSetMinimum and CanSetMaximum; the
        /// Maximum check runs only if the Minimum check passed. For example, with Minimum 1,
        /// Maximum 10, CanSetMinimum true and CanSetMaximum false, 1 passes, 10 fails and 9.99
        /// passes.
        /// </summary>
        private bool CheckLimits(double value)
        {
            var isValid = true;
            if (Minimum.HasValue)
            {
                if (CanSetMinimum)
                {
                    isValid = isValid && Minimum.Value.CompareTo(value) <= 0;
                }
                else
                {
                    isValid = isValid && Minimum.Value.CompareTo(value) < 0;
                }
            }

            if (isValid && Maximum.HasValue)
            {
                if (isValid && CanSetMaximum)
                {
                    isValid = Maximum.Value.CompareTo(value) >= 0;
                }
                else
                {
                    isValid = Maximum.Value.CompareTo(value) > 0;
                }
            }

            // The message is chosen from the inclusiveness of each bound. A missing bound is
            // described through MinimumString or MaximumString, which fall back to "Negative
            // Infinity" or "Infinity".
            if (!isValid)
            {
                var canSetMin = Minimum.HasValue && CanSetMinimum;
                var canSetMax = Maximum.HasValue && CanSetMaximum;

                if (canSetMin && canSetMax)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else if (canSetMin)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than " + MaximumString;
                }
                else if (canSetMax)
                {
                    Error = "Value should be greater than " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else
                {
                    Error = "Value should be greater than " + MinimumString + " and less than " + MaximumString;
                }
            }

            return isValid;
        }

        private static void OnValidationHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DoubleTextBox).OnValidationHandlerChanged(e);
        }

        /// <summary>
        /// A new handler may reject the current value, so Value is rechecked at once instead of
        /// waiting for the next edit.
        /// </summary>
        private void OnValidationHandlerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value.HasValue)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        // This function is called only when text is being typed.
        private string RemoveAndInsertDecimalSeparator(string text, ref int caret, ref int selectionLength)
        {
            // Strips every existing separator and shifts the caret left for each one removed
            // before it, so the new separator replaces any old one instead of adding a second.
            while (true)
            {

                // Ignore previous decimal symbol if present.
                var decimalSepIdx = text.IndexOf(DecimalSeparator);
                if (decimalSepIdx == -1)
                {
                    break;
                }
                text = text.Substring(0, decimalSepIdx) + text.Substring(decimalSepIdx + 1);
                if (caret > decimalSepIdx)
                {
                    caret--;
                }
            }

            // Check for negative.
            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                // If we are at the beginning then we need to insert zero before decimal point.
                if (caret == 0)
                {
                    // Caret before the sign: "-5" becomes "-0.5" and the caret moves from 0 to 3,
                    // just after the new separator.
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 3;
                }
                else if (caret == 1)
                {
                    // Caret right after the sign: "-5" becomes "-0.5" and the caret moves from 1
                    // to 3, the same final position as the caret-0 case.
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 2;
                }
                else
                {
                    text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                    caret++;
                }
            }
            else
            {
                // Typing the separator at the very start prefixes a zero, so "5" with caret 0
                // becomes "0.5" with the caret at 2.
                if (caret == 0)
                {
                    text = "0" + DecimalSeparator + text;
                    caret += 2;
                }
                else
                {
                    text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                    caret++;
                }
            }

            // A separator typed at the end gets a trailing zero that is left selected, so "12"
            // with caret 2 becomes "12.0" with the "0" selected and replaced by the next digit.
            if (caret == text.Length)
            {
                selectionLength = 1;
                text += "0";
            }
            return text;
        }

        /// <summary>
        /// Returns true for any accepted symbol even when the edit is skipped because IsTextChange
        /// is set; that flag is always reset here so only one input is skipped. Rejected symbols
        /// leave the text untouched.
        /// </summary>
        private bool TryInsertTextToCaret(string textToInsert)
        {
            if (IsSymbolValid(textToInsert))
            {
                if (!IsTextChange)
                {
                    var text = TextBox.Text;
                    var selectionLength = 0;
                    // A selection is deleted first and the caret starts at its start, so typing
                    // replaces the selection as in a normal text box.
                    if (TextBox.SelectionLength > 0)
                    {
                        text = text.Substring(0, TextBox.SelectionStart)
                            + text.Substring(TextBox.SelectionStart + TextBox.SelectionLength);
                    }
                    var caret = TextBox.SelectionStart;
                    if (textToInsert == DecimalSeparator)
                    {
                        text = RemoveAndInsertDecimalSeparator(text, ref caret, ref selectionLength);
                    }
                    else if (textToInsert == NegativeSign)
                    {
                        text = ToggleNegativeSign(text, ref caret);
                    }
                    else
                    {
                        text = text.Substring(0, caret)
                            + textToInsert
                            + (caret < text.Length ? text.Substring(caret) : string.Empty);
                        caret += textToInsert.Length;
                    }
                    // Text, caret and selection are written back in that order; selectionLength is
                    // non-zero only when RemoveAndInsertDecimalSeparator appended a placeholder
                    // zero to select.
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
        /// The sign toggles at the front wherever the caret is, and the caret shifts with it: "-12"
        /// with caret 2 becomes "12" with caret 1, and "12" with caret 0 becomes "-12" with caret
        /// 1.
        /// </summary>
        private string ToggleNegativeSign(string text, ref int caret)
        {
            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                caret = caret != 0 ? caret - 1 : 0;
                return text.Substring(1);
            }
            else
            {
                caret++;
                return NegativeSign + text;
            }
        }

        /// <summary>
        /// Hiding the error also clears Error, so callers set Error before showing it and never
        /// need to reset it themselves.
        /// </summary>
        private void UpdateErrorVisibility(bool visible)
        {
            if (!visible)
            {
                Error = null;
            }
            ErrorVisibility = !visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// An empty string stands for a null Value. If formatting still yields exponent notation,
        /// the text falls back to "f0", a whole number without exponent.
        /// </summary>
        protected string FormatedText
        {
            get
            {
                var text = !Value.HasValue ? string.Empty : GenerateFormatedText(Value.Value);
                if (text.IndexOf('e') >= 0 || text.IndexOf('E') >= 0)
                {
                    text = Value.Value.ToString("f0", CultureInfo.CurrentCulture);
                }
                return text;
            }
        }

        protected string MinimumString
        {
            get
            {
                if (Minimum.HasValue)
                {
                    return GenerateMinimumStringValue(Minimum.Value);
                }
                return "Negative Infinity";
            }
        }

        protected string MaximumString
        {
            get
            {
                if (Maximum.HasValue)
                {
                    return GenerateMaximumStringValue(Maximum.Value);
                }
                return "Infinity";
            }
        }

        /// <summary>
        /// Accepts the culture's decimal separator, the negative sign only when IsNegativeAllowed,
        /// or a string made only of digits. An empty string passes the digit loop and is accepted.
        /// </summary>
        protected bool IsSymbolValid(string str)
        {
            if (str == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                return true;
            }
            else if (IsNegativeAllowed && str == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return true;
            }
            else
            {
                for (var i = 0; i < str.Length; i++)
                {
                    if (!char.IsDigit(str[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True only when both bounds are set and the value lies below their midpoint, for example
        /// Minimum 0, Maximum 100 and value 12.3.
        /// </summary>
        protected bool IsUpperCastNeed(double value)
        {
            var isUpperCast = false;
            if (Minimum != null && Maximum != null &&
                MinMaxMidValue().CompareTo(value) > 0)
            {
                isUpperCast = true;
            }
            return isUpperCast;
        }

        /// <summary>
        /// For a "gN" format the text is rounded to N significant digits by rounding the fractional
        /// digits down, or up for values below the bounds' midpoint, instead of using standard
        /// rounding. For example, with "g5" and 12.3456789: integralDigitCount = (int)log10(12.35)
        /// + 1 = 2 and decimalsToRound = 3. That gives 12.345 with no bounds, or 12.346 with
        /// Minimum 0 and Maximum 100. Other formats return the plain ToString(Format) result.
        /// </summary>
        protected string GenerateFormatedText(double currentValue)
        {
            var formattedStringValue = currentValue.ToString(Format, CultureInfo.CurrentCulture);
            var isUpperCast = IsUpperCastNeed(currentValue);

            var integralDigitCount = (int)Math.Log10(Math.Abs(currentValue)) + 1;
            int precisionCount;
            var decimalsToRound = 0;
            var isValidGFormat = false;

            if (Format.StartsWith("g", StringComparison.InvariantCultureIgnoreCase) &&
                int.TryParse(Format.TrimStart('g', 'G'), out precisionCount))
            {
                isValidGFormat = true;
                if (precisionCount > integralDigitCount)
                {
                    decimalsToRound = precisionCount - integralDigitCount;
                }
            }

            if (isValidGFormat)
            {
                formattedStringValue =
                    (isUpperCast ?
                     CeilingRound(currentValue, decimalsToRound) :
                     FloorRound(currentValue, decimalsToRound)).ToString(CultureInfo.CurrentCulture);
            }
            return formattedStringValue;
        }

        /// <summary>
        /// Returns zero when either bound is missing; callers check both bounds before relying on
        /// it.
        /// </summary>
        protected double MinMaxMidValue()
        {
            var minMaxMidVal = .0d;
            if (Minimum != null && Maximum != null)
            {
                minMaxMidVal = (Minimum.Value + Maximum.Value) / 2;
            }
            return minMaxMidVal;
        }

        /// <summary>
        /// Uses the overload without a provider, so parsing follows the current culture, consistent
        /// with NegativeSign and DecimalSeparator.
        /// </summary>
        protected bool ConvertToValue(string text, out double value)
        {
            return double.TryParse(text, out value);
        }

        /// <summary>
        /// Counts the characters from the first '#' to the end of Format as the digits to keep, so
        /// "0.##" keeps 2. The Minimum is rounded up to that many digits; a Format starting with
        /// '#' or without one leaves the value unrounded.
        /// </summary>
        private string GenerateMinimumStringValue(double minimumValue)
        {
            var indexOfFirstHash = Format.IndexOf("#");
            var digitsAfterDot = 0;
            if (indexOfFirstHash > 0)
            {
                digitsAfterDot = Format.Substring(indexOfFirstHash).Length;
            }
            var lowestVal = indexOfFirstHash > 0 ? CeilingRound(minimumValue, digitsAfterDot) : minimumValue;
            return lowestVal.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Same digit count as GenerateMinimumStringValue, but the Maximum is rounded down, so the
        /// shown limit never lies above the real one.
        /// </summary>
        private string GenerateMaximumStringValue(double maximumValue)
        {
            var indexOfFirstHash = Format.IndexOf("#");
            var digitsAfterDot = 0;
            if (indexOfFirstHash > 0)
            {
                digitsAfterDot = Format.Substring(indexOfFirstHash).Length;
            }
            var highestVal = indexOfFirstHash > 0 ? FloorRound(maximumValue, digitsAfterDot) : maximumValue;
            return highestVal.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Rounds down to the given number of decimals by scaling: FloorRound(12.3456, 3) computes
        /// floor(12345.6) / 1000 = 12.345. Zero or fewer decimals floors to a whole number.
        /// </summary>
        protected double FloorRound(double currentValue, int number)
        {
            if (number > 0)
            {
                var factor = Math.Pow(10, number);
                return Math.Floor(currentValue * factor) / factor;
            }
            else
            {
                return Math.Floor(currentValue);
            }
        }

        /// <summary>
        /// Rounds up by the same scaling: CeilingRound(12.3451, 3) = 12.346. Zero or fewer decimals
        /// gives the whole-number ceiling.
        /// </summary>
        protected double CeilingRound(double currentValue, int number)
        {
            if (number > 0)
            {
                var factor = Math.Pow(10, number);
                return Math.Ceiling(currentValue * factor) / factor;
            }
            else
            {
                return Math.Ceiling(currentValue);
            }
        }

        /// <summary>
        /// Steps the value, then rounds the result by passing it through Format and parsing it
        /// back, so repeated steps stay at the displayed precision. Increment must have a value
        /// here; DoIncrement checks this before calling.
        /// </summary>
        protected double GetIncrementedValue(double value, int incrementCount)
        {
            var newValue = value + (Increment.Value * incrementCount);
            var text = newValue.ToString(Format, CultureInfo.CurrentCulture);
            // A "g" format writes whole digits beyond its precision in exponent form and drops
            // them, so such a value keeps its whole digits, as in FormatedText.
            if (Math.Abs(newValue) >= 1 && (text.IndexOf('e') >= 0 || text.IndexOf('E') >= 0))
            {
                text = newValue.ToString("f0", CultureInfo.CurrentCulture);
            }
            return double.Parse(text, CultureInfo.CurrentCulture);
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// A null Value yields empty text, and its error is hidden because an empty box bound to
        /// null is not reported as invalid here.
        /// </summary>
        protected override void UpdateTextFromValue()
        {
            Text = FormatedText;
            if (!Value.HasValue)
            {
                UpdateErrorVisibility(false);
            }
        }

        /// <summary>
        /// Marks the input handled so the TextBox never applies raw keystrokes; every change goes
        /// through TryInsertTextToCaret, which drops characters it rejects.
        /// </summary>
        protected override void OnPreviewTextBoxTextInput(TextCompositionEventArgs e)
        {
            TryInsertTextToCaret(e.Text);
            e.Handled = true;
        }

        /// <summary>
        /// Starts from the typed text when it was modified and parses, otherwise from Value; with
        /// neither there is nothing to step. A step toward a bound that would reach or pass it
        /// clamps to the bound, and only when the bound is inclusive. For example, with Increment
        /// 0.5, Value 1 and Maximum 1.2, newValue 1.5 is beyond the bound, so Value becomes 1.2 if
        /// CanSetMaximum is true and stays 1 otherwise.
        /// </summary>
        protected override void DoIncrement(int incrementCount)
        {
            if (Increment.HasValue && !EqualityComparer<double>.Default.Equals(Increment.Value, ZeroValue))
            {
                var temp = 0.0;
                var isTemp = true;
                if (!TextModified || !ConvertToValue(Text, out temp))
                {
                    if (Value.HasValue)
                    {
                        temp = Value.Value;
                    }
                    else
                    {
                        isTemp = false;
                    }
                }

                if (isTemp)
                {
                    var newValue = GetIncrementedValue(temp, incrementCount);
                    // Direction is judged against Value, falling back to the starting number when
                    // Value is null, so a negative incrementCount takes the Minimum branch.
                    if (newValue.CompareTo(Value ?? temp) < 0)
                    {
                        if (Minimum == null)
                        {
                            Value = newValue;
                        }
                        else
                        {
                            if (Minimum.Value.CompareTo(newValue) < 0)
                            {
                                Value = newValue;
                            }
                            else if (Minimum.Value.CompareTo(Value ?? temp) < 0 && CanSetMinimum)
                            {
                                Value = Minimum.Value;
                            }
                        }
                    }
                    else if (newValue.CompareTo(Value ?? temp) > 0)
                    {
                        if (Maximum == null)
                        {
                            Value = newValue;
                        }
                        else
                        {
                            if (Maximum.Value.CompareTo(newValue) > 0)
                            {
                                Value = newValue;
                            }
                            else if (Maximum.Value.CompareTo(Value ?? temp) > 0 && CanSetMaximum)
                            {
                                Value = Maximum.Value;
                            }
                        }
                    }
                }
            }
            // Cleared in every case so leftover typed text is not reused by a later
            // UpdateValueFromText.
            TextModified = false;
        }

        /// <summary>
        /// Pasted text is fed one character at a time, so invalid characters are dropped
        /// individually and a pasted separator goes through the same relocation logic as a typed
        /// one.
        /// </summary>
        protected override void OnTextPasting(string clipboardText)
        {
            for (var i = 0; i < clipboardText.Length; i++)
            {
                TryInsertTextToCaret(clipboardText[i].ToString());
            }
        }

        /// <summary>
        /// Commits only pending user edits: valid text becomes Value, which reformats the text
        /// through ValueChanged. Invalid text is replaced by the text for the current Value,
        /// discarding the edit.
        /// </summary>
        protected override void UpdateValueFromText()
        {
            if (TextModified)
            {
                double temp;
                if (ValidateTextAndSetError(TextBox.Text, out temp))
                {
                    Value = temp;
                }
                else
                {
                    UpdateTextFromValue();
                }
                TextModified = false;
            }
        }

        /// <summary>
        /// Runs the same checks as ValidateTextAndSetError on the current text but does not change
        /// ErrorVisibility. The individual checks still write Error when they fail.
        /// </summary>
        protected override bool IsValidValue()
        {
            var stringValue = TextBox.Text;
            var isValidValue = false;
            double numericValue = 0;
            if (!string.IsNullOrWhiteSpace(stringValue)
                && ConvertToValue(stringValue, out numericValue)
                && CheckZero(numericValue)
                && CheckLimits(numericValue)
                && CheckValidationHandler(numericValue))
            {
                isValidValue = true;
            }
            return isValidValue;
        }

        #endregion
    }
}
