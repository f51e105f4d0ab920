/*
 * Pairs a key object with a display title. CompareTo orders items by title using culture-sensitive
 * string comparison, and DataValue and Key both return the key.
 */
namespace Valnelix.Util
{
	public class PWItem: System.IComparable
	{
		private object _key;
		private string _title;

		public PWItem(object key, string title)
		{
			_key = key;
			_title = title;
		}

		public int CompareTo(object y)
		{
			return _title.CompareTo((y as PWItem)._title);
		}


		public object DataValue
		{
			get { return _key; }
		}
		
		public object Key { get { return _key; }}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}
	}
}
