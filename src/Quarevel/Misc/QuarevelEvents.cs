namespace Quarevel.Misc
{
    /// <summary>
    /// Event handler types shared by the controls.
    /// </summary>
    public static class QuarevelEvents
    {
        public delegate void ControlScaledHandler(object sender, ControlScaledEventArgs e);
    }
}
