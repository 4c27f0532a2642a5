/*
 * Immutable selectable entry that holds a byte identifier, display text and an initial selection
 * flag, all fixed at construction.
 */
namespace LannoTro.ViewModels
{
    public class PeriodOption
    {
        public PeriodOption(byte id, string text, bool isSelected)
        {
            Id = id;
            Text = text;
            IsSelected = isSelected;
        }

        public byte Id { get; }

        public string Text { get; }

        public bool IsSelected { get; }
    }
}
