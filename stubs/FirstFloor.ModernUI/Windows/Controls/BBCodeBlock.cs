// Stand-in for Modern UI's BBCodeBlock: a text block showing BBCode text with the tags
// [b], [i], [u], [color=...] and [url=...]; anything else stays as plain text.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class BBCodeBlock : TextBlock
    {
        public static readonly DependencyProperty BBCodeProperty = DependencyProperty.Register("BBCode", typeof(string), typeof(BBCodeBlock),
            new PropertyMetadata(null, (o, e) => ((BBCodeBlock)o).Render((string)e.NewValue)));

        private static readonly Regex TagPattern = new Regex(@"\[(/?)(b|i|u|color|url)(?:=([^\]]*))?\]", RegexOptions.IgnoreCase);

        public string BBCode
        {
            get { return (string)GetValue(BBCodeProperty); }
            set { SetValue(BBCodeProperty, value); }
        }

        private void Render(string bbcode)
        {
            this.Inlines.Clear();
            if (string.IsNullOrEmpty(bbcode))
            {
                return;
            }
            // The open tags, innermost last; each text piece takes the style of all of them.
            var open = new List<KeyValuePair<string, string>>();
            var position = 0;
            foreach (Match match in TagPattern.Matches(bbcode))
            {
                var name = match.Groups[2].Value.ToLowerInvariant();
                var closing = match.Groups[1].Value == "/";
                var index = open.FindLastIndex(t => t.Key == name);
                if (closing && index < 0)
                {
                    continue;   // a closing tag with nothing open stays as text
                }
                this.AddText(bbcode.Substring(position, match.Index - position), open);
                position = match.Index + match.Length;
                if (closing)
                {
                    open.RemoveAt(index);
                }
                else
                {
                    open.Add(new KeyValuePair<string, string>(name, match.Groups[3].Value));
                }
            }
            this.AddText(bbcode.Substring(position), open);
        }

        private void AddText(string text, List<KeyValuePair<string, string>> open)
        {
            if (text.Length == 0)
            {
                return;
            }
            var run = new Run(text);
            Inline inline = run;
            foreach (var tag in open)
            {
                switch (tag.Key)
                {
                    case "b":
                        run.FontWeight = FontWeights.Bold;
                        break;
                    case "i":
                        run.FontStyle = FontStyles.Italic;
                        break;
                    case "u":
                        run.TextDecorations = System.Windows.TextDecorations.Underline;
                        break;
                    case "color":
                        try
                        {
                            run.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(tag.Value));
                        }
                        catch (FormatException)
                        {
                        }
                        break;
                }
            }
            var url = open.FindLast(t => t.Key == "url");
            Uri uri;
            if (url.Key != null && Uri.TryCreate(string.IsNullOrEmpty(url.Value) ? text : url.Value, UriKind.Absolute, out uri))
            {
                var link = new Hyperlink(run) { NavigateUri = uri };
                link.RequestNavigate += (o, e) => Process.Start(e.Uri.AbsoluteUri);
                inline = link;
            }
            this.Inlines.Add(inline);
        }
    }
}
