/*
 * Drives two progress bars and their text labels, with one UpdateProgressBar monitor per bar.
 * Setting StartProgressBar1 or StartProgressBar2 starts or stops that monitor's background worker.
 * The UpdatePercentComplete methods pass a percentage to the monitor, which reports it back to its
 * bar through the worker's progress event. The label properties read and write label content
 * directly, and return an empty string for a missing label or null content.
 */
using System.Windows.Controls;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;

namespace IxroTor.SyteVex.Common.ProgressBarUserControl
{
    /// <summary>
    /// Interaction logic for WpfProgressBarUserControl.xaml
    /// </summary>
    public partial class WpfProgressBarUserControl
    {
        #region Properties

        /// <summary>
        /// Each monitor owns one bar and its own worker, so the two bars start, stop and advance
        /// independently.
        /// </summary>
        private readonly UpdateProgressBar _monitorProgressBar1;
        private readonly UpdateProgressBar _monitorProgressBar2;

        private bool _startProgressBar1;

        [OnCatchAllExceptionHandling]
        public bool StartProgressBar1
        {
            get { return _startProgressBar1; }
            set
            {
                // The flag is stored before the monitor is called, so the getter returns the
                // requested state even if the call does not finish.
                _startProgressBar1 = value;
                if (value)
                {
                    if (_monitorProgressBar1 != null)
                        _monitorProgressBar1.StartProgressBarThread();
                }
                else
                {
                    // Stopping cancels the monitor's wait loop, and its completion handler then
                    // sets the bar to 100.
                    if (_monitorProgressBar1 != null)
                        _monitorProgressBar1.StopProgressBarThread();
                }
            }
        }

        private bool _startProgressBar2;

        [OnCatchAllExceptionHandling]
        public bool StartProgressBar2
        {
            get { return _startProgressBar2; }
            set
            {
                _startProgressBar2 = value;
                if (value)
                {
                    if (_monitorProgressBar2 != null)
                        _monitorProgressBar2.StartProgressBarThread();
                }
                else
                {
                    if (_monitorProgressBar2 != null)
                        _monitorProgressBar2.StopProgressBarThread();
                }
            }
        }

        public string ProgressBar1_MainDescription
        {
            get
            {
                // Null content and a missing label both read as empty; other content comes back as
                // its ToString text.
                if (Equals(lblProgressBar1_MainDescription, null))
                    return string.Empty;
                return lblProgressBar1_MainDescription.Content == null ? string.Empty : lblProgressBar1_MainDescription.Content.ToString();
            }
            set
            {
                if (lblProgressBar1_MainDescription != null)
                    lblProgressBar1_MainDescription.Content = value;
            }
        }

        public string ProgressBar2_MainDescription
        {
            get
            {
                if (Equals(lblProgressBar2_MainDescription, null))
                    return string.Empty;
                return lblProgressBar2_MainDescription.Content == null ? string.Empty : lblProgressBar2_MainDescription.Content.ToString();
            }
            set
            {
                if (lblProgressBar2_MainDescription != null)
                    lblProgressBar2_MainDescription.Content = value;
            }
        }

        public string ProgressBar1_DetailData
        {
            get
            {
                if (Equals(lblProgressBar1_DetailData, null))
                    return string.Empty;
                return lblProgressBar1_DetailData.Content == null ? string.Empty : lblProgressBar1_DetailData.Content.ToString();
            }
            set
            {
                if (lblProgressBar1_DetailData != null)
                    lblProgressBar1_DetailData.Content = value;
            }
        }

        public string ProgressBar2_DetailData
        {
            get
            {
                if (Equals(lblProgressBar2_DetailData, null))
                    return string.Empty;
                return lblProgressBar2_DetailData.Content == null ? string.Empty : lblProgressBar2_DetailData.Content.ToString();
            }
            set
            {
                if (lblProgressBar2_DetailData != null)
                    lblProgressBar2_DetailData.Content = value;
            }
        }

        #endregion

        [OnCatchAllExceptionHandling]
        public WpfProgressBarUserControl()
        {
            // The monitors keep references to progressBar1 and progressBar2, so they must be
            // created after InitializeComponent has built those bars.
            InitializeComponent();
            //assign these to progressbar  in order to  update (max 2 in wpf)
            _monitorProgressBar2 = new UpdateProgressBar(progressBar2);
            _monitorProgressBar1 = new UpdateProgressBar(progressBar1);
        }

        /// <summary>
        /// If the monitor has no worker, setting PercentCompleted starts one first, but
        /// StartProgressBar1 stays false. A value of 40 then reaches the bar as Value 40 through
        /// the progress event, and a report to a worker that has already finished is ignored.
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void UpdatePercentCompleteForProgressBar1(int percentDone)
        {
            if (_monitorProgressBar1 != null)
                _monitorProgressBar1.PercentCompleted = percentDone;
        }

        [OnCatchAllExceptionHandling]
        public void UpdatePercentCompleteForProgressBar2(int percentDone)
        {
            // Works like the bar 1 update, including starting a worker when none exists.
            if (_monitorProgressBar2 != null)
                _monitorProgressBar2.PercentCompleted = percentDone;
        }
    }
}
