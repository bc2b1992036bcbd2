/*
 * Names the two axes along which a scrollbar can run.
 */
namespace Quarevel.Misc
{
    public enum EScrollbarOrientation
    {
        Horizontal,
        Vertical
    }
}
