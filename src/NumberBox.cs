using System;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// Integer text box that reverts any edit that does not parse or breaks the sign or range rules
    /// to the last valid value, except a number below a positive minimum, left for further digits.
    /// </summary>
    public class NumberBox : TouchAwareTextBox
    {

        private int min = Int32.MinValue;

        private int max = Int32.MaxValue;

        private int prevVal;

        private bool allowNegative;

        public bool AllowNegative
        {
            get
            {
                return allowNegative;
            }
            set
            {
                allowNegative = value;
            }
        }

        public int MinValue
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        /// <summary>
        /// Returns 0 for empty, non-numeric or out-of-int-range text rather than throwing.
        /// </summary>
        public int Value
        {
            get
            {
                try
                {
                    return Int32.Parse(this.Text);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
                return 0;
            }
            set
            {
                this.Text = value.ToString();
            }
        }

        public event EventHandler NumberChanged;

        private void FireNumberChangedEvent()
        {
            if (NumberChanged != null)
            {
                NumberChanged(this, new EventArgs());
            }
        }

        public NumberBox()
        {
        }

        public NumberBox(int val)
        {
            this.Text = val.ToString();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            try
            {
                int val = Int32.Parse(this.Text);

                bool validNumber = (AllowNegative || val >= 0);
                validNumber = validNumber && (val >= MinValue);
                validNumber = validNumber && (val <= MaxValue);

                if (validNumber)
                {
                    prevVal = val;
                    FireNumberChangedEvent();
                    return;
                }   
                // A number below a positive minimum is kept as typed, since further digits can
                // bring it into range; it is not taken as the value until they do.
                if (val >= 0 && val < MinValue)
                {
                    return;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            // Setting Text raises OnTextChanged again; prevVal is valid unless the range changed,
            // otherwise this recursion depends on prevVal passing the checks. prevVal starts at 0.
            this.Text = prevVal.ToString();
        }
    }
}
