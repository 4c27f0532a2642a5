/*
 * Card entry for one plan level. Title, extra text, price text, accent colour and current-plan
 * flag are fixed at construction, and only the selection state can change afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;

namespace LannoTro.ViewModels
{
    public partial class PlanCardItem : ObservableObject
    {
        /// <summary>
        /// The generated IsSelected property raises change notifications, so bound views can toggle
        /// the card's selection after it is created.
        /// </summary>
        [ObservableProperty]
        private bool isSelected;

        public PlanCardItem(byte level, string title, string freeExtraText, string priceText, Color accentColor, bool isCurrent)
        {
            Level = level;
            Title = title;
            FreeExtraText = freeExtraText;
            PriceText = priceText;
            AccentColor = accentColor;
            IsCurrent = isCurrent;
        }

        public byte Level { get; }

        public string Title { get; }

        public string FreeExtraText { get; }

        public string PriceText { get; }

        public Color AccentColor { get; }

        public bool IsCurrent { get; }
    }
}
