/*
 * Holds one Visibility value and raises PropertyChanged named "Visibility" on every set, even an
 * unchanged one, so bound controls refresh.
 */
using System.Windows;
using System.ComponentModel;

namespace CharTracker
{
	public class ButtonVis : INotifyPropertyChanged 
	{
		private	Visibility	_vis;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		public Visibility Visibility
		{
			get { return _vis; }
			set 
			{
				_vis = value;
				OnPropertyChanged("Visibility");
			}
		}
	}
}
