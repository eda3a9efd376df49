/*
 * A progress dialog driven from the caller's thread: the caller pushes updates and polls
 * CancelRequested, which the Cancel button sets.
 */
using System.Windows;

namespace GISRevitPlugin
{
    public partial class ProgressWindow : Window
    {
        public bool CancelRequested { get; private set; } = false;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        public void UpdateProgress(int value, string status)
        {
            ProgressBar.Value = value;
            StatusText.Text = status;
            // Waiting on an empty Background-priority action lets queued render work run first, so
            // the window repaints during a long loop.
            this.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelRequested = true;
            StatusText.Text = "Cancelando...";
            CancelButton.IsEnabled = false;
            this.Dispatcher.InvokeShutdown();
        }
    }
}
