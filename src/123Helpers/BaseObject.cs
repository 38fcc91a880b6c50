using GalaSoft.MvvmLight;

namespace _123Helpers
{
	/// <summary>
	/// Base of the connection classes: change notification through RaisePropertyChanged("Name").
	/// </summary>
	public class BaseObject : ObservableObject
	{
	}
}
