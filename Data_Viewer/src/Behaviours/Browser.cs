/*
 * Lets the HTML shown by a WebBrowser be set through an attached Html property, for example from a
 * binding. Each change to the property makes the browser render the new string.
 */
using System.Windows;
using System.Windows.Controls;

namespace Data_Viewer.Behaviours
{
    public class Browser
    {
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached(
                "Html",
                typeof(string),
                typeof(Browser),
                new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var webBrowser = dependencyObject as WebBrowser;
            // A null or non-string value becomes a non-breaking-space entity, so NavigateToString
            // always receives a string; objects other than WebBrowser keep the value but show
            // nothing.
            if (webBrowser != null) webBrowser.NavigateToString(e.NewValue as string ?? "&nbsp;");
        }
    }
}
