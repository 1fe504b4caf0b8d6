/*
 * Declares an untyped value model whose Value is read and written as Object.
 */
using System;

namespace AlviVik.Magicka
{
    public interface IValueModel
    {
        Object Value { get; set; }
    }
}
