namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// A collection known by its path.
	/// </summary>
	public class CollectionItem : BindableObject
	{
		private string path = string.Empty;

		public string Path
		{
			get { return this.path; }
			set
			{
				this.path = value ?? string.Empty;
				this.RaisePropertyChanged("Path");
				this.RaisePropertyChanged("Collection");
			}
		}
	}
}
