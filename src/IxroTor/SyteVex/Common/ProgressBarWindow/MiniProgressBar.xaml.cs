using System;
using System.Windows;
using System.Windows.Controls;
using IxroTor.SyteVex.Common.ProgressBarInterface;
using IxroTor.SyteVex.Common.ProgressBarUserControl;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;
using System.ComponentModel;
using System.Windows.Threading;

namespace IxroTor.SyteVex.Common.ProgressBarWindow
{
    public partial class MiniProgressBar : Window, IMiniProgressBar
    {
        /// <summary>
        /// This window mimics the UserProgressBar, but is intended for non-visible progress bar windows
        /// for scripting.
        /// 
        /// Kind of have it both ways - you can call it directly and it displays this  window - OR use remoting
        /// to host it in an AppDomain and provide a UserControl control to UI that needs it.  With remoting,
        /// you only display the window.   Absent Remoting, you need to DO a Show() on it and Close() it.
        /// </summary>
        public MiniProgressBar()
        {
            // Builds the controls declared in MiniProgressBar.xaml and hooks up the Closing and
            // Closed handlers.
            InitializeComponent();
        }



        /// <summary>
        /// Calls Set function to SetProgress Window Header Text
        /// </summary>
        /// <param name="text"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetHeaderText(string text)
        {
            // The private setters touch controls directly, so they must run on the window's
            // thread. Every public entry point carries GuiThread for that.
            SetProgress_HeaderText(text);
        }

        /// <summary>
        /// Calls Set function to SetProgress setting it's value to value
        /// </summary>
        /// <param name="value"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar1_Value(double value)
        {
            SetProgress_Value(value);
        }

        /// <summary>
        /// Calls Set function to SetProgress which increments by 1
        /// </summary>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar1_Increment()
        {
            SetProgress_Increment();
        }

        /// <summary>
        /// Calls Set function to SetProgress which increments by parameter value
        /// </summary>
        /// <param name="value">Value to increment</param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar1_Increment(double value)
        {
            SetProgress_Increment(value);
        }

        /// <summary>
        /// Calls Set function to SetProgress, setting a Label with text associated with this ProgressBar.
        /// </summary>
        /// <param name="text"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar1_HeaderText(string text)
        {
            SetProgressBar1_Header(text);
        }


        /// <summary>
        /// Calls Set function to SetProgress, which ets the MaxValue of the ProgressBar
        /// </summary>
        /// <param name="maxValue"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar1_MaxValue(double maxValue)
        {
            SetProgress_MaxValue(maxValue);
        }


        //////////////////////////////////////////////////////// PROGRESSBAR 2 ////////////////////////////////////
        /// <summary>
        /// Calls Set function to SetProgress setting it's value to value
        /// </summary>
        /// <param name="value"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar2_Value(double value)
        {
            SetProgress2_Value(value);
        }

        /// <summary>
        /// Calls Set function to SetProgress which increments by 1
        /// </summary>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar2_Increment()
        {
            SetProgress2_Increment();
        }

        /// <summary>
        /// Calls Set function to SetProgress which increments by parameter value
        /// </summary>
        /// <param name="value">Value to increment</param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar2_Increment(double value)
        {
            SetProgress2_Increment(value);
        }

        /// <summary>
        /// Calls Set function to SetProgress, setting a Label with text associated with this ProgressBar.
        /// </summary>
        /// <param name="text"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar2_HeaderText(string text)
        {
            SetProgressBar2_Header(text);
        }


        /// <summary>
        /// Calls Set function to SetProgress, which ets the MaxValue of the ProgressBar
        /// </summary>
        /// <param name="maxValue"></param>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void SetProgressBar2_MaxValue(double maxValue)
        {
            SetProgress2_MaxValue(maxValue);
        }

        /// <summary>
        /// Closes the Window - note, Hide()/Show() is preferred when not using Remoting.
        /// </summary>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void CloseWindow()
        {
            // Close raises Closing, which cancels it and hides the window, so this call ends up
            // the same as HideWindow.
            this.Close();
        }


        /// <summary>
        /// Displays window content
        /// </summary>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void ShowWindow()
        {
            this.Show();
        }

        /// <summary>
        /// Hides window content
        /// </summary>
        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void HideWindow()
        {
            this.Hide();
        }

        /// <summary>
        /// Mandatory - Notifies dispatcher that it's time to exit the MiniProgresBar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [OnCatchAllExceptionHandling]
        private void Window_Closed(object sender, EventArgs e)
        {
            // Shuts down the dispatcher this window runs on. Nothing runs after this on that
            // thread, so the window cannot be shown again.
            this.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        /// <summary>
        /// Handles Close so it doesn't close the progress window, but instead HIDES it.  Window
        /// isn't used unless a runtime error occurs and progress is needed, in which case, ShowWindow
        /// is called.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [OnCatchAllExceptionHandling]
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive so ShowWindow can display it again;
            // because of this, Window_Closed never runs from a user close or from CloseWindow.
            e.Cancel = true;
            Hide();
        }


        private void SetProgress_HeaderText(string text)
        {
            // textBox1 is read-only and sits in the top row of the grid, above both bars.
            textBox1.Text = text;
        }


        private void SetProgress_Value(double value)
        {
            // ProgressBar coerces Value into the range Minimum (0) to Maximum, so out-of-range
            // values show as empty or full rather than failing.
            progressBar1.Value = value;
        }

        private void SetProgress_Increment()
        {
            // Steps by 1 only while below Maximum. With Value 99.5 and Maximum 100 this gives
            // 100.5, which ProgressBar coerces back down to 100.
            if (progressBar1.Value < progressBar1.Maximum)
            {
                progressBar1.Value = progressBar1.Value + 1;
            }
        }

        private void SetProgress_Increment(double value)
        {
            // Clamps to Maximum. With Value 95, Maximum 100 and value 10, the sum 105 is not below
            // 100, so Value becomes 100. A negative value lowers Value, and ProgressBar coerces
            // anything below Minimum up to 0.
            if (progressBar1.Value + value < progressBar1.Maximum)
            {
                progressBar1.Value = progressBar1.Value + value;
            }
            else
            {
                // Also taken when the sum equals Maximum exactly, so the result is the same either
                // way.
                progressBar1.Value = progressBar1.Maximum;
            }
        }

        private void SetProgressBar1_Header(string text)
        {
            // The label for bar 1 is in grid row 1, just above progressBar1 in row 2.
            lblProgressBar1_Header.Content = text;
        }

        private void SetProgress_MaxValue(double maxValue)
        {
            // Setting Maximum below the current Value makes ProgressBar coerce Value down to the
            // new Maximum. Minimum is 0 in the XAML, so Maximum values at or below 0 also get
            // coerced.
            progressBar1.Maximum = maxValue;
        }


        ////////////////////////////////////////////////// PROGRESSBAR 2 //////////////////////////////////////////////////
        private void SetProgress2_Value(double value)
        {
            // Coerced into the range 0 to progressBar2.Maximum, the same as bar 1.
            progressBar2.Value = value;
        }

        private void SetProgress2_Increment()
        {
            // Same rule as bar 1: steps by 1 only while Value is below Maximum.
            if (progressBar2.Value < progressBar2.Maximum)
            {
                progressBar2.Value = progressBar2.Value + 1;
            }
        }

        private void SetProgress2_Increment(double value)
        {
            // Same clamping as bar 1: once Value plus value reaches Maximum, Value is set to
            // Maximum.
            if (progressBar2.Value + value < progressBar2.Maximum)
            {
                progressBar2.Value = progressBar2.Value + value;
            }
            else
            {
                progressBar2.Value = progressBar2.Maximum;
            }
        }

        private void SetProgressBar2_Header(string text)
        {
            // The label for bar 2 is in grid row 3, just above progressBar2 in row 4.
            lblProgressBar2_Header.Content = text;
        }

        private void SetProgress2_MaxValue(double maxValue)
        {
            // As with bar 1, lowering Maximum under the current Value pulls Value down with it.
            progressBar2.Maximum = maxValue;
        }

    }
}
