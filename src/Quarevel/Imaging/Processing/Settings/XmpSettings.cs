using System;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// Processing settings that can be kept with an image; the base of every settings class.
    /// </summary>
    public class XmpSettings : ICloneable
    {
        /// <summary>
        /// The values a settings object is created with: Default gives the method's defaults.
        /// </summary>
        public enum ESettingsType
        {
            Default = 0
        }

        /// <summary>
        /// A copy of these settings, which can be changed without changing them.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
