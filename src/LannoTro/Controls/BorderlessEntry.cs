/*
 * An Entry subclass that adds no members or behaviour of its own.
 */
using Microsoft.Maui.Controls;

namespace LannoTro.Controls;
public class BorderlessEntry : Entry
{
    public BorderlessEntry()
    {
    }
}
