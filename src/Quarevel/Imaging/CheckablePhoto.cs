namespace Quarevel.Imaging
{
    /// <summary>
    /// A photo of a list together with whether the user checked it.
    /// </summary>
    public class CheckablePhoto
    {
        public CheckablePhoto(PhotoImage photo, bool isChecked)
        {
            this.Photo = photo;
            this.Checked = isChecked;
        }

        public PhotoImage Photo { get; private set; }

        public bool Checked { get; private set; }
    }
}
