/*
 * Checks helpers from ZaltaNix.Utils. SchemeHelper colours and CSS rewriting follow the
 * UseLightUISkin registry value. PMControlUtils concealing a control closes the gap it leaves and
 * shrinks its containers, ThreadSafeAccess carries worker-thread changes onto the UI thread, and
 * PhotoUtils formats exposure values. Shared state such as that registry value and the thread
 * culture is restored in finally blocks.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix.Utils;

namespace ZaltaNix.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// A sample stylesheet with one background and three text colours. Each scheme rewrites all
        /// four and also adds a text colour to body.
        /// </summary>
        private const string Html = "body { background-color: #fff; } .a { color: #777; } .b { color: #555; } .c { color: #667; }";

        [Fact]
        public void SchemeHelper_ColoursAndHtmlFollowSkinSetting()
        {
            // The value SetRegistry returns is written back in finally, so the skin setting
            // outlives the test unchanged.
            object saved = TestForms.SetRegistry("UseLightUISkin", 1);
            try
            {
                Assert.Equal(QuarevelConstants.ColorForeDark, SchemeHelper.StandardForeColor);
                Assert.Equal(QuarevelConstants.ColorBackLight, SchemeHelper.StandardBackColor);
                Assert.Equal("body { background-color: #ececec; color: #282828; } .a { color: #808080; } .b { color: #505050; } .c { color: #505050; }",
                    SchemeHelper.GetHtmlModifiedCssForCurrentScheme(Html));

                // Unset means the dark skin, whose rewriting is the dark scheme's own.
                TestForms.SetRegistry("UseLightUISkin", null);
                Assert.Equal(QuarevelConstants.ColorForeLight, SchemeHelper.StandardForeColor);
                Assert.Equal(QuarevelConstants.ColorBackDarker, SchemeHelper.StandardBackColor);
                string dark = "body { background-color: #2d2d2d; color: #e6e6e6; } .a { color: #c8c8c8; } .b { color: #a0a0a0; } .c { color: #a0a0a0; }";
                Assert.Equal(dark, SchemeHelper.GetHtmlModifiedCssForCurrentScheme(Html));
                Assert.Equal(dark, SchemeHelper.GetHtmlModifiedCssForDarkScheme(Html));
                // A null stylesheet gives null rather than an error.
                Assert.Null(SchemeHelper.GetHtmlModifiedCssForCurrentScheme(null));
            }
            finally
            {
                TestForms.SetRegistry("UseLightUISkin", saved);
            }
        }

        [Fact]
        public void ConcealControlsByName_ClosesGapAndShrinksContainers_ShowingReopensIt()
        {
            Panel outer = new Panel { Bounds = new Rectangle(0, 0, 200, 200) };
            Panel inner = new Panel { Bounds = new Rectangle(0, 0, 200, 100) };
            Label a = new Label { Name = "a", Bounds = new Rectangle(0, 0, 100, 20) };
            Label below = new Label { Bounds = new Rectangle(0, 30, 100, 20) };
            Label aside = new Label { Bounds = new Rectangle(150, 0, 40, 20) };
            Label after = new Label { Bounds = new Rectangle(0, 120, 200, 20) };
            inner.Controls.AddRange(new Control[] { a, below, aside });
            outer.Controls.AddRange(new Control[] { inner, after });
            using (Form form = TestForms.Show(outer))
            {
                // Label a, 20 high at the top of inner, is concealed. Below moves up from 30 to
                // 10, and aside, beside a on the same row, stays at 0. Inner shrinks from 100 to
                // 80; in outer, the label after moves from 120 to 100 and outer itself goes from
                // 200 to 180.
                PMControlUtils.ConcealControlsByName(form, new[] { "a" });
                Application.DoEvents();
                Assert.False(a.Visible);
                Assert.Equal(10, below.Top);
                Assert.Equal(0, aside.Top);
                Assert.Equal(80, inner.Height);
                Assert.Equal(100, after.Top);
                Assert.Equal(180, outer.Height);

                // ConcealControl with true shows a again and reverses every move, back to 30, 100
                // and 120.
                PMControlUtils.ConcealControl(a, true);
                Application.DoEvents();
                Assert.True(a.Visible);
                Assert.Equal(30, below.Top);
                Assert.Equal(100, inner.Height);
                Assert.Equal(120, after.Top);
            }
        }

        [Fact]
        public void ConcealControl_Horizontal_ShiftsAndStretchesRightAnchoredSibling()
        {
            Panel panel = new Panel { Bounds = new Rectangle(0, 0, 200, 50) };
            Label hidden = new Label { Bounds = new Rectangle(0, 0, 50, 20) };
            Label right = new Label { Bounds = new Rectangle(60, 0, 50, 20), Anchor = AnchorStyles.Left | AnchorStyles.Right };
            panel.Controls.AddRange(new Control[] { hidden, right });
            using (Form form = TestForms.Show(panel))
            {
                // Concealing horizontally removes hidden's 50 pixels of width. Right moves from 60
                // to 10 and, being anchored on both sides, widens from 50 to 100, while the panel
                // keeps its width of 200.
                PMControlUtils.ConcealControl(hidden, false, false, false);
                Application.DoEvents();
                Assert.Equal(10, right.Left);
                Assert.Equal(100, right.Width);
                Assert.Equal(200, panel.Width);
            }
        }

        private class ThreadRecordingButton : Button
        {
            /// <summary>
            /// Thread id of the last Enabled change, compared with the UI thread's id.
            /// </summary>
            public int ChangeThread;

            protected override void OnEnabledChanged(EventArgs e)
            {
                this.ChangeThread = Thread.CurrentThread.ManagedThreadId;
                base.OnEnabledChanged(e);
            }
        }

        [Fact]
        public void ThreadSafeAccess_SetsControlFromWorkerThread()
        {
            ThreadRecordingButton button = new ThreadRecordingButton();
            using (Form form = TestForms.Show(button))
            {
                Exception error = null;
                // The worker calls the helpers from outside the UI thread, and any exception is
                // kept and asserted null on the test thread.
                Thread worker = new Thread(() =>
                {
                    try
                    {
                        ThreadSafeAccess.SafeSetControlVisibility(button, false);
                        ThreadSafeAccess.SafeSetControlEnability(button, false);
                        ThreadSafeAccess.InvokeRefresh(button);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                });
                worker.Start();
                DateTime end = DateTime.Now.AddSeconds(10);
                // The UI thread keeps pumping messages while it waits, so calls the helpers hand
                // over to it can run; the wait ends after ten seconds at most.
                while (worker.IsAlive && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                Assert.False(worker.IsAlive);
                Assert.Null(error);
                Assert.False(button.Visible);
                Assert.False(button.Enabled);
                // The Enabled change ran on the test thread, not on the worker.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, button.ChangeThread);
            }
        }

        /// <summary>
        /// Runs the formatter under the invariant culture so decimals use a point, and restores the
        /// previous culture even if the formatter throws.
        /// </summary>
        private static string[] Invariant(Func<float[], string[]> format, params float[] evs)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                return format(evs);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PhotoUtils_HumanReadableEVs()
        {
            // In the old format 1.45 becomes +1.5, 1.333 becomes +1.33 and 2.8 becomes +3.
            // Non-zero values always carry a sign, while zero shows a bare 0.
            Assert.Equal(new[] { "+1.5", "+1.33", "+3", "-1.5", "0" },
                Invariant(PhotoUtils.GetHumanReadableEVsOld, 1.45f, 1.333f, 2.8f, -1.5f, 0f));
            // The intermediate format writes whole stops and a fraction: 1.5 as +1 1/2, -1.5 as -1
            // 1/2, and 1.8 as +2.
            Assert.Equal(new[] { "+1 1/2", "-1 1/2", "+2", "0" },
                Invariant(PhotoUtils.GetHumanReadableEVsIntermediate, 1.5f, -1.5f, 1.8f, 0f));
        }

        [Fact]
        public void PhotoUtils_IntermediateKeepsMinusOfFractionBelowOneStop()
        {
            // Below one stop there is no whole part, yet -0.5 must still start with a minus and
            // end in 1/2.
            string[] texts = Invariant(PhotoUtils.GetHumanReadableEVsIntermediate, 0.5f, -0.5f);
            Assert.StartsWith("+", texts[0]);
            Assert.StartsWith("-", texts[1]);
            Assert.EndsWith("1/2", texts[1]);
        }
    }
}
