using System;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;

namespace ZaltaNix.ToneMapping
{
    /// <summary>
    /// A section under a button: clicking the button expands the section to SizeOriginal or
    /// collapses it to the button's height, hiding the controls below it.
    /// </summary>
    public class DisclosureControl : RoundedPanel
    {
        private KButton btnExpand;
        private bool expanded;
        private Size sizeOriginal;
        private Padding buttonMargins = Padding.Empty;

        public event EventHandler ExpandedChanged;

        public DisclosureControl()
        {
            this.btnExpand = new KButton();
            this.btnExpand.ControlType = ECustomControlType.DisclosureButtonAdOptions;
            this.btnExpand.Height = 20;
            this.btnExpand.Click += new EventHandler(this.ExpandButtonClicked);
            this.Controls.Add(this.btnExpand);
            this.IsExpandable = true;
            this.UseBackgroundImage = true;
            this.LayoutButton();
        }

        public bool Expanded
        {
            get { return this.expanded; }
            set
            {
                if (this.expanded == value)
                    return;
                this.expanded = value;
                this.btnExpand.IsExpanded = value;
                this.Size = GetSize(value);
                if (ExpandedChanged != null)
                    ExpandedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When false, the button does not expand or collapse the section.
        /// </summary>
        public bool IsExpandable { get; set; }

        public string ButtonText
        {
            get { return this.btnExpand.Text; }
            set { this.btnExpand.Text = value; }
        }

        public Color ButtonForeColor
        {
            get { return this.btnExpand.ForeColor; }
            set { this.btnExpand.ForeColor = value; }
        }

        /// <summary>
        /// The size of the expanded section.
        /// </summary>
        public Size SizeOriginal
        {
            get { return this.sizeOriginal; }
            set
            {
                this.sizeOriginal = value;
                this.Size = GetSize(this.expanded);
            }
        }

        /// <summary>
        /// When false, the skinned background is not painted.
        /// </summary>
        public bool UseBackgroundImage { get; set; }

        /// <summary>
        /// An icon drawn IconLeftMargin pixels from the left of the button row when ShowIcon is
        /// true, while expanded only unless IconAlwaysVisible.
        /// </summary>
        public Image ImageIcon { get; set; }
        public bool ShowIcon { get; set; }
        public bool IconAlwaysVisible { get; set; }
        public int IconLeftMargin { get; set; }

        /// <summary>
        /// The space around the button, which spans the width of the section.
        /// </summary>
        public void SetExpandButtonMargins(Padding margins)
        {
            this.buttonMargins = margins;
            this.LayoutButton();
        }

        /// <summary>
        /// The expanded size is SizeOriginal; collapsed, only the button row shows.
        /// </summary>
        public Size GetSize(bool expanded)
        {
            if (expanded)
                return this.sizeOriginal;
            return new Size(this.sizeOriginal.Width, this.buttonMargins.Vertical + this.btnExpand.Height);
        }

        private void LayoutButton()
        {
            this.btnExpand.Location = new Point(this.buttonMargins.Left, this.buttonMargins.Top);
            this.btnExpand.Width = Math.Max(0, this.Width - this.buttonMargins.Horizontal);
        }

        private void ExpandButtonClicked(object sender, EventArgs e)
        {
            if (this.IsExpandable)
                this.Expanded = !this.Expanded;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.LayoutButton();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // RoundedPanel paints no skin for the Disabled type.
            ECustomControlType type = this.ControlType;
            if (!this.UseBackgroundImage)
                this.ControlType = ECustomControlType.Disabled;
            base.OnPaintBackground(pevent);
            this.ControlType = type;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.ShowIcon && this.ImageIcon != null && (this.expanded || this.IconAlwaysVisible))
                e.Graphics.DrawImage(this.ImageIcon, this.IconLeftMargin, this.btnExpand.Top + (this.btnExpand.Height - this.ImageIcon.Height) / 2);
        }
    }
}
