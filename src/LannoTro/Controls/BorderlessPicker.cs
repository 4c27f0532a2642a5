/*
 * Empty subclass of the MAUI Picker that adds no members.
 */
namespace LannoTro.Controls;

public class BorderlessPicker : Microsoft.Maui.Controls.Picker
{
}
