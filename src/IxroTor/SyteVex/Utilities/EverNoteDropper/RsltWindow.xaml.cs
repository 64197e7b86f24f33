using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading;

namespace IxroTor.SyteVex.Utilities.EverNoteDropper
{
    /// <summary>
    /// Lists the results of a sync, each line in its own colour, under a status line.
    /// </summary>
    public partial class RsltWindow
    {
        public RsltWindow()
        {
            InitializeComponent();
        }

        public void ClearAll()
        {
            lstResults.Items.Clear();
            txtStatus.Text = string.Empty;
        }

        /// <summary>
        /// Called from the sync's worker thread, so it runs on this window's thread.
        /// </summary>
        [GuiThread]
        public void AddResultsItem(string text, bool isUpdateStatusBar, Brush resultTextColor)
        {
            lstResults.Items.Add(new ListBoxItem { Content = text, Foreground = resultTextColor });

            if (isUpdateStatusBar)
            {
                txtStatus.Text = text;
            }
        }

        /// <summary>
        /// Hides instead of closing, so the next sync can show the window again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
