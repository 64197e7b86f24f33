/*
 * A WPF progress window that shows two progress bars, status and header text, and a rotating
 * sync-arrow icon, and lets the user cancel the running operation. The constructor wires a
 * rotation timer whose RotationAmountChanged events set the arrow's rotate transform angle.
 * Callers start the bars through StartProgressBars, push percentages that re-show a hidden window,
 * and finish with OnOperationCompleted, which stops the bars and rotation, sets the status text
 * and closes the window unless the operation was cancelled. Closing only hides the window unless
 * ApplicationClosing is true, so one instance can be shown again. Text members forward to the
 * embedded user control, with method forms carrying the GuiThread attribute.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading;
using IxroTor.SyteVex.Common.ProgressBarInterface;
using IxroTor.SyteVex.Common.ProgressBarWindow.Animation;
using IxroTor.SyteVex.Common.ProgressBarWindow.Enums;

namespace IxroTor.SyteVex.Common.ProgressBarWindow
{
    /// <summary>
    /// Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    public partial class ProgressBarWindow
    {
        /// <summary>
        /// Rotation source for the sync-arrow icon; it does nothing until StartRotation is called
        /// from StartProgressBars, and is stopped by StopThreads.
        /// </summary>
        private readonly ProgressBarRotation _syncArrowRotationTimer;
        /// <summary>
        /// Read by Window_Closing: while false, any close request is cancelled and the window is
        /// only hidden; set it to true before closing to let the window really close.
        /// </summary>
        public bool ApplicationClosing { get; set; }

        /// <summary>
        /// Raised by DoCancelOperation, from either the cancel button or a direct call, with this
        /// window as sender.
        /// </summary>
        public event EventHandler CancelOperation;

        #region --== Constructors/Destructors ==--

        public ProgressBarWindow()
        {
            InitializeComponent();

            // Created after InitializeComponent so the handler can reach the rotate transform
            // defined in the XAML.
            _syncArrowRotationTimer = new ProgressBarRotation(25) { RotationIncrement = 2 };
            _syncArrowRotationTimer.RotationAmountChanged += _syncArrowRotationTimer_RotationAmountChanged;
        }

        private void _syncArrowRotationTimer_RotationAmountChanged(object sender, ProgressBarRotationEventArgs e)
        {
            // Each rotation step forwards its current amount straight to the transform angle.
            DoSyncArrowIconRotation(e.CurrentRotationAmount);
        }

        #endregion

        #region --== Properties
	
        /// <summary>
        /// Write-only switch: true starts both bars and the arrow rotation, while false stops the
        /// bars but leaves the rotation running, which is why StopThreads also stops the rotation
        /// itself.
        /// </summary>
        public bool StartProgressBars
        {
            set
            {
                // With no user control, the method returns before the rotation check, so the arrow
                // does not start either.
                if (wpfProgressBarUserControl1 == null) return;
                wpfProgressBarUserControl1.StartProgressBar1 = value;
                wpfProgressBarUserControl1.StartProgressBar2 = value;
                if (_syncArrowRotationTimer != null && value)
                    _syncArrowRotationTimer.StartRotation();
            }
        }
	
        /// <summary>
        /// Header Text
        /// </summary>
        public string HeaderText
        {
            set
            {
                if (HeaderTextBlock != null)
                    HeaderTextBlock.Text = value;
            }
        }        

        /// <summary>
        /// Same body as the HeaderText setter, written as a method so it can carry the GuiThread
        /// attribute.
        /// </summary>
        [GuiThread]
        public void HeaderTextOnGui(string value)
        {
            if (HeaderTextBlock != null)
                HeaderTextBlock.Text = value;
        }

        /// <summary>
        /// Overall Status Text
        /// </summary>
        public string OverallStatusText
        {
            set
            {
                if (txtStatus != null)
                    txtStatus.Text = value;
            }
        }

        [GuiThread]
        public void OverallStatusTextOnGui(string value)
        {
            if (txtStatus != null)
                txtStatus.Text = value;
        }

        /// <summary>
        ///  Main Description of ProgressBar 1
        /// </summary>
        public string ProgressBar1_MainDescription
        {
            // Returns an empty string rather than null when the user control is absent; the
            // getters of the other description and detail properties behave the same way.
            get
            {
                if (wpfProgressBarUserControl1 == null)
                    return String.Empty;

                return wpfProgressBarUserControl1.ProgressBar1_MainDescription;
            }
            set
            {
                if (wpfProgressBarUserControl1 != null)
                    wpfProgressBarUserControl1.ProgressBar1_MainDescription = value;
            }
        }

        [GuiThread]
        public void ProgressBar1_MainDescriptionOnGui(string value)
        {
            if (wpfProgressBarUserControl1 != null)
                wpfProgressBarUserControl1.ProgressBar1_MainDescription = value;
        }

        /// <summary>
        /// Parameterless overload acting as an attributed getter, paired with the setter-style
        /// overload above.
        /// </summary>
        [GuiThread]
        public string ProgressBar1_MainDescriptionOnGui()
        {
            if (wpfProgressBarUserControl1 == null)
                return String.Empty;

            return wpfProgressBarUserControl1.ProgressBar1_MainDescription;
        }

        /// <summary>
        ///  Main Description of ProgressBar 2
        /// </summary>
        public string ProgressBar2_MainDescription
        {
            get
            {
                if (wpfProgressBarUserControl1 == null)
                    return String.Empty;

                return wpfProgressBarUserControl1.ProgressBar2_MainDescription;
            }
            set
            {
                if (wpfProgressBarUserControl1 != null)
                    wpfProgressBarUserControl1.ProgressBar2_MainDescription = value;
            }
        }

        [GuiThread]
        public void ProgressBar2_MainDescriptionOnGui(string value)
        {
            if (wpfProgressBarUserControl1 != null)
                wpfProgressBarUserControl1.ProgressBar2_MainDescription = value;
        }

        [GuiThread]
        public string ProgressBar2_MainDescriptionOnGui()
        {
            if (wpfProgressBarUserControl1 == null)
                return String.Empty;

            return wpfProgressBarUserControl1.ProgressBar2_MainDescription;
        }

        /// <summary>
        /// Detail Data of ProgressBar 1
        /// </summary>
        public string ProgressBar1_DetailData
        {
            get
            {
                if (wpfProgressBarUserControl1 == null)
                    return String.Empty;

                return wpfProgressBarUserControl1.ProgressBar1_DetailData;
            }
            set
            {
                if (wpfProgressBarUserControl1 != null)
                    wpfProgressBarUserControl1.ProgressBar1_DetailData = value;
            }
        }

        [GuiThread]
        public void ProgressBar1_DetailDataOnGui(string value)
        {
            if (wpfProgressBarUserControl1 != null)
                wpfProgressBarUserControl1.ProgressBar1_DetailData = value;
        }

        [GuiThread]
        public string ProgressBar1_DetailDataOnGui()
        {
            if (wpfProgressBarUserControl1 == null)
                return String.Empty;

            return wpfProgressBarUserControl1.ProgressBar1_DetailData;
        }

        /// <summary>
        /// Detail Data of ProgressBar 2
        /// </summary>
        public string ProgressBar2_DetailData
        {
            get
            {
                if (wpfProgressBarUserControl1 == null)
                    return String.Empty;

                return wpfProgressBarUserControl1.ProgressBar2_DetailData;
            }
            set
            {
                if (wpfProgressBarUserControl1 != null)
                    wpfProgressBarUserControl1.ProgressBar2_DetailData = value;
            }
        }

        [GuiThread]
        public void ProgressBar2_DetailDataOnGui(string value)
        {
            if (wpfProgressBarUserControl1 != null)
                wpfProgressBarUserControl1.ProgressBar2_DetailData = value;
        }

        [GuiThread]
        public string ProgressBar2_DetailDataOnGui()
        {
            if (wpfProgressBarUserControl1 == null)
                return String.Empty;

            return wpfProgressBarUserControl1.ProgressBar2_DetailData;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Called once for each RotationAmountChanged event and only sets the angle; it keeps no
        /// rotation state of its own.
        /// </summary>
        [GuiThread]
        private void DoSyncArrowIconRotation(int newRotationValue)
        {
            syncArrowsRotateTransform.Angle = newRotationValue;
        }

        [OnCatchAllExceptionHandling]
        public void SetTopMostWindow(bool topMost)
        {
            Topmost = topMost;
        }

        /// <summary>
        /// Maps the bar type to a pair of component resource paths, one for the user control and
        /// one for the window style; for example, MiniSingleBar loads the mini single-bar
        /// dictionary into the control and the mini style into the window. Any value not named in
        /// the switch throws ArgumentOutOfRangeException.
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void SetProgressBarType(ProgressBarType progressBarType)
        {
            string progressBarControlDict;
            string progressBarStyle;

            switch (progressBarType)
            {
                case ProgressBarType.StandardDualBar:
                    progressBarControlDict = "/ProgressBarUserControl;component/StdDoubleProgressBarDictionary.xaml";
                    progressBarStyle = "/ICLProgressBarWindow;component/StandardProgressBarStyle.xaml";
                    break;
                case ProgressBarType.MiniSingleBar:
                    progressBarControlDict = "/ProgressBarUserControl;component/MiniSingleProgressBarDictionary.xaml";
                    progressBarStyle = "/ICLProgressBarWindow;component/MiniProgressBarStyle.xaml";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("progressBarType");
            }

            // The control dictionary is applied first, then the window style; each call replaces
            // the earlier merged dictionaries of its target.
            SetResourceToUse(progressBarControlDict, wpfProgressBarUserControl1.Resources);
            SetResourceToUse(progressBarStyle, this.Resources);
        }

        [OnCatchAllExceptionHandling]
        private static void SetResourceToUse(string progressBarControlDict, ResourceDictionary resourceDictionary)
        {
            var resourceLocater = new Uri(progressBarControlDict, UriKind.Relative);
            var resourcedictionary = Application.LoadComponent(resourceLocater) as ResourceDictionary;
            // Clearing before adding leaves exactly one merged dictionary, so switching bar types
            // replaces the old look instead of stacking dictionaries.
            resourceDictionary.MergedDictionaries.Clear();
            resourceDictionary.MergedDictionaries.Add(resourcedictionary);
        }

        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void UpdatePercentCompleteForProgressBar1(int percentDone)
        {
            // A window hidden by Window_Closing is shown again as soon as a new percentage
            // arrives, so progress updates make it visible once more.
            if (Visibility == Visibility.Collapsed || Visibility == Visibility.Hidden)
                this.Show();

            wpfProgressBarUserControl1.UpdatePercentCompleteForProgressBar1(percentDone);
        }

        [GuiThread]
        [OnCatchAllExceptionHandling]
        public void UpdatePercentCompleteForProgressBar2(int percentDone)
        {
            if (Visibility == Visibility.Collapsed || Visibility == Visibility.Hidden)
                this.Show();

            wpfProgressBarUserControl1.UpdatePercentCompleteForProgressBar2(percentDone);
        }

        /// <summary>
        /// Stops the bars and rotation first, then reports the outcome. A cancelled operation sets
        /// "Cancelled" and returns without closing, so the window stays up showing that text;
        /// failure or success sets its text and calls Close.
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void OnOperationCompleted(object sender, IOperationCompletedEventArgs e)
        {
            StopThreads();

            if (e.OperationCancelled)
            {
                OverallStatusText = "Cancelled";
                return;
            }
            else if (!e.OperationResult)
            {
                OverallStatusText = "Failed";
            }
            else
            {
                OverallStatusText = "Success";
            }

            //clean up the progress bar
            this.Close();
        }

        /// <summary>
        /// Order matters only loosely: the bars are stopped through StartProgressBars, which never
        /// stops the rotation, so the rotation is stopped explicitly afterwards.
        /// </summary>
        public void StopThreads()
        {
            StartProgressBars = false;

            if (_syncArrowRotationTimer != null)
                _syncArrowRotationTimer.StopRotation();
        }

        #endregion

        #region Event Handlers

        [OnCatchAllExceptionHandling]
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the window object alive for reuse; only
            // ApplicationClosing set to true lets the close go through.
            if (!this.ApplicationClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        [OnCatchAllExceptionHandling]
        private void btnCancelOperation_Click(object sender, RoutedEventArgs e)
        {
            DoCancelOperation();
        }

        #endregion

        /// <summary>
        /// Public so code other than the cancel button can request cancellation; with no
        /// subscribers the null check makes it do nothing.
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void DoCancelOperation()
        {
            if (CancelOperation != null)
                CancelOperation(this, EventArgs.Empty);
        }
    }
}
