/*
 * A generic modal dialog with up to three labelled text boxes. An empty label hides its box and
 * label together. Callers read Value1 to Value3 after ShowDialog returns true. The fields hold the
 * initial values from construction, are overwritten with the box text only when OK succeeds, and
 * keep the initial values after Cancel.
 */
using System.Windows;

namespace LarderDesk
{
    public partial class PromptWindow : Window
    {
        public string Value1;
        public string Value2;
        public string Value3;

        // When true, OK is refused until the first box holds non-blank text
        // (empty titles are rejected without closing the dialog).
        public bool RequireValue1 { get; set; }

        /// <summary>
        /// Chains to the full constructor with empty initial values, so every box starts blank.
        /// </summary>
        public PromptWindow(string title, string label1, string label2, string label3) : this(title, label1, label2, label3, string.Empty, string.Empty, string.Empty) { }

        public PromptWindow(string title, string label1, string label2, string label3, string value1, string value2, string value3)
        {
            InitializeComponent();
            this.Title = title;
            Label1.Text = label1;
            Label2.Text = label2;
            Label3.Text = label3;
            // Each label takes the visibility of its box, so a hidden field leaves no stray
            // caption.
            Box2.Visibility = string.IsNullOrEmpty(label2) ? Visibility.Collapsed : Visibility.Visible;
            Label2.Visibility = Box2.Visibility;
            Box3.Visibility = string.IsNullOrEmpty(label3) ? Visibility.Collapsed : Visibility.Visible;
            Label3.Visibility = Box3.Visibility;
            Box1.Text = value1 ?? string.Empty;
            Box2.Text = value2 ?? string.Empty;
            Box3.Text = value3 ?? string.Empty;
            // Seeding the fields from the boxes means they are never null, even if the dialog is
            // cancelled or closed.
            Value1 = Box1.Text;
            Value2 = Box2.Text;
            Value3 = Box3.Text;
            Box1.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text such as "   " is refused. The dialog stays open with the text
            // selected for retyping, and the message assumes a dish.
            if (RequireValue1 && string.IsNullOrWhiteSpace(Box1.Text))
            {
                MessageBox.Show(this, "A dish needs a title.", "Larder Desk", MessageBoxButton.OK, MessageBoxImage.Information);
                Box1.Focus();
                Box1.SelectAll();
                return;
            }
            Value1 = Box1.Text;
            Value2 = Box2.Text;
            Value3 = Box3.Text;
            // Setting DialogResult to true makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
