/*
 * Asks the user for a store review through a phone message box, and opens the review page when the
 * first button is chosen. Its state lives in application settings through a Settings instance: a
 * first-launch date, a usage counter and a requested flag. Construction prompts only while the
 * flag is unset, and closing the box sets the flag, so later constructions stay silent.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace CalculatorLibrary
{
    public sealed class MarketplaceReviewRequestor
    {
        private string messageTitle;
        private string message;
        private string ok;
        private string cancel;

        private object synchronizationObject = new object();

        private Settings settings = new Settings();

        /// <summary>
        /// The title, message and button captions are stored only in this branch, and RequestReview
        /// passes them to the message box.
        /// </summary>
        public MarketplaceReviewRequestor(string _messageTitle, string _message, string _ok, string _cancel)
        {
            if (!ReviewRequested)
            {
                messageTitle = _messageTitle;
                message = _message;
                ok = _ok;
                cancel = _cancel;
                RequestReview();
            }
        }

        /// <summary>
        /// The first read stores today as the first-launch date, so that read defines the date.
        /// </summary>
        private DateTime ApplicationFirstLaunchedDate
        {
            get
            {
                if (!settings.KeyExists("Review_FirstLaunchedDate"))
                {
                    settings.AddOrUpdateValue("Review_FirstLaunchedDate", DateTime.Today);
                    settings.Save();
                }
                return settings.GetValueOrDefault<DateTime>("Review_FirstLaunchedDate", DateTime.Today);
            }
        }

        /// <summary>
        /// Every read counts as one use. It stores 1 on the first read and otherwise adds 1, then
        /// saves and returns the new count, so two reads count two uses.
        /// </summary>
        private int ApplicationUsageCount
        {
            get
            {
                if (!settings.KeyExists("Review_UsageCounter"))
                    settings.AddOrUpdateValue("Review_UsageCounter", 1);
                else
                {
                    int usageCount = settings.GetValueOrDefault<int>("Review_UsageCounter", 1);
                    settings.AddOrUpdateValue("Review_UsageCounter", ++usageCount);
                }
                settings.Save();
                return settings.GetValueOrDefault<int>("Review_UsageCounter", 1);
            }
        }

        private bool ReviewRequested
        // Bool that indcate that the user rated the application or of a review was requested
        {
            get
            {
                return settings.GetValueOrDefault<bool>("Review_Requested", false);
            }
            set
            {
                settings.AddOrUpdateValue("Review_Requested", value);
                settings.Save();
            }
        }

        public void RequestReview()
        {
            lock (synchronizationObject)
            {
                // Evaluation stops at the first false test. On the first-launch day the counter is
                // never read or raised, and on later days the box opens only on the read that
                // brings the count to exactly 7.
                if (ApplicationFirstLaunchedDate != DateTime.Today && ApplicationUsageCount == 7 && !Guide.IsVisible)
                    Guide.BeginShowMessageBox(messageTitle, message, new[] { ok, cancel }, 0, MessageBoxIcon.None, new AsyncCallback(ReviewRequestMessageBoxClosed), null);
            }
        }

        private void ReviewRequestMessageBoxClosed(IAsyncResult ar)
        {
            // The flag is set before the result is read, so any way of closing the box stops the
            // constructor from asking again. Index 0 is the ok caption, and a null result is not
            // equal to 0.
            ReviewRequested = true;
            var result = Guide.EndShowMessageBox(ar);
            if(result == 0)
            {
                var marketplaceReviewTask = new MarketplaceReviewTask();
                marketplaceReviewTask.Show();
            }
        }
    }
}
