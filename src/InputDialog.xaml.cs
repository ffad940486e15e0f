using System;
using System.Windows;
using System.Windows.Input;
using LOLRecord2.WPF;

namespace LOLRecord2
{
    /// <summary>
    /// Replicates the VB.Net InputBox functionality.
    ///
    /// You can use it with CloseOK(), CloseCancel() and the ResponseText property
    /// on the window.
    /// </summary>
    public partial class InputDialog
    {
        /// <summary>
        /// Constructor that receives all the input info. The only required parameter is 
        /// the prompt, others can be passed as null.
        /// </summary>
        /// <param name="owner">Optional window owner.</param>
        /// <param name="promptText">Prompt text to display</param>
        /// <param name="caption">Caption to display in the window title and caption text</param>
        public InputDialog(Window owner, string promptText, string caption)
            : this(owner, promptText, caption, false)
        { }

        public InputDialog(Window owner, string promptText, string caption, bool password)
        {
            // Owner is set before InitializeComponent so CenterOwner in the XAML can place the
            // dialog over the owner; a null owner is allowed.
            Owner = owner;

            InitializeComponent();

            CaptionText.Text = caption;
            PromptLabel.Text = promptText;

            // The password flag only reveals the username and password fields; ResponseTextBox
            // doubles as the username box.
            if (password)
            {
                UsernameLabel.Visibility = Visibility.Visible;
                PasswordLabel.Visibility = Visibility.Visible;
                PasswordTextBox.Visibility = Visibility.Visible;
            }

            // Focus and SelectAll run before any text is set, so ResponseText's setter selects
            // again whenever text is assigned later.
            ResponseTextBox.Focus();
            ResponseTextBox.SelectAll();

            // Localization waits until Loaded so the named controls are fully built before their
            // text is replaced.
            Loaded += delegate
            {
                Localization.LocalizeControl(okButton);
                Localization.LocalizeControl(cancelButton);
                Localization.LocalizeControl(PasswordLabel);
                Localization.LocalizeControl(UsernameLabel);
            };
        }

        /// <summary>
        /// Text returned from the dialog.
        /// </summary>
        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
            set
            {
                ResponseTextBox.Text = value;
                ResponseTextBox.SelectAll();
            }
        }
        public string PasswordText
        {
            get { return PasswordTextBox.Password; }
            set
            {
                PasswordTextBox.Password = value;
                PasswordTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Deal with the OK button being pressed.
        /// </summary>
        public void CloseOK(object sender, EventArgs e)
        {
            DialogResult = true;
            Close();
        }
        public void CloseCancel(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Return in either box accepts the dialog just as the OK button does, setting DialogResult
        /// to true.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                CloseOK(null, null);
        }

        /// <summary>
        /// WindowStyle is None, so dragging anywhere with the left button is the only way to move
        /// the dialog.
        /// </summary>
        private void OnDrag(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
    }
}
