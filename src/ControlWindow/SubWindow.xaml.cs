using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElmeZa.UI.ControlWindow
{
    /// <summary>
    /// The main window's dialog frame: a title bar and one content control.
    /// </summary>
    public partial class SubWindow : Window
    {
        private readonly bool isNeedToClosed;

        /// <summary>
        /// isNeedToClosed: the window closes when the device list changes.
        /// </summary>
        public SubWindow(UserControl content, bool isNeedToClosed)
        {
            InitializeComponent();
            this.isNeedToClosed = isNeedToClosed;
            Content_Main.Content = content;
            RefreshLang();
        }

        public bool IsNeedToClosed()
        {
            return isNeedToClosed;
        }

        /// <summary>
        /// The title is the resource "SubWindowTitle_" + the content's type name.
        /// </summary>
        public void RefreshLang()
        {
            Label_Title.Content = FindResource("SubWindowTitle_" + Content_Main.Content.GetType().Name);
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
