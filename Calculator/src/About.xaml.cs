/*
 * Shows the app's About view, where each button handler opens one phone launcher: an email draft
 * to support, a Marketplace search, the Marketplace review page, or a web page in the browser.
 * Each handler works alone, sharing no state, and never lets a failure from the launcher's Show
 * call escape. The view can be left only by navigation, so a launcher that fails to open leaves
 * the view as it was.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Calculator
{
    public partial class About : UserControl
    {
        /// <summary>
        /// Taken once, when the control is constructed, from whatever page the root frame holds at
        /// that moment; it is null when that page is not a SettingsPage.
        /// </summary>
        SettingsPage settingsPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as SettingsPage;

        public About()
        {
            InitializeComponent(); 
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            // The task is built outside the try block, so only the Show call is guarded.
            EmailComposeTask email = new EmailComposeTask
                {
                    Subject = "Calculator³ support",
                    To = "support@mail.example",
                };
            // Any exception from Show is swallowed, so a tap that cannot open the email composer
            // does nothing visible.
            try
            {
                email.Show();
            }
            catch { }
        }

        private void Publisher_Click(object sender, RoutedEventArgs e)
        {
            // Searches Marketplace apps for the configured publisher term; the last handler in
            // this class follows the same pattern with a different term.
            MarketplaceSearchTask marketplaceSearchTask = new MarketplaceSearchTask
                    {
                        ContentType = MarketplaceContentType.Applications,
                        SearchTerms = "Alex Sample"
                    };
            try
            {
                marketplaceSearchTask.Show();
            }
            catch { }
        }

        private void RateReview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Here the task is created inside the try block, so a failure while constructing
                // it is swallowed as well.
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                marketplaceReviewTask.Show();
            }
            catch { }
        }

        private void Windows8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The three browser handlers differ only in the Uri they set; new Uri throws on a
                // malformed address, and that exception is also caught.
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://apps.microsoft.com/webpdp/app/calculator/ea13786d-2250-49d0-9116-78b16575b7ec");
                webBrowserTask.Show();
            }
            catch { }
        }
       
        private void ChangeLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://changelog.example/");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void Translate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new Uri("http://www.getlocalization.com/calculator2/");
                webBrowserTask.Show();
            }
            catch { }
        }

        private void Aleksey_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceSearchTask marketplaceSearchTask = new MarketplaceSearchTask
            {
                ContentType = MarketplaceContentType.Applications,
                SearchTerms = "Sam Example"
            };
            try
            {
                marketplaceSearchTask.Show();
            }
            catch { }
        }
    }
}
