using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Morph
{
    /// <summary>
    /// The advert window of the ALROLOR2 and ALROLOR3 settings. MainPage shows webBrowser1 once it
    /// has closed.
    /// </summary>
    public partial class Adver : ChildWindow
    {
        // Set for ALROLOR3: while true, every attempt to close the window is refused.
        public bool _bForeverNotClose;

        public Adver()
        {
            InitializeComponent();
            this.Closing += new System.EventHandler<CancelEventArgs>(Adver_Closing);
        }

        private void Adver_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _bForeverNotClose;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
