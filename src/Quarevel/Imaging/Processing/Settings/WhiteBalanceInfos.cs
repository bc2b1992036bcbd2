using System;
using System.Collections.Generic;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The white balance of each exposure of a bracket, built from the photos and their EVs:
    /// below 0 EV a photo is dark, at 0 EV medium, above it bright.
    /// </summary>
    public class WhiteBalanceInfos
    {
        private readonly List<WhiteBalanceInfo> infos = new List<WhiteBalanceInfo>();

        public WhiteBalanceInfos(PhotoImage[] photos, float[] evs)
        {
            for (int i = 0; i < photos.Length; i++) {
                this.infos.Add(new WhiteBalanceInfo(photos[i], evs[i]));
            }
        }

        public int Count
        {
            get { return this.infos.Count; }
        }

        public WhiteBalanceInfo this[int index]
        {
            get { return this.infos[index]; }
        }

        /// <summary>
        /// Sets the balance and temperature on the darks, the medium and the brights, as asked.
        /// </summary>
        public void ApplyWhiteBalance(EWhiteBalance wb, int temperature, bool darks, bool medium, bool brights)
        {
            foreach (WhiteBalanceInfo info in this.infos) {
                bool isMedium = Math.Abs(info.EV) < 0.001f;
                if ((isMedium && medium) || (!isMedium && info.EV < 0 && darks) || (!isMedium && info.EV > 0 && brights)) {
                    info.WhiteBalance = wb;
                    info.Temperature = temperature;
                }
            }
        }
    }
}
