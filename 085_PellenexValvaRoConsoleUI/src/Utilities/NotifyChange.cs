namespace Pellenex.ValvaRo.ConsoleUI.Utilities
{
	using System.ComponentModel;

	// Summary:
	//     Notifies clients that a property value has changed.
	public class NotifyChange : INotifyPropertyChanged
	{
		// Summary:
		//     Occurs when a property value changes.
		public event PropertyChangedEventHandler PropertyChanged;
		// Summary:
		//     Notifies clients that a property  changed .
		//
		// Parameters:
		//   propertyName:
		//     Name of the property.
		public void OnPropertyChanged ( string propertyName )
		{
			// Copy the delegate first so a handler removed between the null check and the call
			// cannot leave a null to invoke.
			PropertyChangedEventHandler propertyChanged = PropertyChanged;

			if ( propertyChanged != null )
			{
				propertyChanged ( this, new PropertyChangedEventArgs ( propertyName ) );
			}
		}
	}
}
