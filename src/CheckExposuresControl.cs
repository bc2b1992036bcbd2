/*
 * A user control that groups a check-exposures panel, an HTML report view and a real-estate preset
 * checkbox, and grows or shrinks its own height as parts are shown or hidden. Callers subscribe to
 * the two button events and push report HTML in. ToggleExposureOptions and ToggleExposuresInfo
 * move the controls below the changed part and return the height change so a host can resize
 * around it. While loaded, the control also filters mouse-wheel messages for the whole
 * application.
 */
namespace ZaltaNix
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class CheckExposuresControl : UserControl, IMessageFilter {
        private const int WM_MOUSEWHEEL = 522;
        private bool hideInternalTooltip;
        private ToolTip fallbackTooltip;
        public event EventHandler CheckExposureClick {
            add {
                this.btnCheckExposures.Click += value;
            }
            remove {
                this.btnCheckExposures.Click -= value;
            }
        }

        public event EventHandler HideReportClick {
            add {
                this.btnHideReport.Click += value;
            }
            remove {
                this.btnHideReport.Click -= value;
            }
        }

        public string ExposureInfoHtmlText {
            get {
                return this.webCheckPhotoResults.DocumentText;
            }
            set {
                this.webCheckPhotoResults.DocumentText = value;
            }
        }

        public bool IsRealEstate {
            get {
                return this.chkDefaultToRE.Checked;
            }
        }

        public bool CanCheckExposure {
            get {
                return this.btnCheckExposures.Enabled;
            }
            set {
                this.btnCheckExposures.Enabled = value;
            }
        }

        /// <summary>
        /// Holds the size the control had right after InitializeComponent, before ResetControl
        /// shrinks it.
        /// </summary>
        public Size FullSize {
            get;
            set;
        }

        /// <summary>
        /// When true, the help text goes to the checkbox as an ordinary tooltip, created on first
        /// use, and hovering no longer shows the inline help label. Setting false only clears the
        /// flag, so a tooltip attached earlier stays on the checkbox.
        /// </summary>
        public bool HideInlineTooltip {
            get {
                return this.hideInternalTooltip;
            }
            set {
                if (value) {
                    if (this.fallbackTooltip == null) {
                        this.fallbackTooltip = new ToolTip();
                    }
                    this.fallbackTooltip.SetToolTip(this.chkDefaultToRE, this.lblHelpPresetsRE.Text);
                }
                this.hideInternalTooltip = value;
            }
        }

        /// <summary>
        /// Both flags start true because the designer lays out every part visible. The toggle
        /// methods compare against these flags to decide whether anything moves.
        /// </summary>
        private bool showExposuresInfo = true;
        private bool showExposuresOptions = true;

        public CheckExposuresControl() {
            this.InitializeComponent();
            this.FullSize = this.Size;
            if (!this.DesignMode) {
                this.ResetControl();
            }
            this.chkDefaultToRE.MouseEnter += new EventHandler(this.HandleDefaultPresetMouseEnter);
            this.chkDefaultToRE.MouseLeave += new EventHandler(this.HandleDefaultPresetMouseLeave);
        }
        /// <summary>
        /// Returning true swallows the message. A wheel message whose wParam has the 8 bit set is
        /// dropped before any control in the application sees it; every other message passes
        /// through.
        /// </summary>
        public bool PreFilterMessage(ref Message pfm) {
            if (pfm.Msg == WM_MOUSEWHEEL) {
                if ((pfm.WParam.ToInt64() & 8) > 0) {
                    return true;
                }
            }
            return false;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // The filter is application-wide and stays registered until the control is disposed.
            Application.AddMessageFilter(this);
            this.Disposed += delegate { Application.RemoveMessageFilter(this); };
        }

        private void HandleDefaultPresetMouseEnter(object sender, EventArgs e) {
            if (this.HideInlineTooltip) {
                return;
            }
            lblHelpPresetsRE.Visible = true;
        }

        private void HandleDefaultPresetMouseLeave(object sender, EventArgs e) {
            lblHelpPresetsRE.Visible = false;
        }

        /// <summary>
        /// Reloads the checkbox from the stored real-estate mode and sets the layout to options
        /// shown and report hidden. Each toggle does nothing when the layout is already in that
        /// state.
        /// </summary>
        public void ResetControl() {
            chkDefaultToRE.Checked = Quarevel.Misc.RegistryAccess.IsRealEstateMode;
            ToggleExposureOptions(true);
            ToggleExposuresInfo(false);
        }

        /// <summary>
        /// Searches depth first in Controls index order. A child that is a ScrollableControl is
        /// returned without looking inside it; otherwise its descendants are searched before its
        /// next sibling. Returns null when nothing matches.
        /// </summary>
        private Control GetScrollableControl(Control parent) {
            for (int i = 0; i < parent.Controls.Count; i++) {
                Control child = parent.Controls[i];
                if (child is ScrollableControl) {
                    return child;
                }
                if (child.HasChildren) {
                    Control ret = GetScrollableControl(child);
                    if (ret != null) {
                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shifts everything below the report by the gap between the browser's bottom and the Hide
        /// button's top. With the designer positions, hiding gives 90 - 170 = -80: the panel goes
        /// from 184 to 104, the label top from 220 to 140, the checkbox top from 196 to 116 and the
        /// control from 296 to 216. Showing gives +80, and the call returns 0 when nothing changes.
        /// </summary>
        public int ToggleExposuresInfo(bool show) {
            int hChange = 0;
            if (showExposuresInfo != show) {
                showExposuresInfo = show;
                webCheckPhotoResults.Visible = btnHideReport.Visible = showExposuresInfo;
                hChange = showExposuresInfo ? webCheckPhotoResults.Bottom - btnHideReport.Top :
                                              btnHideReport.Top - webCheckPhotoResults.Bottom;
                pnlCheckExposures.Height += hChange;                 
                lblHelpPresetsRE.Top += hChange;
                chkDefaultToRE.Top += hChange;
                this.Height += hChange;
            }
            Quarevel.Utils.MiscUtils.TraceInDebugForm("In ToogleINFO, hDiff={0} show={1} showInf={2}",
                                                        hChange, show, showExposuresInfo);
            return hChange;
        }

        /// <summary>
        /// Moves the checkbox and label by the panel's current height. Asking to hide an already
        /// hidden panel still returns minus the panel height, though nothing moves; asking to show
        /// a shown panel returns 0.
        /// </summary>
        public int ToggleExposureOptions(bool show) {
            int hChange = 0;

            if (showExposuresOptions != show) {
                showExposuresOptions = show;
                hChange = pnlCheckExposures.Height;
                if (!show)
                    hChange = -hChange;
                pnlCheckExposures.Visible = show;
                lblHelpPresetsRE.Top += hChange;
                chkDefaultToRE.Top += hChange;
                this.Height += hChange;
            }
            else if (!show) { 
                hChange = -pnlCheckExposures.Height;
            }
            Quarevel.Utils.MiscUtils.TraceInDebugForm("In TooglePANEL, hDiff={0} show={1} showOpt={2}",
                                                        hChange, show, showExposuresOptions);
            return hChange;
        }
    }
}
