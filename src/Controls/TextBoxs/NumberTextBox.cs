/*
 * Provides a WPF input box for a nullable float built on NumberTextBoxBase, with culture-aware
 * filtering of typed and pasted characters. Characters are placed by caret logic, and each text
 * change is checked against the zero rule, the Minimum and Maximum bounds and an optional
 * ValidationHandler, in that order. The result shows through the shared Error and ErrorVisibility
 * state. The bindable Value and the visible text move in two directions. A change to Value
 * rewrites the text in Format, while typed text is committed back to Value only when TextModified
 * marks it as newer. DoIncrement steps Value by Increment and stops it at the bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZalmeFen.Controls.Components.Controls.TextBoxs
{
    /// <summary>
    /// Carries one candidate value to a ValidationHandler and back. The handler reads Value and
    /// rejects it by setting IsValid to false and putting the message in Error. IsValid starts true
    /// in the constructor, so a handler that does nothing accepts the value.
    /// </summary>
    public class InputValidationArgs<T> where T : struct
    {
        #region Properties
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public string Error
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public T? Value
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        public InputValidationArgs()
        {
            IsValid = true;
        }
        #endregion
    }

    /// <summary>
    /// The validation methods run the zero rule, the limits and the handler in that order and stop
    /// at the first failure. So Error always holds the message of the first rule broken.
    /// </summary>
    public class FloatTextBox : NumberTextBoxBase
    {
        /// <summary>
        /// The default "g5" keeps five significant digits. GenerateFormatedText reads the number
        /// after a leading g to decide how far to round the shown text.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format",
            typeof(string),
            typeof(FloatTextBox),
            new UIPropertyMetadata("g5", FormatChanged));

        /// <summary>
        /// Binds two-way by default, so a committed Value flows back to the bound source. Null
        /// means there is no number: the text is empty and no error is shown.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(float?),
            typeof(FloatTextBox),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                ValueChanged));

        /// <summary>
        /// Minimum and Maximum are null when that side is unbounded. Changing either one reformats
        /// the text, because rounding direction depends on both bounds, and revalidates a non-null
        /// Value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum",
            typeof(float?),
            typeof(FloatTextBox),
            new UIPropertyMetadata(null, OnMinimumChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum",
            typeof(float?),
            typeof(FloatTextBox),
            new UIPropertyMetadata(null, OnMaximumChanged));

        /// <summary>
        /// Defaults to true. When false, CheckZero rejects exactly 0, and a bound equal to 0 is
        /// treated as exclusive by the CanSetMinimum and CanSetMaximum getters.
        /// </summary>
        public static readonly DependencyProperty IsZeroAllowedProperty =
            DependencyProperty.Register("IsZeroAllowed",
            typeof(bool),
            typeof(FloatTextBox),
            new UIPropertyMetadata(true, OnIsZeroAllowedChanged));

        /// <summary>
        /// The stored flags decide whether each bound is itself allowed. True makes CheckLimits
        /// compare inclusively and false exclusively. The getters can still override the stored
        /// value.
        /// </summary>
        public static readonly DependencyProperty CanSetMinimumProperty =
            DependencyProperty.Register("CanSetMinimum",
            typeof(bool),
            typeof(FloatTextBox),
            new UIPropertyMetadata(true, OnCanSetMinimumChanged));

        public static readonly DependencyProperty CanSetMaximumProperty =
            DependencyProperty.Register("CanSetMaximum",
            typeof(bool),
            typeof(FloatTextBox),
            new UIPropertyMetadata(true, OnCanSetMaximumChanged));

        /// <summary>
        /// An optional check supplied by the caller. It runs synchronously after the zero and limit
        /// checks pass, including on every text change while typing.
        /// </summary>
        public static readonly DependencyProperty ValidationHandlerProperty =
            DependencyProperty.Register("ValidationHandler",
            typeof(Action<InputValidationArgs<float>>),
            typeof(FloatTextBox),
            new UIPropertyMetadata(null, OnValidationHandlerChanged));

        /// <summary>
        /// The step size for DoIncrement, where null or zero turns stepping off. It has no change
        /// callback, so changing it revalidates nothing.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment",
            typeof(float?),
            typeof(FloatTextBox),
            new UIPropertyMetadata(null));

        protected float ZeroValue
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Both this and DecimalSeparator are read from the current culture on each access. Under a
        /// culture whose separator is a comma, typing "," inserts the separator and "." is refused
        /// by IsSymbolValid.
        /// </summary>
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
        /// True when Minimum is unset or below zero. For example, Minimum -5 allows typing the
        /// negative sign, while Minimum 0 or 2 makes IsSymbolValid refuse it.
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

        public float? Value
        {
            get
            {
                return (float?)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get
            {
                return (string)GetValue(FormatProperty);
            }
            set
            {
                SetValue(FormatProperty, value);
            }
        }

        public float? Minimum
        {
            get
            {
                return (float?)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public float? Maximum
        {
            get
            {
                return (float?)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public bool IsZeroAllowed
        {
            get
            {
                return (bool)GetValue(IsZeroAllowedProperty);
            }
            set
            {
                SetValue(IsZeroAllowedProperty, value);
            }
        }

        public bool CanSetMinimum
        {
            get
            {
                // Parsing "0" with the current culture gives 0. The stored flag is then forced to
                // false when Minimum is exactly 0 and zero is disallowed, so CheckLimits treats
                // that bound as exclusive and the limit message says "greater than".
                float zeroValue = 0;
                ConvertToValue("0", out zeroValue);
                bool result = (bool)GetValue(CanSetMinimumProperty);
                if (Minimum.HasValue && Minimum.Value.CompareTo(zeroValue) == 0)
                {
                    if (!IsZeroAllowed)
                    {
                        result = false;
                    }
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
            get
            {
                // Works the same way as CanSetMinimum, applied to Maximum: a zero Maximum with
                // IsZeroAllowed false becomes an exclusive bound.
                float zeroValue = 0;
                ConvertToValue("0", out zeroValue);
                bool result = (bool)GetValue(CanSetMaximumProperty);
                if (Maximum.HasValue && Maximum.Value.CompareTo(zeroValue) == 0)
                {
                    if (!IsZeroAllowed)
                    {
                        result = false;
                    }
                }
                return result;
            }
            set
            {
                SetValue(CanSetMaximumProperty, value);
            }
        }

        public Action<InputValidationArgs<float>> ValidationHandler
        {
            get
            {
                return (Action<InputValidationArgs<float>>)GetValue(ValidationHandlerProperty);
            }
            set
            {
                SetValue(ValidationHandlerProperty, value);
            }
        }

        public float? Increment
        {
            get
            {
                return (float?)GetValue(IncrementProperty);
            }
            set
            {
                SetValue(IncrementProperty, value);
            }
        }

        /// <summary>
        /// Reading this property has side effects. It runs ValidateTextAndSetError on the current
        /// text, so it rewrites Error and ErrorVisibility, and empty text reads as invalid.
        /// </summary>
        public bool IsValueValid
        {
            get
            {
                float result = 0;
                return ValidateTextAndSetError(TextBox.Text, out result);
            }
        }

        /// <summary>
        /// Values the changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).ValueChanged(e);
        }

        /// <summary>
        /// Only defers to the base. This class's own validation calls the overload that takes a
        /// visibility flag.
        /// </summary>
        protected override void UpdateErrorVisibility()
        {
            base.UpdateErrorVisibility();
        }

        /// <summary>
        /// Values the changed.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // The text is rewritten from the new Value before validation. An out-of-range value
            // set through a binding is therefore still shown, together with its error, while a
            // null Value just hides the error.
            UpdateTextFromValue();
            if (e.NewValue != null)
            {
                ValidateValueAndSetError((float)e.NewValue);
            }
            else
            {
                UpdateErrorVisibility(false);
            }
            // Cleared last because the text just written came from Value. If TextModified stayed
            // set, UpdateValueFromText and DoIncrement would parse that text back instead of using
            // Value.
            TextModified = false;
        }

        /// <summary>
        /// Formats the changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void FormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).FormatChanged(e);
        }

        /// <summary>
        /// Formats the changed.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void FormatChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only reformats the text. The number itself is unchanged, so no revalidation follows.
            UpdateTextFromValue();
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnMinimumChanged(e);
        }

        private void OnMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            // The text is reformatted before revalidating. GenerateFormatedText rounds up or down
            // depending on where the value sits between the two bounds, so a new bound can change
            // the shown digits.
            UpdateTextFromValue();
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnMaximumChanged(e);
        }

        private void OnMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same order as for Minimum: reformat first, then revalidate a non-null Value against
            // the new upper bound.
            UpdateTextFromValue();
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnIsZeroAllowedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnIsZeroAllowedChanged(e);
        }

        private void OnIsZeroAllowedChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only revalidates, since the zero rule does not change the shown text. A null Value
            // is not checked here.
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnCanSetMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnCanSetMinimumChanged(e);
        }

        private void OnCanSetMinimumChanged(DependencyPropertyChangedEventArgs e)
        {
            // CanSetMinimum switches CheckLimits between inclusive and exclusive comparison. The
            // same Value, for example one equal to Minimum, can flip between valid and invalid.
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private static void OnCanSetMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnCanSetMaximumChanged(e);
        }

        private void OnCanSetMaximumChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            // Typed text is validated for display only. The parsed number is discarded, and Value
            // keeps its old content until UpdateValueFromText commits the text.
            float result = 0;
            ValidateCustomTextAndSetError(newValue, out result);
            // Marks the text as newer than Value. UpdateValueFromText and DoIncrement rely on this
            // flag.
            TextModified = true;
        }

        /// <summary>
        /// Validates the text and set error.
        /// </summary>
        /// <param name="newValue">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool ValidateTextAndSetError(string newValue, out float value)
        {
            bool result = false;
            value = 0;
            // Blank text and unparsable text each fail with their own message. Parsable text goes
            // through ValidateValueAndSetError, and the out value stays 0 whenever parsing is
            // skipped or fails.
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else
                {
                    if (ValidateValueAndSetError(value))
                    {
                        result = true;
                    }
                }
            }
            else
            {
                Error = "Value should be provided";
            }
            // Shows the error when validation fails, or clears Error when it succeeds. Error must
            // already hold the message before this call.
            UpdateErrorVisibility(!result);
            return result;
        }

        /// <summary>
        /// Validates the value and set error.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool ValidateValueAndSetError(float value)
        {
            bool result = false;

            // For example, with IsZeroAllowed false and Minimum 1, the value 0 reports "Value
            // cannot be zero" rather than the limit message, because CheckZero runs first.
            if (CheckZero(value))
            {
                if (CheckLimits(value))
                {
                    if (CheckValidationHandler(value))
                    {
                        result = true;
                    }
                }
            }

            UpdateErrorVisibility(!result);
            return result;
        }

        /// <summary>
        /// Validates the text and set error.
        /// </summary>
        /// <param name="newValue">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool ValidateCustomTextAndSetError(string newValue, out float value)
        {
            // This is the path taken by OnTextChanged while typing. It has the same messages and
            // check order as ValidateTextAndSetError, but its handler step goes through
            // CheckCustomValidationHandler.
            bool result = false;
            value = 0;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (!ConvertToValue(newValue, out value))
                {
                    Error = "Value should be a number";
                }
                else
                {
                    if (ValidateCustomValueAndSetError(value))
                    {
                        result = true;
                    }
                }
            }
            else
            {
                Error = "Value should be provided";
            }
            UpdateErrorVisibility(!result);
            return result;
        }

        /// <summary>
        /// Validates the value and set error.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool ValidateCustomValueAndSetError(float value)
        {
            bool result = false;

            if (CheckZero(value))
            {
                if (CheckLimits(value))
                {
                    if (CheckCustomValidationHandler(value))
                    {
                        result = true;
                    }
                }
            }

            UpdateErrorVisibility(!result);
            return result;
        }


        private bool CheckValidationHandler(float value)
        {
            // A new args object with IsValid true is built for each call, so the handler only
            // needs to act when rejecting. On rejection, the handler's Error is what gets shown,
            // even if it is null.
            if (ValidationHandler != null)
            {
                InputValidationArgs<float> args = new InputValidationArgs<float>()
                {
                    Value = value
                };
                ValidationHandler.Invoke(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }
            return true;
        }

        private bool CheckCustomValidationHandler(float value)
        {
            // Follows the same contract as CheckValidationHandler. It serves as the handler step
            // on the typing path through ValidateCustomValueAndSetError.
            if (ValidationHandler != null)
            {
                InputValidationArgs<float> args = new InputValidationArgs<float>()
                {
                    Value = value
                };
                ValidationHandler.Invoke(args);
                if (!args.IsValid)
                {
                    Error = args.Error;
                    return false;
                }
            }
            return true;
        }

        private bool CheckZero(float value)
        {
            if (!IsZeroAllowed)
            {
                // An exact comparison, so 0.0001 passes. Negative zero compares equal to 0 and is
                // rejected too.
                if (value.CompareTo(ZeroValue) == 0)
                {
                    Error = "Value cannot be zero";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the limits.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool CheckLimits(float value)
        {
            bool result = true;
            if (Minimum.HasValue)
            {
                // An inclusive comparison applies when the CanSet flag is true and an exclusive
                // one when it is false. For example, with Minimum 1, the value 1 passes when
                // CanSetMinimum is true and fails when it is false. Maximum is only checked once
                // Minimum has passed.
                result = result && (CanSetMinimum ? Minimum.Value.CompareTo(value) <= 0 : Minimum.Value.CompareTo(value) < 0);
            }
            if (result)
            {
                if (Maximum.HasValue)
                {
                    result = result && (CanSetMaximum ? Maximum.Value.CompareTo(value) >= 0 : Maximum.Value.CompareTo(value) > 0);
                }
            }
            if (!result)
            {
                // The message describes each bound as inclusive or exclusive from its CanSet flag,
                // and an unset bound is written as Negative Infinity or Infinity. For example,
                // with Minimum 1 inclusive and no Maximum, a failure reads "greater than or equal
                // to 1 and less than Infinity".
                bool minLimit = Minimum.HasValue && CanSetMinimum;
                bool maxLimit = Maximum.HasValue && CanSetMaximum;
                if (minLimit && maxLimit)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else if (minLimit)
                {
                    Error = "Value should be greater than or equal to " + MinimumString + " and less than " + MaximumString;
                }
                else if (maxLimit)
                {
                    Error = "Value should be greater than " + MinimumString + " and less than or equal to " + MaximumString;
                }
                else
                {
                    Error = "Value should be greater than " + MinimumString + " and less than " + MaximumString;
                }
            }
            return result;
        }

        private static void OnValidationHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FloatTextBox).OnValidationHandlerChanged(e);
        }

        private void OnValidationHandlerChanged(DependencyPropertyChangedEventArgs e)
        {
            // Revalidates the current Value with the new handler. The text is left as it is.
            if (Value != null)
            {
                ValidateValueAndSetError(Value.Value);
            }
        }

        private string RemoveAndInsertDecimalSeparator(string text, ref int caret, ref int selectionLength)
        {
            // Removes every separator already in the text and moves the caret left for each one
            // removed before it. For example, "12.5" with the caret at 4 becomes "125" with the
            // caret at 3.
            while (true)
            {
                int index = text.IndexOf(DecimalSeparator);
                if (index == -1)
                {
                    break;
                }
                else
                {
                    text = text.Substring(0, index) + text.Substring(index + 1);
                    if (caret > index)
                    {
                        --caret;
                    }
                }
            }
            // With a leading negative sign and the caret at 0 or 1, the result is "-0." plus the
            // digits. For example, "-12" becomes "-0.12" with the caret at 3 in both cases.
            // Further right, the separator goes at the caret: "-12" with the caret at 2 becomes
            // "-1.2".
            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                if (caret == 0)
                {
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 3;// NegativeSign.Length + "0".Length + DecimalSeparator.Length
                }
                else if (caret == 1)
                {
                    text = NegativeSign + "0" + DecimalSeparator + text.Substring(1);
                    caret += 2;// "0".Length + DecimalSeparator.Length
                }
                else
                {
                    text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                    ++caret;
                }
            }
            else
            {
                if (caret == 0)
                {
                    // A separator typed at the very start gets a leading zero. For example, "123"
                    // with the caret at 0 becomes "0.123" with the caret at 2.
                    text = "0" + DecimalSeparator + text;
                    caret += 2; // "0".Length + DecimalSeparator.Length
                }
                else
                {
                    text = text.Substring(0, caret) + DecimalSeparator + text.Substring(caret);
                    ++caret;
                }
            }
            // A separator that ends the text gets a trailing "0", which is selected so the next
            // digit replaces it. For example, "125" with the caret at 3 becomes "125.0" with the
            // "0" selected.
            if (caret == text.Length)
            {
                selectionLength = 1;
                text += "0";
            }
            return text;
        }

        private bool TryInsertTextToCaret(string textToInsert)
        {
            // Refused symbols change nothing and return false. When IsTextChange is set, the text
            // is left alone, but the flag is still cleared here, so it covers exactly one accepted
            // input.
            if (IsSymbolValid(textToInsert))
            {
                if (!IsTextChange)
                {
                    string text = TextBox.Text;
                    int selectionLength = 0;
                    if (TextBox.SelectionLength > 0)
                    {
                        // Any selection is deleted first, so typed input replaces the selected
                        // characters before the caret logic runs.
                        text = text.Substring(0, TextBox.SelectionStart) + text.Substring(TextBox.SelectionStart + TextBox.SelectionLength);
                    }
                    int caret = TextBox.SelectionStart;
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
                        // Digits are inserted at the caret, and the caret moves past them. For
                        // example, typing "7" into "12" with the caret at 1 gives "172" with the
                        // caret at 2.
                        text = text.Substring(0, caret) + textToInsert + (caret < text.Length ? text.Substring(caret) : string.Empty);
                        caret += textToInsert.Length;
                    }
                    // The caret and selection are written after the text so they index into the
                    // new string.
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

        private string ToggleNegativeSign(string text, ref int caret)
        {
            // The sign is toggled only at the start of the text, wherever the caret is. For
            // example, "-12" with the caret at 2 becomes "12" with the caret at 1, and "12" with
            // the caret at 1 becomes "-12" with the caret at 2.
            if (text.Length > 0 && text[0].ToString() == NegativeSign)
            {
                caret = caret != 0 ? caret - 1 : 0;
                return text.Substring(1);
            }
            caret = caret + 1;
            return NegativeSign + text;
        }

        private void UpdateErrorVisibility(bool visible)
        {
            // Hiding also nulls Error, so each successful check clears the last message. Showing
            // keeps whatever Error the failing step wrote.
            if (!visible)
            {
                Error = null;
            }
            ErrorVisibility = !visible ? Visibility.Collapsed : Visibility.Visible;
        }

        protected string FormatedText
        {
            get
            {
                // Empty for a null Value. Text that still ends up in exponent form, such as for
                // 0.00001, is replaced by "f0", which gives whole digits and no decimals, so that
                // example shows "0".
                string result = !Value.HasValue ? string.Empty : GenerateFormatedText(Value.Value);
                if (result.IndexOf('e') >= 0 || result.IndexOf('E') >= 0)
                {
                    result = Value.Value.ToString("f0", CultureInfo.CurrentCulture);
                }
                return result;
            }
        }

        protected string MinimumString
        {
            get
            {
                // Used only in the limit messages built by CheckLimits.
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

        protected bool IsSymbolValid(string str)
        {
            // Accepts the culture's decimal separator, the negative sign when IsNegativeAllowed,
            // or a string made only of digits. Anything else, such as a plus sign, a space or
            // another culture's separator, is refused. An empty string passes because the loop
            // checks nothing, and char.IsDigit also accepts non-ASCII decimal digits.
            if (str == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                return true;
            }
            if (IsNegativeAllowed)
            {
                if (str == NumberFormatInfo.CurrentInfo.NegativeSign)
                {
                    return true;
                }
            }
            for (int i = 0; i < str.Length; i++)
            {
                if (!char.IsDigit(str[i]))
                {
                    return false;
                }
            }
            return true;
        }

        protected double MinMaxMidValue()
        {
            float result = 0;
            // Gives the midpoint only when both bounds are set, and 0 otherwise. For example,
            // Minimum 0 and Maximum 10 give 5.
            if (Minimum.HasValue && Maximum.HasValue)
            {
                result = (Minimum.Value + Maximum.Value) / 2.0f;
            }
            return result;
        }

        /// <summary>
        /// Converting the given text to a value based an the type of input
        /// </summary>
        /// <param name="text">The text to convert to a value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected bool ConvertToValue(string text, out float value)
        {
            // Parses with the current culture, the same one that supplies DecimalSeparator.
            // Leading and trailing white space is accepted.
            return float.TryParse(text, out value);
        }

        /// <summary>
        /// Gets the incremented value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="incrementCount">The increment count.</param>
        protected float GetIncrementedValue(float value, int incrementCount)
        {
            // The caller must ensure Increment has a value. DoIncrement checks this before
            // calling.
            float newValue = value + Increment.Value * incrementCount;
            string text = newValue.ToString(Format, CultureInfo.CurrentCulture);
            // A "g" format writes whole digits beyond its precision in exponent form and drops
            // them, so such a value keeps its whole digits, as in FormatedText.
            if (Math.Abs(newValue) >= 1 && (text.IndexOf('e') >= 0 || text.IndexOf('E') >= 0))
            {
                text = newValue.ToString("f0", CultureInfo.CurrentCulture);
            }
            // Parsing the formatted text back keeps only the digits Format shows. For example,
            // 1.23456 plus 0.1 under "g5" gives 1.33456, which is written as "1.3346" and returned
            // as 1.3346.
            return float.Parse(text, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Generates the formated text.
        /// </summary>
        /// <param name="currentValue">The current value.</param>
        /// <returns></returns>
        protected string GenerateFormatedText(float currentValue)
        {
            string result = currentValue.ToString(Format, CultureInfo.CurrentCulture);
            bool isUpperCast = IsUpperCastNeed(currentValue);
            // Counts the digits before the decimal point. For example, 12.3456 gives (int)1.09 + 1
            // = 2, and a value below 1 such as 0.5 gives 0 + 1 = 1.
            int integralDigitCount = (int)Math.Log10(Math.Abs(currentValue)) + 1;
            int precisionCount = 0;
            int decimalsToRound = 0;
            bool isValidGFormat = false;
            // Only a g followed by a whole number counts. Formats such as "g", "g5x" or "0.00"
            // fail here and keep the plain ToString(Format) text.
            if (Format.StartsWith("g", StringComparison.InvariantCultureIgnoreCase) && int.TryParse(Format.TrimStart('g', 'G'), out precisionCount))
            {
                isValidGFormat = true;
                if (precisionCount > integralDigitCount)
                {
                    // The decimals left after the whole digits use up the precision. For example,
                    // "g5" with 12.3456 leaves 3, and a value with 5 or more whole digits leaves
                    // 0.
                    decimalsToRound = precisionCount - integralDigitCount;
                }
            }
            if (isValidGFormat)
            {
                // Values below the bounds' midpoint round up, and all others round down, so shown
                // text moves toward the middle of the range. For example, with "g5", 12.3456
                // becomes 12.346 when rounded up or 12.345 when rounded down.
                result = (isUpperCast ? CeilingRound(currentValue, decimalsToRound) : FloorRound(currentValue, decimalsToRound)).ToString(CultureInfo.CurrentCulture);
            }
            return result;
        }

        protected bool IsUpperCastNeed(double value)
        {
            bool result = false;
            // True only when both bounds are set and the value lies below their midpoint. For
            // example, with Minimum 0 and Maximum 10, 3 gives true, while 5 and 7 give false.
            if (Minimum.HasValue && Maximum.HasValue && MinMaxMidValue().CompareTo(value) > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Generates the minimum string value.
        /// </summary>
        /// <returns></returns>
        private string GenerateMinimumStringValue(float minimumValue)
        {
            string minimumString = string.Empty;
            // The rounding digits are counted from the first "#" to the end of Format, and only
            // when that "#" is not its first character. For example, "0.##" rounds Minimum up to 2
            // decimals, while "#.##" and "g5" show it unrounded.
            int index = Format.IndexOf("#");
            int numberofRoundingPrecision = 0;

            if (index > 0)
            {
                numberofRoundingPrecision = Format.Substring(index).Length;
            }

            minimumString = (index > 0 ? CeilingRound(minimumValue, numberofRoundingPrecision) : minimumValue).ToString(CultureInfo.CurrentCulture);

            return minimumString;
        }

        /// <summary>
        /// Generates the maximum string value.
        /// </summary>
        /// <returns></returns>
        private string GenerateMaximumStringValue(float maximumValue)
        {
            string maximumString = string.Empty;
            int index = Format.IndexOf("#");
            int numberofRoundingPrecision = 0;
            if (index > 0)
            {
                numberofRoundingPrecision = Format.Substring(index).Length;
            }
            // Maximum is rounded down with the same digit count, so both shown bounds are pulled
            // toward the inside of the range.
            maximumString = (index > 0 ? FloorRound(maximumValue, numberofRoundingPrecision) : maximumValue).ToString(CultureInfo.CurrentCulture);
            return maximumString;
        }



        private float FloorRound(float currentValue, int number)
        {
            if (number > 0)
            {
                // Scales the value, truncates it and adds one unit when the dropped fraction plus
                // 0.01 reaches 1. For example, 1.2349 with 3 digits gives 1234.9, and 0.9 + 0.01
                // is below 1, so the result is 1.234. A count of 0 or less falls back to
                // Math.Floor.
                float factor = (float)Math.Pow(10, number);
                float tempValue = currentValue * factor;
                int finalValue = (int)tempValue;
                double decDigit = tempValue - finalValue + 0.01;

                if (1 <= decDigit)
                {
                    finalValue++;
                }
                return finalValue / factor;
            }
            return (float)Math.Floor(currentValue);
        }

        private float CeilingRound(float currentValue, float number)
        {
            if (number > 0)
            {
                // Scales the value and truncates it, then adds one unit when the dropped fraction
                // is above 0.001. For example, 1.2341 with 3 digits gives 1234.1, and 0.1 is above
                // 0.001, so the result is 1.235. A count of 0 or less falls back to Math.Ceiling.
                float factor = (float)Math.Pow(10, number);
                float tempValue = currentValue * factor;
                int finalValue = (int)tempValue;
                double fraction = tempValue - finalValue;
                if (fraction > 0.001)
                {
                    finalValue++;
                }
                return finalValue / factor;
            }
            return (float)Math.Ceiling(currentValue);
        }

        /// <summary>
        /// Updates the text from value.
        /// </summary>
        protected override void UpdateTextFromValue()
        {
            // Only a null Value hides the error here. An error shown for a non-null Value stays
            // visible after the text is reformatted.
            Text = FormatedText;
            if (!Value.HasValue)
            {
                UpdateErrorVisibility(false);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:PreviewTextInput" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewTextBoxTextInput(TextCompositionEventArgs e)
        {
            // Every typed input is marked handled, so the TextBox never inserts text by itself.
            // TryInsertTextToCaret places accepted input, and refused input is dropped.
            TryInsertTextToCaret(e.Text);
            e.Handled = true;
        }

        /// <summary>
        /// Performs the increment.
        /// </summary>
        /// <param name="incrementCount">The increment count.</param>
        protected override void DoIncrement(int incrementCount)
        {
            // A null or zero Increment skips stepping entirely, and only TextModified is reset.
            if (Increment != null && !EqualityComparer<float>.Default.Equals(Increment.Value, ZeroValue))
            {
                float tempValue = 0;
                bool doIncrement = true;
                // The step starts from the typed text when it is newer than Value and parses.
                // Otherwise it starts from Value, and when Value is null nothing is stepped.
                if (!TextModified || !ConvertToValue(Text, out tempValue))
                {
                    if (Value.HasValue)
                    {
                        tempValue = Value.Value;
                    }
                    else
                    {
                        doIncrement = false;
                    }
                }
                if (doIncrement)
                {
                    float incrementedValue = GetIncrementedValue(tempValue, incrementCount);
                    // The direction is judged against Value when one exists, not against the typed
                    // text. A step that would reach or pass a bound stops exactly on it, if the
                    // current number is still inside and that bound is inclusive. For example,
                    // with Minimum 0, Value 0.3 and a step of -0.5, the result -0.2 is clamped to
                    // Value 0.
                    if (incrementedValue.CompareTo(Value ?? tempValue) < 0)
                    {
                        if (!Minimum.HasValue)
                        {
                            Value = incrementedValue;
                        }
                        else
                        {
                            if (Minimum.Value.CompareTo(incrementedValue) < 0)
                            {
                                Value = incrementedValue;
                            }
                            else if (Minimum.Value.CompareTo(Value ?? tempValue) < 0 && CanSetMinimum)
                            {
                                Value = Minimum.Value;
                            }
                        }
                    }
                    else if (incrementedValue.CompareTo(Value ?? tempValue) > 0)
                    {
                        if (!Maximum.HasValue)
                        {
                            Value = incrementedValue;
                        }
                        else
                        {
                            if (Maximum.Value.CompareTo(incrementedValue) > 0)
                            {
                                Value = incrementedValue;
                            }
                            else if (Maximum.Value.CompareTo(Value ?? tempValue) > 0 && CanSetMaximum)
                            {
                                Value = Maximum.Value;
                            }
                        }
                    }
                }
            }
            // Cleared even when no step happened. Text typed before the step is then not committed
            // later by UpdateValueFromText.
            TextModified = false;
        }

        protected override void OnTextPasting(string clipboardText)
        {
            // Each pasted character goes through TryInsertTextToCaret separately. Characters it
            // refuses are dropped while the others are still inserted, and a separator in the
            // pasted text is moved as RemoveAndInsertDecimalSeparator describes.
            for (int i = 0; i < clipboardText.Length; i++)
            {
                TryInsertTextToCaret(clipboardText[i].ToString());
            }
        }

        protected override void UpdateValueFromText()
        {
            // Commits only text typed since the last sync. Text written from Value never comes
            // back through here.
            if (TextModified)
            {
                float val = 0;
                if (ValidateTextAndSetError(TextBox.Text, out val))
                {
                    // Setting Value fires ValueChanged when the number differs, and that rewrites
                    // the text in Format.
                    Value = val;
                }
                else
                {
                    // Text that fails validation is replaced by the formatted current Value. The
                    // error set by ValidateTextAndSetError remains unless Value is null.
                    UpdateTextFromValue();
                }
                TextModified = false;
            }
        }

        protected override bool IsValidValue()
        {
            // Runs the same checks as ValidateTextAndSetError but never calls
            // UpdateErrorVisibility. Blank or unparsable text returns false without touching
            // Error, while the zero, limit and handler steps may still write it.
            string str = TextBox.Text;
            bool result = false;
            float valueResult = 0;
            if (!string.IsNullOrWhiteSpace(str))
            {
                if (ConvertToValue(str, out valueResult))
                {
                    if (CheckZero(valueResult))
                    {
                        if (CheckLimits(valueResult))
                        {
                            if (CheckValidationHandler(valueResult))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
