/*
 * Drives three long scale setup operations from a self-bound user control: writing settings to the
 * device, reading them back, and syncing the version. Each button handler follows the same order.
 * It refuses if busy, raises its flag in the shared status, disables the owning window, clears the
 * log, opens a fresh CommWindow, and then runs the work on a worker thread. Errors and re-enabling
 * the window are posted back to the UI thread through the context captured in UserControl_Loaded.
 */
using GarvaNor;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace FormulaDownloader
{
	/// <summary>
	/// UcScaleSetup.xaml 的互動邏輯
	/// </summary>
	public partial class UcScaleSetup : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		private System.Threading.SynchronizationContext _mainHandler;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void NotifyChanged(String name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
			}
		}

		protected void NotifyChanged(IEnumerable<String> names)
		{
			if (PropertyChanged != null)
			{
				foreach (String name in names)
				{
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
				}
			}
		}

		protected void SetValue<T>(ref T val, T newvalue, String name)
		{
			if ((val != null) || (newvalue != null))
			{
				if ((val == null) || (!val.Equals(newvalue)))
				{
					val = newvalue;
					NotifyChanged(name);
				}
			}
		}

		protected void SetValue<T>(ref T val, T newvalue, IEnumerable<String> names)
		{
			if ((val != null) || (newvalue != null))
			{
				if ((val == null) || (!val.Equals(newvalue)))
				{
					val = newvalue;
					NotifyChanged(names);
				}
			}
		}

		public AppStatus AppStat
		{
			get
			{
				return FormulaDownloader.AppStatus.AppStat;
			}
		}

		public UserSettings Settings
		{
			get
			{
				return AppStat.Settings;
			}
		}

		public GarvaNor.LogHelper Log
		{
			get
			{
				return AppStat.Log;
			}
		}

		public Scale.ScaleSetup ScaleSet
		{
			get
			{
				return AppStat.ScaleSet;
			}
		}

		public UcScaleSetup()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Captured here so worker threads can post back; the buttons rely on Loaded having run
			// before any click.
			_mainHandler = System.Threading.SynchronizationContext.Current;			
		}

		private void TbLog_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox txbox = e.Source as TextBox;
			if (txbox != null) txbox.ScrollToEnd();			
		}

		/// <summary>
		/// Holds the progress window from the last operation so the next one can close it before
		/// opening another.
		/// </summary>
		CommWindow CommWindow { get; set; }

		private void BtnWrite_Click(object sender, RoutedEventArgs e)
		{
			if (!AppStat.IsIdle)
			{
				MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
				return;
			}
			Window parent = Window.GetWindow(this);

			AppStat.IsSetupWriting = true;
			// The whole window stays disabled until the finally block posts it back on, blocking
			// other input while the device is busy.
			parent.IsEnabled = false;

			Log.ClearBuffer();
			if (CommWindow?.IsVisible == true) CommWindow.Close();
			CommWindow = new CommWindow() { Owner = parent };
			CommWindow.Show();

			System.Threading.Thread thread = new System.Threading.Thread(
				() =>
				{
					try
					{
						// Progress restarts from 0 for each operation before the device work
						// begins.
						AppStat.OperatingProgress = 0;
						ScaleSet.WriteToDevice();
					}
					catch (Exception ex)
					{
						// Window code must run on the UI thread, so the error dialog is posted
						// rather than shown from the worker.
						_mainHandler.Post(
							(a) =>
							{
								MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
							}, null);
					}
					finally
					{
						// Cleared on the worker thread in finally, so the flag is released whether
						// the write succeeded or threw.
						AppStat.IsSetupWriting = false;
						_mainHandler.Post(
							(a) =>
							{
								parent.IsEnabled = true;
							}, null);
					}
				});
			thread.Start();
		}

		private void BtnRead_Click(object sender, RoutedEventArgs e)
		{
			if (!AppStat.IsIdle)
			{
				MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
				return;
			}
			Window parent = Window.GetWindow(this);

			AppStat.IsSetupReading = true;
			parent.IsEnabled = false;

			Log.ClearBuffer();
			if (CommWindow?.IsVisible == true) CommWindow.Close();
			CommWindow = new CommWindow() { Owner = parent };
			CommWindow.Show();

			System.Threading.Thread thread = new System.Threading.Thread(
				() =>
				{
					try
					{
						AppStat.OperatingProgress = 0;
						ScaleSet.ReadFromDevice();

						// Save is in the same try, so settings are saved only when the read
						// completes without an exception.
						ScaleSet.Save();
					}
					catch (Exception ex)
					{
						_mainHandler.Post(
							(a) =>
							{
								MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
							}, null);
					}
					finally
					{
						AppStat.IsSetupReading = false;
						_mainHandler.Post(
							(a) =>
							{
								parent.IsEnabled = true;
							}, null);
					}
				});
			thread.Start();
		}		

		private void BtnSyncVersion_Click(object sender, RoutedEventArgs e)
		{
			if (!AppStat.IsIdle)
			{
				MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
				return;
			}
			Window parent = Window.GetWindow(this);

			AppStat.IsVersionSyncing = true;
			parent.IsEnabled = false;

			Log.ClearBuffer();
			if (CommWindow?.IsVisible == true) CommWindow.Close();
			CommWindow = new CommWindow() { Owner = parent };
			CommWindow.Show();

			System.Threading.Thread thread = new System.Threading.Thread(
				() =>
				{
					try
					{
						AppStat.OperatingProgress = 0;
						// As with reading, the result is saved only if the sync does not throw;
						// writing, by contrast, saves nothing.
						ScaleSet.SyncVersion();

						ScaleSet.Save();
					}
					catch (Exception ex)
					{
						_mainHandler.Post(
							(a) =>
							{
								MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
							}, null);
					}
					finally
					{
						AppStat.IsVersionSyncing = false;
						_mainHandler.Post(
							(a) =>
							{
								parent.IsEnabled = true;
							}, null);
					}
				});
			thread.Start();
		}
	}
}
