using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public enum VideoTab
    {
        Videos
    }

    /// <summary>
    /// The videos the user can watch, on the given tab.
    /// </summary>
    public class Videos : ContentPage
    {
        public Videos(DataManager dm, VideoTab tab = VideoTab.Videos, object video = null)
        {
            Title = "Videos";
        }
    }

    /// <summary>
    /// Plays one video; disposed when popped.
    /// </summary>
    public class VideoPlayer : ContentPage, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Shows a course at its address.
    /// </summary>
    public class CourseViewer : ContentPage
    {
        public WebView wv_WebView;

        public CourseViewer(DataManager dm, string url)
        {
            wv_WebView = new WebView { Source = url };
            Content = wv_WebView;
        }
    }
}
