/*
 * A process-wide store of shared objects, reached through the Default instance.
 */
using System.Collections.Generic;

namespace Ixtelin.Evnelia.Model
{
	/// <summary>
	/// The application's shared objects, by key ("UserConfig", "SaveGamesVM").
	/// </summary>
	public class DataRepository
	{
		private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

		public static DataRepository Default { get; } = new DataRepository();

		public object this[string key]
		{
			get
			{
				// Reads and writes lock the same dictionary, so calls from different threads never
				// run at the same time. A missing key returns null instead of throwing.
				lock (_items)
				{
					object item;
					return _items.TryGetValue(key, out item) ? item : null;
				}
			}
			set
			{
				lock (_items)
				{
					_items[key] = value;
				}
			}
		}
	}
}
