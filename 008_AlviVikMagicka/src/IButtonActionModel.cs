/*
 * Declares two parameterless actions, LeftClick and RightClick, for implementers to handle.
 */
using MDX;

namespace AlviVik.Magicka
{
    public interface IButtonActionModel
    {
        void LeftClick();
        void RightClick();
    }
}
