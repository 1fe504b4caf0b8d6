/*
 * Holds one Visibility value for a WPF binding and raises PropertyChanged whenever it is set, so
 * bound controls show or hide with it.
 */
using System.Windows;

namespace CharTracker
{
	//This class is a data source for a visiblitity button
	public class ButtonVis : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged( string name )
		{
			if( null != PropertyChanged )
			{
				PropertyChanged( this,
								 new System.ComponentModel.PropertyChangedEventArgs( name ) );
			}
		}
		public ButtonVis( )
		{
		}
		private Visibility _vis;
		public Visibility Visibility {
			get { return _vis; }
			set
			{
				_vis = value;
				// Raised on every assignment, even when the new value equals the old one.
				OnPropertyChanged( "Visibility" );
			}
		}
	}
}
