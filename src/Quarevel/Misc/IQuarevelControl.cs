namespace Quarevel.Misc
{
    /// <summary>
    /// A skinned control: it draws with the skin of its ColorScheme and can drop its cached skin images.
    /// </summary>
    public interface IQuarevelControl
    {
        ECustomControlColorScheme ColorScheme { get; set; }

        void CleanupSkinImages();
    }
}
