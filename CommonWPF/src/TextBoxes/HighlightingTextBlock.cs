/*
 * Five dependency properties share one change callback; it marks the block as needing a refresh
 * and, while AutoRefresh is on, calls Refresh right away. Refresh throws away the current Inlines
 * and splits HText into plain and highlighted runs by searching forward for HighlightedText.
 * Refresh replaces any Text or Inlines set some other way. With AutoRefresh off, callers batch
 * several changes and call Refresh once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CommonWPF.Views.TextBoxes
{
    /// <summary>
    /// A text block that shows HText with every occurrence of HighlightedText (compared with
    /// StringComparison) on HighlightBrush. A change of any of these marks it NeedsRefresh; with
    /// AutoRefresh (the default) it is redrawn at once, otherwise on the next Refresh.
    /// </summary>
    public class HighlightingTextBlock : TextBlock
    {
        public static readonly DependencyProperty HTextProperty = DependencyProperty.Register("HText", typeof(string), typeof(HighlightingTextBlock), new PropertyMetadata(null, HighlightPropertyChanged));
        public static readonly DependencyProperty HighlightedTextProperty = DependencyProperty.Register("HighlightedText", typeof(string), typeof(HighlightingTextBlock), new PropertyMetadata(null, HighlightPropertyChanged));
        public static readonly DependencyProperty StringComparisonProperty = DependencyProperty.Register("StringComparison", typeof(StringComparison), typeof(HighlightingTextBlock), new PropertyMetadata(StringComparison.CurrentCulture, HighlightPropertyChanged));
        public static readonly DependencyProperty HighlightBrushProperty = DependencyProperty.Register("HighlightBrush", typeof(Brush), typeof(HighlightingTextBlock), new PropertyMetadata(Brushes.Yellow, HighlightPropertyChanged));
        public static readonly DependencyProperty AutoRefreshProperty = DependencyProperty.Register("AutoRefresh", typeof(bool), typeof(HighlightingTextBlock), new PropertyMetadata(true, HighlightPropertyChanged));

        public string HText
        {
            get { return (string)GetValue(HTextProperty); }
            set { SetValue(HTextProperty, value); }
        }

        public string HighlightedText
        {
            get { return (string)GetValue(HighlightedTextProperty); }
            set { SetValue(HighlightedTextProperty, value); }
        }

        public StringComparison StringComparison
        {
            get { return (StringComparison)GetValue(StringComparisonProperty); }
            set { SetValue(StringComparisonProperty, value); }
        }

        public Brush HighlightBrush
        {
            get { return (Brush)GetValue(HighlightBrushProperty); }
            set { SetValue(HighlightBrushProperty, value); }
        }

        public bool AutoRefresh
        {
            get { return (bool)GetValue(AutoRefreshProperty); }
            set { SetValue(AutoRefreshProperty, value); }
        }

        /// <summary>
        /// True from a change of the text, highlight, comparison or brush until the next Refresh.
        /// </summary>
        public bool NeedsRefresh { get; private set; }

        /// <summary>
        /// Rebuilds the runs: "abcab" with "ab" gives [ab] c [ab]. An empty HighlightedText
        /// highlights nothing.
        /// </summary>
        public void Refresh()
        {
            // A null HText counts as empty, so Refresh then leaves no runs at all.
            string text = HText ?? string.Empty;
            string highlighted = HighlightedText;
            int start = 0;

            // Clearing first makes each Refresh a full rebuild, so runs from an earlier text never
            // linger.
            Inlines.Clear();

            if (!string.IsNullOrEmpty(highlighted))
            {
                int index;

                // Each search starts where the previous match ended, so matches never overlap.
                // Example: "aaa" with "aa" gives [aa] then a plain "a".
                while (start < text.Length && (index = text.IndexOf(highlighted, start, StringComparison)) >= 0)
                {
                    // Caps the length at what is left of the text, so the Substring calls stay
                    // inside the text.
                    int length = Math.Min(highlighted.Length, text.Length - index);

                    // The plain text between the previous match and this one; skipped when two
                    // matches touch.
                    if (index > start)
                    {
                        Inlines.Add(new Run(text.Substring(start, index - start)));
                    }

                    Inlines.Add(new Run(text.Substring(index, length)) { Background = HighlightBrush });

                    start = index + length;
                }
            }

            // The tail after the last match, or the whole text when nothing matched or
            // HighlightedText is empty.
            if (start < text.Length)
            {
                Inlines.Add(new Run(text.Substring(start)));
            }

            // Only Refresh clears the flag.
            NeedsRefresh = false;
        }

        /// <summary>
        /// Runs for each of the five properties, during the setter call that changed the value.
        /// </summary>
        private static void HighlightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            HighlightingTextBlock block = (HighlightingTextBlock)obj;

            // Toggling AutoRefresh never marks the block by itself, but changes made while it was
            // off leave the flag set. Example: AutoRefresh false, HText set, AutoRefresh true
            // gives one redraw at that moment.
            if (args.Property != AutoRefreshProperty)
            {
                block.NeedsRefresh = true;
            }

            if (block.AutoRefresh && block.NeedsRefresh)
            {
                block.Refresh();
            }
        }
    }
}
