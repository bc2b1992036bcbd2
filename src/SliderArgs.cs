using System;

namespace ZaltaNix
{
    /// <summary>
    /// Event data of the slider controls: the slider value the event reports.
    /// </summary>
    public class SliderArgs : EventArgs
    {
        public SliderArgs(float value)
        {
            this.Value = value;
        }

        public float Value { get; private set; }
    }
}
