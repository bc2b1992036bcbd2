using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZaltaNix
{
	/// <summary>
	/// Grid column whose cells hold EVField values, shown as EVField formats them; a typed number becomes
	/// the cell's EVField.
	/// </summary>
	public class DataGridViewEVFieldColumn : DataGridViewTextBoxColumn
	{
		public DataGridViewEVFieldColumn()
		{
			this.CellTemplate = new EVFieldCell();
		}

		private class EVFieldCell : DataGridViewTextBoxCell
		{
			public override Type ValueType
			{
				get { return typeof(EVField); }
			}

			public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
				TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
			{
				return new EVField(float.Parse(formattedValue.ToString()));
			}
		}
	}
}
