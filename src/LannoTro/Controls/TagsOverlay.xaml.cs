/*
 * A modal overlay that shows either a spinner or an editor for one file's user tags. Users add
 * tags by typing text, which is split into words, and remove them by tapping chips; the content
 * object saves the result. ShowLoading, ShowContent and Hide each call Reset first, so chips,
 * entry text and the working list from an earlier file never carry over. The working list starts
 * as a copy of the content's tags, and Save is enabled only while the two differ, ignoring case
 * and order. A successful save hides the overlay; a failed one leaves the edits in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using LannoTro.Models;
using LannoTro.Services;

namespace LannoTro.Controls;

public partial class TagsOverlay : ContentView
{
    private TagsEditorContent? _content;

    private static readonly char[] WordSeparators = [' ', '-', '_', '|', '\\', '!', '"', '£', '$', '%', '&', '/', '(', ')', '=', '?', '^', '[', ']', '{', '}', '@', '#', ';', ':', ',', '.'];

    /// <summary>
    /// Working copy of the tags being edited, compared against _content.UserTags to decide whether
    /// Save is enabled.
    /// </summary>
    private readonly List<string> _currentUserTags = [];

    public TagsOverlay()
    {
        InitializeComponent();

        NoUserTagsLabel.Text = LocalizationResourceManager.Instance["UI_TagsNoneText"];
        NewTagEntry.Placeholder = LocalizationResourceManager.Instance["UI_TagsAddPlaceholderText"];
        CancelButton.Text = LocalizationResourceManager.Instance["UI_CancelText"];
        SaveButton.Text = LocalizationResourceManager.Instance["UI_SaveText"];
    }

    public void ShowLoading()
    {
        Reset();
        LoadingIndicator.IsRunning = true;
        LoadingIndicator.IsVisible = true;
        IsVisible = true;
    }

    public void ShowContent(TagsEditorContent content)
    {
        Reset();
        _content = content;
        // Elements are copied into the separate working list, so adding or removing chips never
        // changes content.UserTags, which stays the baseline for change detection.
        _currentUserTags.AddRange(content.UserTags);
        FileNameLabel.Text = content.FileName;
        RefreshUserTagsLayout();
        ContentBorder.IsVisible = true;
        IsVisible = true;
    }

    public void Hide()
    {
        Reset();
        IsVisible = false;
    }

    private void Reset()
    {
        LoadingIndicator.IsRunning = false;
        LoadingIndicator.IsVisible = false;
        ContentBorder.IsVisible = false;
        UserTagsLayout.Children.Clear();
        NewTagEntry.Text = string.Empty;
        _content = null;
        _currentUserTags.Clear();
        // Because _content was just set to null, this always disables Save here; ShowContent
        // re-enables it later through RefreshUserTagsLayout only if edits differ.
        UpdateSaveEnabled();
    }

    private void RefreshUserTagsLayout()
    {
        UserTagsLayout.Children.Clear();
        BuildChips(UserTagsLayout, _currentUserTags, removable: true);
        NoUserTagsLabel.IsVisible = _currentUserTags.Count == 0;
        UpdateSaveEnabled();
    }

    private void BuildChips(FlexLayout target, IReadOnlyList<string> words, bool removable)
    {
        foreach (string word in words)
        {
            Label label = new Label
            {
                Text = removable ? $"{word}  ×" : word,
                FontSize = 13,
                TextColor = Colors.White,
                InputTransparent = true,
                Padding = new Thickness(10, 4)
            };

            Border chip = new Border
            {
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = 12 },
                BackgroundColor = removable ? Color.FromArgb("#3A3A40") : Color.FromArgb("#2A2A2E"),
                Opacity = removable ? 1.0 : 0.75,
                Margin = new Thickness(0, 0, 6, 6),
                Content = label
            };

            if (removable)
            {
                TapGestureRecognizer tap = new TapGestureRecognizer();
                // The handler captures this chip's word, and removal matches ignoring case, so
                // tapping "Red" also drops any "red".
                tap.Tapped += (_, _) => RemoveUserTag(word);
                chip.GestureRecognizers.Add(tap);
            }

            target.Children.Add(chip);
        }
    }

    private void RemoveUserTag(string word)
    {
        _currentUserTags.RemoveAll(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase));
        RefreshUserTagsLayout();
    }

    private void OnAddTagRequested(object? sender, EventArgs e)
    {
        string? input = NewTagEntry.Text;
        // The entry is cleared before validation, so blank input, or input typed while no content
        // is loaded, is discarded as well.
        NewTagEntry.Text = string.Empty;

        if (string.IsNullOrWhiteSpace(input) || _content == null)
        {
            return;
        }

        // For example, "Red, blue-sky  red" splits into "Red", "blue", "sky", "red"; the loop
        // below skips the final "red" as a case-insensitive duplicate of "Red".
        string[] words = input.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        bool changed = false;

        foreach (string candidate in words)
        {
            if (_currentUserTags.Any(w => string.Equals(w, candidate, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            _currentUserTags.Add(candidate);
            changed = true;
        }

        if (changed)
        {
            RefreshUserTagsLayout();
        }
    }

    private void UpdateSaveEnabled()
    {
        if (_content == null)
        {
            SaveButton.IsEnabled = false;
            return;
        }

        // Both lists are sorted case-insensitively, then compared element by element. For example,
        // current ["b", "A"] against original ["a", "B"] sorts to [A, b] and [a, B], which are
        // equal, so Save stays disabled.
        bool hasChanges = !_currentUserTags.OrderBy(w => w, StringComparer.OrdinalIgnoreCase).SequenceEqual(_content.UserTags.OrderBy(w => w, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);

        SaveButton.IsEnabled = hasChanges;
    }

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        if (_content == null)
        {
            return;
        }

        // With Save disabled, another click cannot start a second save while this one is awaited.
        SaveButton.IsEnabled = false;
        LoadingIndicator.IsRunning = true;
        LoadingIndicator.IsVisible = true;

        // A new list is passed so that later edits to the working list do not change what
        // SaveAsync received.
        bool success = await _content.SaveAsync(new List<string>(_currentUserTags));

        LoadingIndicator.IsRunning = false;
        LoadingIndicator.IsVisible = false;

        if (success)
        {
            Hide();
        }
        else
        {
            // On failure the edits remain, and Save is re-enabled only if they still differ from
            // the original tags.
            UpdateSaveEnabled();
        }
    }

    private void OnCancelClicked(object? sender, EventArgs e)
    {
        Hide();
    }

    private void OnCloseTapped(object? sender, TappedEventArgs e)
    {
        Hide();
    }

    private void OnBackgroundTapped(object? sender, TappedEventArgs e)
    {
        Hide();
    }

    private void OnContentTapped(object? sender, TappedEventArgs e)
    {
    }
}
