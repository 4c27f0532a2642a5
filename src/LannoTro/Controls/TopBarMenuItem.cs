/*
 * Plain data holder pairing an icon string, label text and command for one top-bar entry.
 */
using System.Windows.Input;

namespace LannoTro.Controls;

public class TopBarMenuItem
{
    public string Icon { get; set; }

    public ICommand Command { get; set; }

    /// <summary>
    /// Text starts empty, while Icon and Command stay null until assigned.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    public TopBarMenuItem()
    {
    }
}
