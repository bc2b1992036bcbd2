using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
	/// <summary>
	/// Grid column that paints each row's thumbnail bitmap scaled to the thumbnail side and centred in its
	/// cell; rows are at least the thumbnail side plus the spacing high.
	/// </summary>
	public class DataGridViewPreviewImageColumn : DataGridViewImageColumn
	{
		private int thumbSide;
		private int spacing;

		public DataGridViewPreviewImageColumn(int thumbSide, int spacing)
		{
			this.thumbSide = thumbSide;
			this.spacing = spacing;
			this.CellTemplate = new PreviewImageCell();
		}

		/// <summary>
		/// Centres the thumbnail in the row's height instead of placing it half the spacing below the top.
		/// </summary>
		public bool CenterVertically { get; set; }

		public int MinimumHeight
		{
			get { return thumbSide + spacing; }
		}

		private Rectangle GetImageBounds(Rectangle cellBounds, Size imageSize)
		{
			float scale = System.Math.Min((float) thumbSide / imageSize.Height, (float) cellBounds.Width / imageSize.Width);
			Size size = new Size((int) (imageSize.Width * scale), (int) (imageSize.Height * scale));
			int top = this.CenterVertically ? (cellBounds.Height - size.Height) / 2 : spacing / 2;
			return new Rectangle(new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + top), size);
		}

		private class PreviewImageCell : DataGridViewImageCell
		{
			/// <summary>
			/// The thumbnail itself, or null for a row without one.
			/// </summary>
			protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
				TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
			{
				return value as Image;
			}

			protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
				DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
				DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
			{
				base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
					cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

				Image image = value as Image;
				if (image != null && (paintParts & DataGridViewPaintParts.ContentForeground) != 0)
				{
					graphics.DrawImage(image, ((DataGridViewPreviewImageColumn) this.OwningColumn).GetImageBounds(cellBounds, image.Size));
				}
			}
		}
	}
}
