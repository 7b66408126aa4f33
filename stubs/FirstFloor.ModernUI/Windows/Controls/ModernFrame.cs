// Stand-in for Modern UI's ModernFrame: shows the page of its Source, loaded through the containing
// ModernWindow's ContentLoader; a "#fragment" after the page reaches the page's IContent.OnFragmentNavigation.

using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// Unlike Modern UI's ModernFrame, this stub keeps no back history, caches no pages, raises no
    /// Navigating or Navigated events and loads each page at once on the UI thread instead of
    /// asynchronously.
    /// </summary>
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(ModernFrame),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSourceChanged));

        private string shownPage;
        private Uri shownSource;
        private bool reverting;

        public ModernFrame()
        {
            // Until the frame is in a window, the window's loader is not known: the page loads when it is.
            this.Loaded += (o, e) => this.Navigate();
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frame = (ModernFrame)o;
            if (!frame.reverting && frame.IsLoaded)
            {
                frame.Navigate();
            }
        }

        private void Navigate()
        {
            var source = this.Source;
            if (source == this.shownSource)
            {
                return;
            }
            string page = null, fragment = null;
            if (source != null)
            {
                var text = source.OriginalString;
                var hash = text.IndexOf('#');
                page = hash < 0 ? text : text.Substring(0, hash);
                fragment = hash < 0 ? null : text.Substring(hash + 1);
            }

            var oldContent = this.Content as IContent;
            if (page != this.shownPage || page == null)
            {
                if (oldContent != null)
                {
                    var cancelArgs = new NavigatingCancelEventArgs { Source = source };
                    oldContent.OnNavigatingFrom(cancelArgs);
                    if (cancelArgs.Cancel)
                    {
                        this.reverting = true;
                        this.Source = this.shownSource;
                        this.reverting = false;
                        return;
                    }
                }
                object content = null;
                if (!string.IsNullOrEmpty(page))
                {
                    // Modern UI's frame takes its loader from its own inherited ContentLoader
                    // property; this stub instead asks the ModernWindow that holds it, else makes
                    // a new DefaultContentLoader.
                    content = FindLoader(this).LoadContent(new Uri(page, UriKind.RelativeOrAbsolute));
                }
                this.Content = content;
                this.shownPage = page;
                if (oldContent != null)
                {
                    oldContent.OnNavigatedFrom(new NavigationEventArgs { Source = source });
                }
                var newContent = content as IContent;
                if (newContent != null)
                {
                    newContent.OnNavigatedTo(new NavigationEventArgs { Source = source });
                }
            }
            this.shownSource = source;

            var target = this.Content as IContent;
            if (target != null && !string.IsNullOrEmpty(fragment))
            {
                target.OnFragmentNavigation(new FragmentNavigationEventArgs { Fragment = fragment });
            }
        }

        /// <summary>The loader of the ModernWindow that holds the element, else the default one.</summary>
        internal static IContentLoader FindLoader(DependencyObject element)
        {
            var window = Window.GetWindow(element) as ModernWindow;
            if (window != null && window.ContentLoader != null)
            {
                return window.ContentLoader;
            }
            return new DefaultContentLoader();
        }
    }
}
