using System.ComponentModel;
using LANNENIA.Services.Interfaces;

namespace LANNENIA.Services
{
	/// <summary>
	/// One row of a table grid: a value per column, the column ID being the column's position in
	/// TableDefinition.Columns.
	/// </summary>
	public class SpreadsheetRow : ISpreadsheetRow, INotifyPropertyChanged
	{
		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The grid binds cells as "[columnId]". Typed text that reads as a number (current culture)
		/// is kept as a float, so unit conversion reaches it; other text is kept as it is and a blank
		/// cell becomes null.
		/// </summary>
		public object this[int columnId]
		{
			get => GetValue(columnId);
			set
			{
				if (value is string text)
				{
					if (string.IsNullOrWhiteSpace(text))
						value = null;
					else if (float.TryParse(text, out var number))
						value = number;
				}
				SetValue(columnId, value);
			}
		}

		public object GetValue(int columnId)
		{
			return _values.TryGetValue(columnId, out var value) ? value : null;
		}

		public void SetValue(int columnId, object value)
		{
			_values[columnId] = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
		}
	}
}
