/*
 * Hides or shows WinForms controls and moves their siblings so the layout closes or opens the gap.
 * ConcealControl turns a change in visibility into a signed pixel amount and passes it to
 * MoveControls, which shifts overlapping siblings below or to the right and, when asked, resizes
 * the parent through ResizeControl. ResizeControl calls MoveControls again for that parent, so the
 * change climbs the container chain until a control without a parent is reached.
 * ConcealControlsByName hides named controls anywhere in a tree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix.Utils
{
    public class PMControlUtils
    {
        /// <summary>
		/// Move the controls that share the specified control's container
		/// </summary>
		private static void MoveControls(Control ctrl, int moveAmount, bool vertical, bool changeSize)
		{
			if (moveAmount != 0)
			{
				foreach (Control c in ctrl.Parent.Controls)
				{
					if (c != ctrl)
					{
						// Vertical moves touch only siblings whose top is at or below this
						// control's top.
						if (vertical && c.Top>= ctrl.Top)
						{
							// A sibling moves only if its left or right edge falls within this
							// control's span; with this control spanning 10..110, a sibling at
							// 50..200 moves but one at 0..200 does not.
							if (((c.Left >= ctrl.Left) && (c.Left <= ctrl.Right)) || ((c.Right >= ctrl.Left) && (c.Right <= ctrl.Right)))
							{
								if (c.Dock != DockStyle.Bottom)
								{
									c.Top += moveAmount;

									// A bottom-anchored sibling shrinks by the amount it moved
									// down, so its bottom edge stays put; moving by -30 raises its
									// top and adds 30 to its height.
									if ((c.Anchor & AnchorStyles.Bottom) != 0)
									{
										c.Height -= moveAmount;
									}
								}
							}
						}

						if (!vertical && (c.Left > ctrl.Left))
						{
							if (((c.Top >= ctrl.Top) && (c.Top <= ctrl.Bottom)) || (c.Bottom >= ctrl.Top) && (c.Bottom <= ctrl.Bottom))
							{
								if (c.Dock != DockStyle.Right)
								{
									c.Left += moveAmount;

									if ((c.Anchor & AnchorStyles.Right) != 0)
									{
										c.Width -= moveAmount;
									}
								}
							}
						}
					}
				}

				if (changeSize)
				{
					// The parent changes only along the moved axis, and by the same amount.
					ResizeControl(ctrl.Parent, new Size(ctrl.Parent.Width + (!vertical ? moveAmount : 0), ctrl.Parent.Height + (vertical ? moveAmount : 0)), changeSize);
				}
			}
		}

		/// <summary>
		/// Resize a control and move the controls in its container so everything stays into place
		/// </summary>
		private static void ResizeControl(Control ctrl, Size newSize, bool changeSize, Control ctrlParentToResize)
		{
			if (ctrl == ctrlParentToResize)
			{
				ctrlParentToResize.Size = newSize;
				return;
			}

			if ((ctrl != null) && (ctrl.Parent != null))
			{
				int newWidth, newHeight;

				newWidth = ctrl.Size.Width;
				newHeight = ctrl.Size.Height;

				if (ctrl.Dock != DockStyle.Bottom) newHeight = newSize.Height;
				if (ctrl.Dock != DockStyle.Right) newWidth = newSize.Width;

				// Both deltas are read before the size is set below, so the siblings move by the
				// actual change.
				if (ctrl.Size.Width != newSize.Width)
				{
					MoveControls(ctrl, newSize.Width - ctrl.Size.Width, false, changeSize);
				}

				if (ctrl.Size.Height != newSize.Height)
				{
					MoveControls(ctrl, newSize.Height - ctrl.Size.Height, true, changeSize);
				}

				ctrl.Size = new Size(newWidth, newHeight);
			}
		}

		private static void ResizeControl(Control ctrl, Size newSize, bool changeSize)
		{
			ResizeControl(ctrl, newSize, changeSize, null);
		}

		/// <summary>
		/// Conceal or show a control and move the containing controls that have the same container so everything stays into place
		/// </summary>
		public static void ConcealControl(Control ctrl, bool show, bool vertical, bool changeSize)
        {
			if ((ctrl != null) && (ctrl.Parent != null))
			{
				// Positive when showing a hidden control, negative when hiding a visible one, and
				// zero when it is already in that state; hiding a visible 25-px tall control
				// vertically gives -25.
				int moveAmount = (vertical ? ctrl.Height : ctrl.Width) * ((show && !ctrl.Visible) ? 1 : (!show && ctrl.Visible) ? -1 : 0);

				ctrl.Visible = show;

				if (moveAmount != 0)
				{
					MoveControls(ctrl, moveAmount, vertical, changeSize);
				}
			}
        }

		public static void ConcealControl(Control ctrl, bool show, bool vertical)
		{
			ConcealControl(ctrl, show, vertical, true);
		}

		public static void ConcealControl(Control ctrl, bool show)
		{
			ConcealControl(ctrl, show, true);
		}

        /// <summary>
        /// Conceal controls based on their name
        /// </summary>
        public static void ConcealControlsByName(Control parentControl, string[] ctrlNamesToConceal)
        {
            if (parentControl.HasChildren)
            {
                foreach (Control childCtrl in parentControl.Controls)
                {
                    ConcealControlsByName(childCtrl, ctrlNamesToConceal);
                }
            }

            // Children are handled before the control itself, and a matching control is hidden
            // vertically with parent resizing, through the default overloads.
            if (Array.IndexOf(ctrlNamesToConceal, parentControl.Name) >= 0) PMControlUtils.ConcealControl(parentControl, false);
        }
    }
}
