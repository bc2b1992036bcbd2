using System;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balance chosen for one exposure: the photo, its EV, the balance and the
    /// temperature that goes with it (zero or below when the balance has none).
    /// </summary>
    public class WhiteBalanceInfo
    {
        public WhiteBalanceInfo(PhotoImage photo, float ev)
        {
            this.Photo = photo;
            this.EV = ev;
            this.WhiteBalance = EWhiteBalance.EWBTemperature;
        }

        public PhotoImage Photo { get; private set; }

        public float EV { get; private set; }

        public EWhiteBalance WhiteBalance { get; set; }

        public int Temperature { get; set; }

        /// <summary>
        /// The grid row: EV, name of the balance, temperature (blank when it has none).
        /// </summary>
        public object[] GetAsDataRow()
        {
            int index = Array.IndexOf(WhiteBalanceHelper.WhiteBalanceValues, this.WhiteBalance);
            return new object[] {
                this.EV.ToString("+0.00;-0.00;0.00"),
                index >= 0 ? WhiteBalanceHelper.WhiteBalanceTexts[index] : this.WhiteBalance.ToString(),
                this.Temperature > 0 ? this.Temperature.ToString() : string.Empty };
        }
    }
}
