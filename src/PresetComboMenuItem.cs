/*
 * Models one preset entry in a menu by adding preset data to a ToolStripMenuItem: a builtin flag,
 * file name and path, category, a processing method number and optional XmpSettings. Clone builds
 * a new item from the parameterless constructor. It copies the preset data, event handlers,
 * appearance properties and nested preset submenus, giving an item that can go into a different
 * menu from the original.
 */
using System;
using System.Windows.Forms;

using Quarevel.Imaging.Processing.Settings;

namespace ZaltaNix
{
    public class PresetComboMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Backing fields for IsBuiltin and FileName; the three-argument constructor sets them
        /// directly, and Clone copies them through the properties.
        /// </summary>
        private bool isBuiltin;
        private string fileName;

        public bool IsBuiltin
        {
            get { return this.isBuiltin; }
            set { this.isBuiltin = value; }
        }

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        /// <summary>
        /// Stored as a plain int and copied unchanged by Clone; this class sets no range on it.
        /// </summary>
        public int ProcessingMethod { get; set; }

        public XmpSettings Settings { get; set; }

        public string Category { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Returns the menu text, so any list that shows items through ToString displays the same
        /// label as the menu.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }

        public PresetComboMenuItem()
            : base()
        { }

        public PresetComboMenuItem(string txt, bool isBuiltin, string fileName)
            : base(txt)
        {
            this.isBuiltin = isBuiltin;
            this.fileName = fileName;
        }

        /// <summary>
        /// The item is marked not builtin and its file name is taken from the text, e.g. new
        /// PresetComboMenuItem("Warm") gets FileName "Warm".
        /// </summary>
        public PresetComboMenuItem(string txt)
            : this(txt, false, txt)
        { }

        /// <summary>
        /// Preset data is copied first, then appearance and behaviour properties, then the child
        /// items.
        /// </summary>
        public PresetComboMenuItem Clone()
        {
            PresetComboMenuItem item = new PresetComboMenuItem();
            // Handlers registered on this item, such as Click, are added to the copy's handler
            // list, so the copy responds to the same events.
            item.Events.AddHandlers(this.Events);
            item.FilePath = this.FilePath;
            item.FileName = this.FileName;
            item.IsBuiltin = this.IsBuiltin;
            item.Category = this.Category;
            item.ProcessingMethod = this.ProcessingMethod;
            // Settings is copied through its own Clone, so changing one item's settings does not
            // change the other; when it is null the copy also keeps null.
            if (this.Settings != null)
                item.Settings = (XmpSettings)this.Settings.Clone();

            item.AccessibleName = this.AccessibleName;
            item.AccessibleRole = this.AccessibleRole;
            item.Alignment = this.Alignment;
            item.AllowDrop = this.AllowDrop;
            item.Anchor = this.Anchor;
            item.AutoSize = this.AutoSize;
            item.AutoToolTip = this.AutoToolTip;
            item.BackColor = this.BackColor;
            item.BackgroundImage = this.BackgroundImage;
            item.BackgroundImageLayout = this.BackgroundImageLayout;
            item.Checked = this.Checked;
            item.CheckOnClick = this.CheckOnClick;
            item.CheckState = this.CheckState;
            item.DisplayStyle = this.DisplayStyle;
            item.Dock = this.Dock;
            item.DoubleClickEnabled = this.DoubleClickEnabled;
            item.Enabled = this.Enabled;
            item.Font = this.Font;
            item.ForeColor = this.ForeColor;
            item.Image = this.Image;
            item.ImageAlign = this.ImageAlign;
            item.ImageScaling = this.ImageScaling;
            item.ImageTransparentColor = this.ImageTransparentColor;
            item.Margin = this.Margin;
            item.MergeAction = this.MergeAction;
            item.MergeIndex = this.MergeIndex;
            item.Name = this.Name;
            item.Overflow = this.Overflow;
            item.Padding = this.Padding;
            item.RightToLeft = this.RightToLeft;
            item.ShortcutKeys = this.ShortcutKeys;
            item.ShowShortcutKeys = this.ShowShortcutKeys;
            item.Tag = this.Tag;
            item.Text = this.Text;
            // Each ampersand is doubled, so "R&D" becomes "R&&D", which WinForms shows as a
            // literal "&" instead of an underlined mnemonic; this replaces the text set on the
            // line above.
            item.Text = this.Text.Replace(@"&", @"&&");
            item.TextAlign = this.TextAlign;
            item.TextDirection = this.TextDirection;
            item.TextImageRelation = this.TextImageRelation;
            item.ToolTipText = this.ToolTipText;
            item.Available = this.Available;

            // Size is copied only when AutoSize is off; an auto-sized item computes its own.
            if (!this.AutoSize)
                item.Size = this.Size;

            // Preset entries are cloned recursively, so a whole submenu tree is copied; a
            // separator gets a new separator, and any other item type is left out.
            if (this.DropDownItems.Count > 0)
                foreach (ToolStripItem mi in this.DropDownItems)
                    if (mi is PresetComboMenuItem)
                        item.DropDownItems.Add(((PresetComboMenuItem)mi).Clone());
                    else if (mi is ToolStripSeparator)
                        item.DropDownItems.Add(new ToolStripSeparator());

            // The returned item has no owner until the caller adds it to a menu or drop-down.
            return item;
        }
    }
}
