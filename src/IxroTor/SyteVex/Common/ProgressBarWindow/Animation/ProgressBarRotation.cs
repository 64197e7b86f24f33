using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IxroTor.SyteVex.Common.ProgressBarWindow.Animation
{
	/// <summary>
	/// Carries the rotation amount reported on each change.
	/// </summary>
	public class ProgressBarRotationEventArgs : EventArgs
	{
		public int CurrentRotationAmount { get; private set; }

		public ProgressBarRotationEventArgs(int rotationAmount)
		{
			CurrentRotationAmount = rotationAmount;
		}
	}

	public class ProgressBarRotation
	{


		/// <summary>
		/// For the rotation updates
		/// </summary>
		private readonly DoUpdateRotationTask _doUpdateRotationTask = new DoUpdateRotationTask();
	   

		/// <summary>
		/// The rotation period between increments
		/// </summary>
		private readonly int _period = 25;

		
		/// <summary>
		/// Default rotation increment 1 degree
		/// </summary>
		private int _rotationIncrement = 1;

		
		/// <summary>
		/// The rotation increment, should be positive value
		/// </summary>
		public int RotationIncrement
		{
			get
			{
				return this._rotationIncrement;
			}
			set
			{
				// Only negative values fall back to 1; zero is kept, so an increment of 0 leaves
				// the rotation amount unchanged on every step.
				this._rotationIncrement = (value < 0) ? 1 : value;
			}
		}


		/// <summary>
		/// Event which fires whenever the rotation amount changes
		/// </summary>
		public event EventHandler<ProgressBarRotationEventArgs> RotationAmountChanged;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="period"></param>
		public ProgressBarRotation(int period)
		{
			// The period given here replaces the field default of 25, so each instance runs at the
			// caller's interval.
			_period = period;
		}

		/// <summary>
		/// Starts the progress bar rotation
		/// </summary>
		public void StartRotation()
		{
			if (_doUpdateRotationTask != null)
			{
				// The increment and period are read once at start, so setting RotationIncrement
				// while running takes effect only after the next StartRotation.
				_doUpdateRotationTask.DoRotationTask(this, _rotationIncrement, _period, 0);
			}
		}

		/// <summary>
		/// Stops the progress bar rotation
		/// </summary>
		public void StopRotation()
		{
			if (_doUpdateRotationTask != null)
			{
				_doUpdateRotationTask.StopRotationTask();
			}
		}

		/// <summary>
		/// Raises the rotation amount changed event
		/// </summary>
		/// <param name="rotationAmount"></param>
		internal void DoRotationAmountChangedEvent(int rotationAmount)
		{
			// With no listeners attached the event is null, and raising it would throw.
			if (RotationAmountChanged != null)
			{
				RotationAmountChanged(this, new ProgressBarRotationEventArgs(rotationAmount));
			}
		}

	}

}
