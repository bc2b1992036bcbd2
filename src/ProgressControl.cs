/*
 * Shows progress reported through a ProgressNotifier that the control creates and owns. The
 * constructor subscribes to the notifier's start, stop and progress events. Each progress callback
 * updates the label and the bar, and forwards the same numbers to GlobalProgressNotifier. Progress
 * calls from other threads are moved onto the UI thread with Invoke. The stop notification raises
 * ProgressDone, and the stop button raises StopButtonClicked. Height grows and shrinks as the
 * button, the bar or wrapped label text appear or disappear, and OnSizeChanged keeps the button
 * below the bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Quarevel.Imaging;
using Quarevel.Utils;
using System.Windows.Forms;
using Quarevel.Misc;

namespace ZaltaNix
{
	public class ProgressControl : UserControl
	{
		private System.Windows.Forms.ProgressBar jauge;
		private System.Windows.Forms.Label lblDetails;
		private ZaltaNix.KButton btnStop;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Remembers the last value set, so the Height change happens only on a real transition;
        /// the getter reads btnStop.Visible instead.
        /// </summary>
        private bool allowCancel = true;

		private Quarevel.Imaging.ProgressNotifier notifier;
        public ProgressNotifier Notifier { get { return notifier; } }

        public bool AllowCancel
        {
            get { return btnStop.Visible; }
            set
            {
                // Example: with a 30-pixel button, going from true to false gives delta -30, and
                // the control and its parent form each shrink by 30. Setting the same value twice
                // gives delta 0.
                int delta = 0;
                if (value == true && allowCancel == false) {
                    delta = btnStop.Height;
                } else if (value == false && allowCancel == true) {
                    delta = -btnStop.Height;
                }
                allowCancel = value;
                btnStop.Visible = value;
                Height += delta;
                // ParentForm is null while the control is not placed on a form, so then only the
                // control itself is resized.
                if (ParentForm != null) {
                    ParentForm.Height += delta;
                }
            }
        }
        /// <summary>
        /// When true, NotifierProgress returns before doing anything, so the label, the bar and the
        /// global notifier all stay as they were.
        /// </summary>
        private bool notifDisable = false;
        public bool DisableNotification
        {
            get { return notifDisable; }
            set { notifDisable = value; }
        }
        public event EventHandler StopButtonClicked;

        public event MethodInvoker ProgressDone;

        public ProgressControl()
        {
            InitializeComponent();
            // Only the minimum is fixed here; Maximum and Value are set on every progress call.
            jauge.Minimum = 0;
            notifier = new Quarevel.Imaging.ProgressNotifier();
			notifier.NotifyStartProgress += new Quarevel.Imaging.ProgressNotifier.StartStopHandler(NotifierStartProgress);
			notifier.NotifyStopProgress += new Quarevel.Imaging.ProgressNotifier.StartStopHandler(NotifierStopProgress);
			notifier.NotifyProgress += new Quarevel.Imaging.ProgressNotifier.SetProgressHandler(NotifierProgress);

            lblDetails.TextChanged += new EventHandler(LabelTextChanged);
            // Stores the designer's gap between the bar's bottom and the button's top, which
            // OnSizeChanged reuses. It must run after InitializeComponent, which creates and
            // places both controls.
            bottomMargin = btnStop.Top - jauge.Bottom;
        }

        private bool showBar = true;
        /// <summary>
        /// Guarded like AllowCancel, so setting the same value twice changes Height only once.
        /// </summary>
        public bool ShowBar
        {
            get { return jauge.Visible; }
            set {
                jauge.Visible = value;
                if (value != showBar) {
                    // Example: hiding a 20-pixel bar lowers Height by 20, and showing it again
                    // adds the 20 back.
                    Height = Height + jauge.Height * (value ? +1 : -1);
                }
                showBar = value;
            }
        }

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}
		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne pas modifier
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressControl));
			this.jauge = new System.Windows.Forms.ProgressBar();
			this.lblDetails = new System.Windows.Forms.Label();
			this.btnStop = new ZaltaNix.KButton();
			this.SuspendLayout();
			// 
			// jauge
			// 
			resources.ApplyResources(this.jauge, "jauge");
            this.jauge.Name = "jauge";
			this.jauge.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// lblDetails
			// 
			resources.ApplyResources(this.lblDetails, "lblDetails");
            this.lblDetails.Name = "lblDetails";
			// 
			// btnStop
			// 
            this.btnStop.ControlType = Quarevel.Misc.ECustomControlType.Normal;
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Icon = null;
            this.btnStop.IsPushButton = false;
            this.btnStop.IsSelectePushButton = true;
			this.btnStop.Name = "btnStop";
			this.btnStop.Click += new System.EventHandler(this.ButtonStopClick);
			// 
			// ProgressControl
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.lblDetails);
			this.Controls.Add(this.jauge);
            this.Name = "ProgressControl";
            resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#endregion

		private void ButtonStopClick(object sender, System.EventArgs e)
		{
			if (this.StopButtonClicked != null)
			{
				// call attached delegate
				(this.StopButtonClicked)(sender, e);
			}
		}

		private void NotifierStartProgress()
		{
		}

		private void NotifierStopProgress()
		{
            // Raised on whatever thread the notifier signals stop from; unlike progress, this call
            // is not marshalled with Invoke.
            if (ProgressDone != null) {
                ProgressDone();
            }
		}

		private void NotifierProgress(string text, int progress, int total)
		{
            // Checked before the thread test, so disabled updates never cross to the UI thread.
            if (notifDisable) {
                return;
            }

            // Invoke blocks the caller until the UI thread has run this same method, where
            // InvokeRequired is false.
            if (InvokeRequired) {
                Invoke(new Quarevel.Imaging.ProgressNotifier.SetProgressHandler(NotifierProgress), new object[] { text, progress, total });
                return;
            }

            //update text
            lblDetails.Text = text;
            // Maximum is set before Value because ProgressBar throws ArgumentOutOfRangeException
            // for a Value outside Minimum..Maximum. A progress below 0 or above total still
            // throws.
            jauge.Maximum = total;
            jauge.Value = progress;
            GlobalProgressNotifier.Instance.SetTaskProgress(this, progress, total);
		}

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // When the bar is hidden, its height is subtracted so the button moves up into the
            // freed space. Example: bar bottom 40, margin 8, bar height 20 and hidden gives a
            // button top of 28.
            btnStop.Top = jauge.Bottom + bottomMargin - (jauge.Visible ? 0 : jauge.Height);
        }

        #region resize code
        int bottomMargin = 0;

        private void LabelTextChanged(object sender, EventArgs e)
        {
            // Estimates the wrapped height as a line count times one line's height. The line count
            // is the single-line preferred width divided by the control width, rounded up.
            // Example: preferred width 450, Width 200 and line height 15 give ceil(2.25) = 3
            // lines, so 45 pixels.
            int perfH = (int)(Math.Ceiling(lblDetails.PreferredWidth / (float)Width) * lblDetails.PreferredHeight);
            int deltaY = perfH - lblDetails.Height;
            if (deltaY != 0) {
                lblDetails.Height = perfH;
                Height += deltaY;
                // The bar is pushed down only when the label would overlap it; it is not moved
                // back up when the label shrinks.
                if (jauge.Top < lblDetails.Bottom) {
                    jauge.Top = lblDetails.Bottom;
                }
            }
        }
        #endregion
    }
}
