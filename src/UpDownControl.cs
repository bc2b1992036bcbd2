/*
 * A NumericUpDown whose width, once set through its own Size property, is held fixed outside the
 * designer whenever its bounds change.
 */
namespace ZaltaNix
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
    using Quarevel.Misc;

	public class UpDownControl : NumericUpDown
	{
		private Container components;
		private bool sizeSet;

		public UpDownControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hides rather than overrides Control.Size, so only assignments made through an
		/// UpDownControl reference set the lock.
		/// </summary>
		public new Size Size
		{
			get { return base.Size; }
			set
			{
				base.Size = value;
				sizeSet = true;
			}
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			if (!DesignMode && sizeSet)
				width = Width;
			base.SetBoundsCore(x, y, width, height, specified);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
	}
}
