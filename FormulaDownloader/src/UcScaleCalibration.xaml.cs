/*
 * Runs a scale calibration from a user control that binds to itself. The start button checks the
 * target weight and starts a worker thread. The worker opens a connection, refuses an approved
 * scale, sends the weight, starts calibration and updates CalibTitle and CalibTip from each
 * message until the result arrives. The abort button sends "C" and closes the same connection,
 * which the two share through ScaleClb.Connection. IsCalibrating on the shared application status
 * is raised before the worker starts and cleared when it ends.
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
	/// UcScaleCalibration.xaml 的互動邏輯
	/// </summary>
	public partial class UcScaleCalibration : UserControl, System.ComponentModel.INotifyPropertyChanged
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

		/// <summary>
		/// Skips the update when both values are null or equal, so listeners only hear real
		/// changes; decimal Equals compares value, so setting 4000M over 4000.0M raises nothing.
		/// </summary>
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

		public Scale.ScaleCalibration ScaleClb
		{
			get
			{
				return AppStat.ScaleClb;
			}
		}

		/// <summary>
		/// Inclusive bounds checked by BtnStart_Click and shown through CalibWeightRange, e.g.
		/// "(2000 ~ 7000)".
		/// </summary>
		public int CalibWeightMin = 2000;
		public int CalibWeightMax = 7000;
		public string CalibWeightRange
		{
			get
			{
				return string.Format("({0} ~ {1})", CalibWeightMin, CalibWeightMax);
			}
		}

		private decimal _calibWeight = 4000.0M;
		public decimal CalibWeight
		{
			set
			{
				SetValue(ref _calibWeight, value, "CalibWeight");
			}
			get
			{
				return _calibWeight;
			}
		}

		private String _calibUnit = "g";
		public String CalibUnit
		{
			set
			{
				SetValue(ref _calibUnit, value, "CalibUnit");
			}
			get
			{
				return _calibUnit;
			}
		}

		private String _calibTitle;
		public String CalibTitle
		{
			set
			{
				SetValue(ref _calibTitle, value, "CalibTitle");
			}
			get
			{
				return _calibTitle;
			}
		}

		private String _calibTip;
		public String CalibTip
		{
			set
			{
				SetValue(ref _calibTip, value, "CalibTip");
			}
			get
			{
				return _calibTip;
			}
		}

		public UcScaleCalibration()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			_mainHandler = System.Threading.SynchronizationContext.Current;
		}

		private void TbLog_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Keeps the newest log line in view as text is appended.
			TextBox txbox = e.Source as TextBox;
			if (txbox != null) txbox.ScrollToEnd();
		}

		private void BtnStart_Click(object sender, RoutedEventArgs e)
		{
			if (!AppStat.IsIdle)
			{
				MsgWindow.ShowInfo(Window.GetWindow(this), LangHelper.GetString("txtBusyPleaseWait"));
				return;
			}

			// Both bounds are inclusive: 2000 and 7000 pass, while 1999.9 is rejected with a
			// message naming the range and unit.
			if (CalibWeight < CalibWeightMin || CalibWeight > CalibWeightMax)
			{
				MsgWindow.ShowInfo(Window.GetWindow(this), string.Format(LangHelper.GetString("txtCalibRange"), string.Format("{0}~{1}{2}", CalibWeightMin, CalibWeightMax, CalibUnit)));
				return;
			}

			// Clearing both before the worker starts keeps the prompt from a previous run from
			// showing.
			CalibTitle = null;
			CalibTip = null;

			AppStat.IsCalibrating = true;
			Log.ClearBuffer();

			System.Threading.Thread thread = new System.Threading.Thread(
				() =>
				{
					GarvaNor.IoBase io = AppStat.BuildConnection();
					// This return comes before the try block, so the flag must be cleared here;
					// the finally block below does not cover this path.
					if (io == null)
					{
						AppStat.IsCalibrating = false;
						return;
					}
					// Stored on ScaleClb so BtnAbort_Click can reach the live connection from the
					// UI thread.
					ScaleClb.Connection = io;

					try
					{					

						int timeoutms = ProfileBase.SecToMs(Settings.CommTimeoutInSec);
						io.Open();

						Log.N("Calb", LangHelper.GetString("txtEnsureComm"));
						io.WriteReadMeaningfulLine("xxx", "ES", timeoutms);
						Log.N("Calb", LangHelper.GetString("txtCheckApproval"));
						// A scale that reports approval must not be calibrated, so this throws
						// into the catch below, which logs the message.
						if (ScaleClb.CheckApproval(io, timeoutms))
						{
							throw new Exception(LangHelper.GetString("txtCalibButApproved"));
						}

						Log.N("Calb", string.Format(LangHelper.GetString("txtSetCalibWeight"), CalibWeight, CalibUnit));
						ScaleClb.SendCalibWeight(io, GarvaNor.Weight.Parse(CalibWeight.ToString(), CalibUnit), timeoutms);

						Log.N("Calb", LangHelper.GetString("txtStartCalib"));
						ScaleClb.StartCalib(io, timeoutms);						

						ScaleClb.WaitCalibResult(io,
							(s) =>
							{								
								// Each message may arrive quoted, and stripping quotes and spaces
								// lets it parse as a weight. A zero weight asks the user to unload
								// the scale, a non-zero one asks for that weight to be loaded, and
								// anything unparsable is shown as is under INFO.
								Weight w = GarvaNor.Weight.Parse(s.Trim(new char[] { '"' }).Trim());
								if (w.Valid)
								{
									if (w.Value == 0 )
									{
										CalibTitle = "---0---";
										CalibTip = LangHelper.GetString("txtCalibUnload");
									}
									else
									{
										CalibTitle = w.ToString();
										CalibTip = string.Format(LangHelper.GetString("txtCalibLoad"), w);
									}
								}
								else
								{
									CalibTitle = "INFO";
									CalibTip = s.Trim(new char[] { '"' }).Trim();
								}
							});
						Log.N("Calb", LangHelper.GetString("txtCalibDone"));

						CalibTitle = "-Done-";
						CalibTip = null;
					}
					catch (Exception ex)
					{
						Log.N("Calb", LangHelper.GetString("txtCalibFailed"));
						Log.E("Calb", ex.Message);
					}
					finally
					{
						// Once the try is entered, this runs after success, failure or abort,
						// releasing the busy flag and closing the connection.
						AppStat.IsCalibrating = false;
						ScaleClb.Connection?.Close();						
					}
				}
				);

			thread.Start();
		}

		private void BtnAbort_Click(object sender, RoutedEventArgs e)
		{
			// Ignored unless a calibration is running; the connection used is the one the worker
			// stored on ScaleClb.
			if (AppStat.IsCalibrating)
			{
				Log.D("Calb", LangHelper.GetString("txtAbortCalib"));
				ScaleClb.Connection?.WriteLine("C");
				ScaleClb.Connection?.Close();
			}
		}
	}
}
