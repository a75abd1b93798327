/*
 * Closes a window once, after a delay; the timer starts in the constructor and runs on the
 * dispatcher of the thread that creates this object.
 */
namespace AutoHotKeyMelnoDex
{
	using System;
	using System.Windows;
	using System.Windows.Threading;

	internal class TimerWindowViewModel
	{
		private readonly int _milliseconds;

		private readonly Window _window;

		public TimerWindowViewModel(Window window, int milliseconds)
		{
			_window = window;
			_milliseconds = milliseconds;
			StartCloseTimer();
		}

		private void StartCloseTimer()
		{
			DispatcherTimer closewindowtimer = new DispatcherTimer();

			// The milliseconds carry over into seconds; for example, 5000 gives a 5 second
			// interval.
			closewindowtimer.Interval = new TimeSpan(0, 0, 0, 0, _milliseconds);
			closewindowtimer.Tick += TimerTick;
			closewindowtimer.Start();
		}

		private void TimerTick(object sender, EventArgs e)
		{
			DispatcherTimer timer = (DispatcherTimer)sender;
			// Stopping and unhooking the handler makes the timer fire only once.
			timer.Stop();
			timer.Tick -= TimerTick;
			_window.Close();
		}
	}
}
