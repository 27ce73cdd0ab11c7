/*
 * Provides an abstract WPF control that wraps a templated TextBox part and routes that part's
 * input events to abstract hooks, which subclasses implement for a concrete numeric type.
 * OnApplyTemplate finds PART_TextBox, unhooks every handler from any earlier part and hooks them
 * to the new one. The handlers turn Up/Down keys and the mouse wheel into DoIncrement steps,
 * commit text on Enter or on focus loss through UpdateValueFromText then UpdateTextFromValue,
 * revert on Escape, and send pastes and typed characters to OnTextPasting and
 * OnPreviewTextBoxTextInput. The read-only Error value is mirrored into an optional
 * DataErrorContainer, and watermark visibility is recomputed from the text, the watermark and
 * keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;
using System;

namespace ZalmeFen.Controls.Components.Controls.TextBoxs
{
    #region [ Comments ]
    /// <summary>
    ///	넘버 텍스트박스 베이스
    /// </summary>
    #endregion

    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    public abstract class NumberTextBoxBase : Control
    {
        /****************************************************************************
         *** Private Const & ReadOnly
         ****************************************************************************/
        internal const string PART_TextBox = "PART_TextBox";

        /****************************************************************************
         *** Public & Static Field(Attached Property)
         ****************************************************************************/
        private static readonly DependencyPropertyKey ErrorPropertyKey;
        /// <summary>
        /// Public identifiers of the read-only properties; their values can only be written through
        /// the private keys, so only this class and its subclasses, via the protected setters,
        /// change Error and ErrorVisibility.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty;
        private static readonly DependencyPropertyKey ErrorVisibilityPropertyKey;
        public static readonly DependencyProperty ErrorVisibilityProperty;
        /// <summary>
        /// Although publicly settable, any value set here is overwritten whenever
        /// UpdateWatermarkVisibility runs.
        /// </summary>
        public static readonly DependencyProperty WatermarkVisibilityProperty;
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty WatermarkTemplateProperty;
        public static readonly DependencyProperty ErrorTemplateProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty ErrorContainerProperty;
        /// <summary>
        /// When true, a double click on the text box launches osk.exe.
        /// </summary>
        public static readonly DependencyProperty IsKeyInputProperty;

        /****************************************************************************
         *** Private & Internal Field
         ****************************************************************************/
        private bool isMouseDownPressed;
        /// <summary>
        /// Process started by a double click in key input mode; it is kept so a second double click
        /// starts no new process while it runs, and so Enter can kill it.
        /// </summary>
        private Process process;

        /****************************************************************************
         *** Protected Internal Field
         ****************************************************************************/
        #region - Implement Abstract Members -
        protected abstract void DoIncrement(int incrementCount);

        /// <summary>
        /// Called on Enter only after IsValidValue returns true, and on focus loss only when
        /// TextModified is set; both callers follow it with UpdateTextFromValue.
        /// </summary>
        protected abstract void UpdateValueFromText();

        /// <summary>
        /// Also called alone on Escape, rewriting the text from the stored value and discarding the
        /// edit.
        /// </summary>
        protected abstract void UpdateTextFromValue();

        /// <summary>
        /// Receives only non-empty clipboard strings; the default paste is always cancelled, so any
        /// text that appears must be inserted by the override.
        /// </summary>
        protected abstract void OnTextPasting(string clipboardText);

        /// <summary>
        /// Gate for committing on Enter; when it returns false, the Enter key is marked handled and
        /// nothing is committed.
        /// </summary>
        protected abstract bool IsValidValue();

        /// <summary>
        /// Called only when IsReadOnly is false; an override blocks a character by setting
        /// e.Handled.
        /// </summary>
        protected abstract void OnPreviewTextBoxTextInput(TextCompositionEventArgs e);

        /// <summary>
        /// Receives the old and new Text values cast with "as", so a non-string value arrives as
        /// null.
        /// </summary>
        protected abstract void OnTextChanged(string oldValue, string newValue);
        #endregion

        /****************************************************************************
         *** Public Property
         ****************************************************************************/
        protected bool TextModified
        {
            // Only read here, by the focus-loss handler; nothing in this class sets it, so a focus
            // loss commits text only if a subclass sets it.
            get;
            set;
        }

        /// <summary>
        /// The PART_TextBox template part; it stays null until OnApplyTemplate runs.
        /// </summary>
        protected TextBox TextBox
        {
            get;
            set;
        }

        #region - Key Input Mode -
        /// <summary>
        /// false: 숫자 입력 모드, true: 숫자키보드 입력 모드
        /// </summary>
        public bool IsKeyInput
        {
            get
            {
                return (bool)GetValue(IsKeyInputProperty);
            }
            set
            {
                SetValue(IsKeyInputProperty, value);
            }
        }
        #endregion

        #region - Text -
        /// <summary>
        /// Registered with BindsTwoWayByDefault and UpdateSourceTrigger.LostFocus, so a binding
        /// without an explicit mode writes back to its source when focus leaves; the default is
        /// null.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        #region - TextProperty -
        /// <summary>
        /// 텍스트 Binding
        /// Source는 주로 숫자 타입으로 처리됩니다. Interger, Double, Currency, etc
        /// Target은 문자열 타입입니다.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(NumberTextBoxBase),
            new FrameworkPropertyMetadata(
                null, // Default Value
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTextChanged,
                null,
                false, UpdateSourceTrigger.LostFocus)
            );

        /// <summary>
        /// Static property callback that forwards every Text change to the instance hook supplied
        /// by the subclass.
        /// </summary>
        private static void OnTextChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as NumberTextBoxBase).OnTextChanged(
                e.OldValue as string,
                e.NewValue as string
            );
        }
        #endregion
        #endregion

        #region - Error -
        /// <summary>
        /// The setter uses the private key and is protected, so only subclasses set it; each change
        /// runs OnErrorChanged.
        /// </summary>
        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            protected set { SetValue(ErrorPropertyKey, value); }
        }

        #region - Error PropertyChanged Event-
        private static void OnErrorChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as NumberTextBoxBase).OnErrorChanged(e);
        }

        /// <summary>
        /// Pushes the new message into the container; when no container is set, the message lives
        /// only in the property.
        /// </summary>
        private void OnErrorChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ErrorContainer != null)
            {
                ErrorContainer.SetError(this, e.NewValue as string);
            }
        }
        #endregion
        #endregion

        #region - Error Visibility -
        /// <summary>
        /// Defaults to Collapsed; nothing in this class changes it, but subclasses can through the
        /// protected setter.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get { return (Visibility)GetValue(ErrorVisibilityProperty); }
            protected set { SetValue(ErrorVisibilityPropertyKey, value); }
        }
        #endregion

        #region - Watermark Visibility -
        public Visibility WatermarkVisibility
        {
            get { return (Visibility)GetValue(WatermarkVisibilityProperty); }
            set { SetValue(WatermarkVisibilityProperty, value); }
        }
        #endregion

        #region - Watermark -
        /// <summary>
        /// Defaults to string.Empty, which keeps the watermark hidden until a text is assigned.
        /// </summary>
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        #region - Watermark PropertyChanged Event -
        private static void WatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as NumberTextBoxBase).OnWatermarkChanged(e);
        }

        /// <summary>
        /// Re-evaluates visibility so that setting or clearing the watermark shows or hides it at
        /// once.
        /// </summary>
        private void OnWatermarkChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
        }
        #endregion
        #endregion

        #region - Watermark Template -
        /// <summary>
        /// Stored for use by the control template; this class never reads it.
        /// </summary>
        public DataTemplate WatermarkTemplate
        {
            get { return (DataTemplate)GetValue(WatermarkTemplateProperty); }
            set { SetValue(WatermarkTemplateProperty, value); }
        }
        #endregion

        #region - Error Template -
        /// <summary>
        /// Stored for use by the control template; this class never reads it.
        /// </summary>
        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }
        #endregion

        #region - IsReadOnly -
        /// <summary>
        /// Only gates forwarding of typed characters; paste, wheel, arrow keys, Enter and Escape
        /// are handled whatever its value.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion

        #region - ErrorContainer -
        /// <summary>
        /// Optional sink for the Error message; it is kept in step with Error through
        /// OnErrorChanged and OnErrorContainerChanged.
        /// </summary>
        public DataErrorContainer ErrorContainer
        {
            get { return (DataErrorContainer)GetValue(ErrorContainerProperty); }
            set { SetValue(ErrorContainerProperty, value); }
        }

        private static void OnErrorContainerChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as NumberTextBoxBase).OnErrorContainerChanged(e);
        }

        /// <summary>
        /// Moves the current message between containers: the old container clears this control's
        /// entry, and the new one receives the present Error, so swapping containers leaves no
        /// stale message behind.
        /// </summary>
        private void OnErrorContainerChanged(DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as DataErrorContainer)?.ClearError(this);
            (e.NewValue as DataErrorContainer)?.SetError(this, Error);
        }
        #endregion

        /****************************************************************************
         *** Private & Internal Method
         ****************************************************************************/
        #region - Update Watermark Visibility -
        private void UpdateWatermarkVisibility()
        {
            // The watermark shows only when the part exists, its text is empty, a watermark is set
            // and the inner box lacks keyboard focus; for example, an empty box shows it, and
            // clicking into the box hides it.
            if ((TextBox != null) &&
                (string.IsNullOrEmpty(TextBox.Text)) &&
                (!string.IsNullOrEmpty(Watermark)) &&
                (!TextBox.IsKeyboardFocused))
            {
                WatermarkVisibility = Visibility.Visible;
            }
            else
            {
                WatermarkVisibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region - Mouse Wheel -
        private void TextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Requires focus, so scrolling over an unfocused box never changes its value.
            if (TextBox.IsFocused)
            {
                // MouseWheelDeltaForOneLine is 120, so one notch up gives 120 / 120 = 1 step and
                // one notch down gives -1; integer division turns a delta below 120 into 0 steps.
                DoIncrement(e.Delta / Mouse.MouseWheelDeltaForOneLine);
            }
        }
        #endregion

        #region - Key Down -
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Z is swallowed so the TextBox's own undo never runs; the exact modifier
            // comparison means Ctrl+Shift+Z is not blocked, and Up/Down act only with no
            // modifiers.
            if ((e.Key == Key.Z) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                e.Handled = true;
            }
            else if ((e.Key == Key.Up) && (Keyboard.Modifiers == ModifierKeys.None))
            {
                DoIncrement(1);
            }
            else if ((e.Key == Key.Down) && (Keyboard.Modifiers == ModifierKeys.None))
            {
                DoIncrement(-1);
            }
        }
        #endregion

        #region - TextBox Key Down -
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Closes the osk.exe process started by a double click, if it is still running,
                // before committing.
                if (process != null && !process.HasExited)
                    process.Kill();

                // Only valid text is committed; invalid text marks Enter handled, so handlers
                // further up the route never see it.
                if (IsValidValue())
                {
                    // Writes the parsed value, then rewrites the text from that value so the box
                    // shows its normalized form.
                    UpdateValueFromText();

                    UpdateTextFromValue();
                }
                else
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape restores the text from the stored value, dropping unsaved edits.
                UpdateTextFromValue();
            }
        }
        #endregion

        #region - TextBox Pasting EventHandler -
        /// <summary>
        /// 복붙 한경우
        /// </summary>
        private void TextBoxPastingEventHandler(
            object sender,
            DataObjectPastingEventArgs e)
        {
            // 문자열인지?
            string clipboardText =
                (e.DataObject.GetData(typeof(string)) as string);

            // Non-string clipboard data yields null through the "as" cast and is ignored, like an
            // empty string.
            if (!string.IsNullOrEmpty(clipboardText))
            {
                OnTextPasting(clipboardText);
            }

            // The paste is always cancelled, even for empty or non-text data, so the TextBox never
            // inserts clipboard content itself.
            e.CancelCommand();
            e.Handled = true;
        }
        #endregion

        #region - On TextBox Text Changed -
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change, including changes made by UpdateTextFromValue and Clear.
            UpdateWatermarkVisibility();
            UpdateErrorVisibility();
            // Set on every text change; nothing in this class resets it.
            this.IsTextChange = true;
        }
        /// <summary>
        /// Empty hook, called after every text change so a subclass can update ErrorVisibility.
        /// </summary>
        protected virtual void UpdateErrorVisibility()
        {
        }
        #endregion

        #region - On Preview TextBox Input -
        private void OnPreviewTextBoxTextInput(object sender, TextCompositionEventArgs e)
        {
            // When read-only, the subclass is not consulted and the character is left to the
            // TextBox.
            if (!IsReadOnly)
            {
                OnPreviewTextBoxTextInput(e);
            }
        }
        #endregion

        #region - TextBox LostFocus -
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits only when a subclass has flagged the text as modified; the watermark is
            // refreshed either way.
            if (TextModified)
            {
                UpdateValueFromText();

                UpdateTextFromValue();
            }

            UpdateWatermarkVisibility();
        }
        #endregion

        #region - TextBox GotFocus -
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateWatermarkVisibility();

            // isMouseDownPressed is set by PreviewMouseDown before a click moves focus, so a click
            // keeps its caret placement, while focus from the keyboard selects the whole text.
            if (!isMouseDownPressed)
            {
                // Scrolls long text back to its start before selecting it.
                TextBox.ScrollToHome();
                TextBox.SelectAll();
            }
        }
        #endregion

        #region - OnIsKeyboardFocusedChanged -
        /// <summary>
        /// Refreshes the watermark when this control's own keyboard focus changes, in addition to
        /// the inner box's focus events.
        /// </summary>
        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusedChanged(e);

            UpdateWatermarkVisibility();
        }
        #endregion

        #region - On AccessKey -
        /// <summary>
        /// Because the control itself is not a tab stop, an access key moves focus into the inner
        /// TextBox before the base handling.
        /// </summary>
        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            if (TextBox != null)
            {
                TextBox.Focus();
            }

            base.OnAccessKey(e);
        }
        #endregion

        #region - On Apply Template -
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // Unhooks from the previous part first, so reapplying a template leaves no handlers on
            // the old TextBox and never hooks the same one twice.
            if (TextBox != null)
            {
                TextBox.PreviewTextInput -= OnPreviewTextBoxTextInput;

                TextBox.TextChanged -= OnTextBoxTextChanged;

                TextBox.GotFocus -= TextBox_GotFocus;

                TextBox.LostFocus -= TextBox_LostFocus;

                TextBox.KeyDown -= TextBox_KeyDown;

                TextBox.PreviewMouseDown -= TextBox_PreviewMouseDown;

                TextBox.PreviewMouseUp -= TextBox_PreviewMouseUp;

                TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;

                TextBox.MouseWheel -= TextBox_MouseWheel;
                TextBox.MouseDoubleClick -= TextBox_MouseDoubleClick;

                DataObject.RemovePastingHandler(TextBox, TextBoxPastingEventHandler);
            }

            // The "as" cast yields null if the template has no TextBox named PART_TextBox; the
            // hookups below need the part.
            TextBox = GetTemplateChild(PART_TextBox) as TextBox;

            TextBox.PreviewTextInput += OnPreviewTextBoxTextInput;

            TextBox.TextChanged += OnTextBoxTextChanged;

            TextBox.GotFocus += TextBox_GotFocus;

            TextBox.LostFocus += TextBox_LostFocus;

            TextBox.KeyDown += TextBox_KeyDown;

            TextBox.PreviewMouseDown += TextBox_PreviewMouseDown;

            TextBox.PreviewMouseUp += TextBox_PreviewMouseUp;

            TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;

            TextBox.MouseWheel += TextBox_MouseWheel;
            TextBox.MouseDoubleClick += TextBox_MouseDoubleClick;

            DataObject.AddPastingHandler(TextBox, TextBoxPastingEventHandler);

            // Sets the initial watermark state for the new part.
            UpdateWatermarkVisibility();
        }
        #endregion

        #region - PreviewMouse UP/Down -
        /// <summary>
        /// Clears the flag on release so later focus from the keyboard selects all again.
        /// </summary>
        private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDownPressed = false;
        }

        /// <summary>
        /// Runs in the tunnelling phase, before the click moves focus, so TextBox_GotFocus can see
        /// it.
        /// </summary>
        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDownPressed = true;
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox.SelectAll();
            // Starts osk.exe in key input mode unless the one this control started is still
            // running.
            if (IsKeyInput && (process == null || process.HasExited))
                process = Process.Start("osk.exe");
        }
        #endregion

        /****************************************************************************
         *** Public Method
         ****************************************************************************/
        #region - Clear -
        public void Clear()
        {
            // Does nothing before the template is applied; otherwise it raises TextChanged, which
            // refreshes the watermark.
            if (TextBox != null)
            {
                TextBox.Clear();
            }
        }

        /// <summary>
        /// Public flag raised on each text change; this class never reads it.
        /// </summary>
        public bool IsTextChange = false;
        #endregion

        /****************************************************************************
         *** .ctor
         ****************************************************************************/
        public NumberTextBoxBase()
        {
            // With tab navigation Once and IsTabStop false, Tab skips the control itself and stops
            // once inside it, at the inner TextBox.
            KeyboardNavigation.SetTabNavigation(
                this,
                KeyboardNavigationMode.Once);

            IsTabStop = false;
        }

        /****************************************************************************
        *** Static .ctor
        ****************************************************************************/
        static NumberTextBoxBase()
        {
            // Read-only registration whose callback forwards each Error change to the container.
            ErrorPropertyKey = DependencyProperty.RegisterReadOnly(
                "Error",
                typeof(string),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(null, OnErrorChanged));

            ErrorProperty = ErrorPropertyKey.DependencyProperty;

            // Read-only, so it is only set through ErrorVisibilityPropertyKey.
            ErrorVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(
                "ErrorVisibility",
                typeof(Visibility),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(Visibility.Collapsed));

            ErrorVisibilityProperty = ErrorVisibilityPropertyKey.DependencyProperty;

            // Defaults to Collapsed until UpdateWatermarkVisibility first runs in OnApplyTemplate.
            WatermarkVisibilityProperty = DependencyProperty.Register(
                "WatermarkVisibility",
                typeof(Visibility),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(Visibility.Collapsed));

            // The change callback keeps WatermarkVisibility in step with the watermark text.
            WatermarkProperty = DependencyProperty.Register(
                "Watermark",
                typeof(string),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(string.Empty, WatermarkChanged));

            WatermarkTemplateProperty = DependencyProperty.Register(
                "WatermarkTemplate",
                typeof(DataTemplate),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(null));
            ErrorTemplateProperty = DependencyProperty.Register(
                "ErrorTemplate",
                typeof(ControlTemplate),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(null));

            IsReadOnlyProperty = DependencyProperty.Register(
                "IsReadOnly",
                typeof(bool),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(false));

            // The change callback moves the current Error between the old and new containers.
            ErrorContainerProperty = DependencyProperty.Register(
                "ErrorContainer",
                typeof(DataErrorContainer),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(null, OnErrorContainerChanged));

            // Defaults to false, so double clicks launch nothing unless it is turned on.
            IsKeyInputProperty = DependencyProperty.Register(
                "IsKeyInput",
                typeof(bool),
                typeof(NumberTextBoxBase),
                new UIPropertyMetadata(false));

            // Points the default style key at NumberTextBoxBase; subclasses inherit this key
            // unless they override it themselves.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(NumberTextBoxBase),
                new FrameworkPropertyMetadata(typeof(NumberTextBoxBase)));
        }
    }
}
