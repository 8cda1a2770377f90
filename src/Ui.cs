/*
 * Builds a centered, word-wrapping WPF text block, so callers get uniformly formatted labels from
 * one call.
 */
using System.Windows.Controls;

namespace LorneTor;

public static class Ui
{
    public static TextBlock Block(string text) => new()
    {
        Text = text,
        TextAlignment = System.Windows.TextAlignment.Center,
        TextWrapping = System.Windows.TextWrapping.Wrap
    };
}
