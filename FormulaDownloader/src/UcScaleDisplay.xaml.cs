/*
 * Shows a remote scale's live weight and sends zero and tare commands to it. Power toggles the
 * link. Turning it on builds a connection, subscribes to weight events and starts listening;
 * turning it off stops listening, closes the link and clears Weights. Each weight event replaces
 * Weights, whose setter notifies the derived display properties. Those properties, like the
 * command methods, check AppStat.IsRemoteDisplaying.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FormulaDownloader
{
	/// <summary>
	/// UcScaleDisplay.xaml 的互動邏輯
	/// </summary>
	public partial class UcScaleDisplay : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		GarvaNor.WeightInfo _weights;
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

		public Scale.ScaleDisplay ScaleDsp
		{
			get
			{
				return AppStat.ScaleDsp;
			}
		}

		public GarvaNor.WeightInfo Weights
		{
			set
			{
				// Every property computed from Weights is listed here, so one assignment refreshes
				// the whole display; a new derived property needs its name added here.
				SetValue(ref _weights, value, new string[] { "Weights", "NetDesc", "NetUnitDesc", "TaredVisible", "DynamicVisible" });
			}
			get
			{
				return _weights;
			}
		}

		public string NetDesc
		{
			get
			{
				// Null when the display is off; "------" when it is on but the reading is missing
				// or invalid; otherwise the net value text.
				return AppStat.IsRemoteDisplaying ? (Weights?.Valid==true) ? Weights?.Net.ValueString : ("------") : null;
			}
		}

		public string NetUnitDesc
		{
			get
			{
				return AppStat.IsRemoteDisplaying ? Weights?.Net?.UnitString : null;
			}
		}

		public Visibility TaredVisible
		{
			get
			{
				// Visible only while displaying and the reading reports a tare; a null reading
				// counts as not tared.
				return !AppStat.IsRemoteDisplaying ? Visibility.Hidden : (Weights?.Tared ?? false) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public Visibility DynamicVisible
		{
			get
			{
				// Visible only while displaying and the reading is in the dynamic state.
				return !AppStat.IsRemoteDisplaying ? Visibility.Hidden : Weights?.State == GarvaNor.WeightState.Dynamic ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public UcScaleDisplay()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			_mainHandler = System.Threading.SynchronizationContext.Current;
		}

		private void DoPowerOnOff()
		{
			if (AppStat.IsRemoteDisplaying)
			{
				AppStat.IsRemoteDisplaying = false;
				ScaleDsp.Sics.StopListenWeight();
				ScaleDsp.Sics.Close();
				// Setting null clears the readout; SetValue notifies only if a reading was
				// present.
				Weights = null;
			}
			else
			{
				try
				{
					GarvaNor.IoBase io = AppStat.BuildConnection();
					// A failed connection build returns quietly and leaves the display off.
					if (io == null) return;

					ScaleDsp.Sics.WeightCommand = GarvaNor.SicsCommon.EGetWeightCommand.SEND_ONLY_STABLE;
					// Removed first, so repeated power-ons keep a single handler.
					ScaleDsp.Sics.OnWeightEvent -= Sics_OnWeightEvent;
					ScaleDsp.Sics.OnWeightEvent += Sics_OnWeightEvent;

					ScaleDsp.Sics.InvokeSicsIO(io);
					ScaleDsp.Sics.Open();
					// IsRemoteDisplaying is set only after these calls succeed, so on an exception
					// the command methods stay inert and the catch closes the half-opened link.
					ScaleDsp.Sics.StartListenWeight(dynamicIntervalMs: 100);

					AppStat.IsRemoteDisplaying = true;
				}
				catch (Exception ex)
				{
					ScaleDsp.Sics.Close();
					MsgWindow.ShowError(Window.GetWindow(this), ex.Message);
				}
			}
		}

		private void DoZeroTare()
		{
			// Commands are written only while the link is on; otherwise the click does nothing.
			if (AppStat.IsRemoteDisplaying)
			{
				// send: REFZEROTARE
				ScaleDsp.Sics.IO.WriteLine("REFZEROTARE");
			}
		}

		private void DoZero()
		{
			if (AppStat.IsRemoteDisplaying)
			{
				// send: Z
				ScaleDsp.Sics.IO.WriteLine("Z");
			}
		}

		private void DoTare()
		{
			if (AppStat.IsRemoteDisplaying)
			{
				// send: T
				ScaleDsp.Sics.IO.WriteLine("T");
			}
		}

		private void DoClearTare()
		{
			if (AppStat.IsRemoteDisplaying)
			{
				// send TAC
				ScaleDsp.Sics.IO.WriteLine("TAC");
			}
		}

		private void RecPower_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DoPowerOnOff();
		}

		private void Sics_OnWeightEvent(object sender, GarvaNor.WeightEventArgs e)
		{
			// Called for each reading; the setter raises change notices only when the new value
			// differs by Equals.
			Weights = e.Weights;
		}

		private void RecZero_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DoZeroTare();
		}

		private void RecTare_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DoZeroTare();
		}

		private void BtnPower_Click(object sender, RoutedEventArgs e)
		{
			DoPowerOnOff();
		}

		private void BtnZero_Click(object sender, RoutedEventArgs e)
		{
			DoZero();
		}

		private void BtnTare_Click(object sender, RoutedEventArgs e)
		{
			DoTare();
		}

		private void BtnClear_Click(object sender, RoutedEventArgs e)
		{
			DoClearTare();
		}
	}
}
