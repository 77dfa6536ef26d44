/*
 * Settings page hosting a pivot of setting sections. On arrival it picks a pivot item from the
 * query-string value 'parameter', or from the name kept in page State once the page has been left,
 * then plays a turnstile entry animation. The back key waits until a reverse turnstile finishes.
 * Each pivot item's content is built on demand: loading an empty item starts a background worker,
 * and its completion handler creates the matching settings control.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CalculatorLibrary;
using CurrencyLibrary;
using TranslationLibrary;

namespace Calculator
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        App app = Application.Current as App;
        General_Settings genSettings = new General_Settings();
        BackgroundWorker backgroundWorker = new BackgroundWorker();

        public SettingsPage()
        {
            InitializeComponent();
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Cleared when leaving the page so that a later return restores the saved pivot instead of
        /// reapplying the query string.
        /// </summary>
        private bool useQueryString = true;
        private string parameter = "";

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (State.ContainsKey("UseQueryStringData")) useQueryString = (bool)State["UseQueryStringData"];
            // OnNavigatedFrom writes these entries, so a page that is returned to reopens the
            // section it last showed.
            if (State.ContainsKey("PivotSelectedItemData")) parameter = (string)State["PivotSelectedItemData"];

            // Undoes the zero opacity set at the end of the back-key animation.
            LayoutRoot.Opacity = 1;

            if ((this.NavigationContext.QueryString.Keys.Count != 0) && (useQueryString))
            {
                parameter = NavigationContext.QueryString["parameter"];
            }

            // Values match pivot item names, so a name saved on leaving maps back to the same
            // item; any other value, including the empty default, selects general.
            switch (parameter)
            {
                case "basic":
                    settingsPivot.SelectedItem = basic;
                    break;
                case "scientific":
                    settingsPivot.SelectedItem = scientific;
                    break;
                case "programmer":
                    settingsPivot.SelectedItem = programmer;
                    break;
                case "currency":
                    settingsPivot.SelectedItem = currency;
                    break;
                case "converter":
                    settingsPivot.SelectedItem = converter;
                    break;
                case "about":
                    settingsPivot.SelectedItem = about;
                    break;
                default:
                    settingsPivot.SelectedItem = general;
                    break;
            }

            var turnstileTransition = new Microsoft.Phone.Controls.TurnstileTransition();
            turnstileTransition.Mode = Microsoft.Phone.Controls.TurnstileTransitionMode.ForwardIn;
            PhoneApplicationPage currPage = ((PhoneApplicationFrame)(Application.Current.RootVisual)).Content as PhoneApplicationPage;
            var transBack = turnstileTransition.GetTransition(currPage);

            transBack.Completed += delegate { transBack.Stop(); };
            transBack.Begin();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            useQueryString = false;
            // Example: leaving while the currency section is shown stores 'currency' and false, so
            // returning opens currency even if the original query string named basic.
            parameter = ((PivotItem)settingsPivot.SelectedItem).Name.ToString();

            // Any exception while writing State is swallowed so that leaving the page is never
            // blocked.
            try
            {
                State["UseQueryStringData"] = useQueryString;
                State["PivotSelectedItemData"] = parameter;
            }
            catch { }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the default back navigation so the backward turnstile can play first; GoBack
            // runs in its Completed handler, and only when the back stack has an entry.
            e.Cancel = true;

            var turnstileTransition = new Microsoft.Phone.Controls.TurnstileTransition();
            turnstileTransition.Mode = Microsoft.Phone.Controls.TurnstileTransitionMode.BackwardOut;
            PhoneApplicationPage currentpage = ((PhoneApplicationFrame)(Application.Current.RootVisual)).Content as PhoneApplicationPage;
            var transBack = turnstileTransition.GetTransition(currentpage);

            // Stop releases the animated values, so opacity is set to zero to keep the page hidden
            // while GoBack runs.
            transBack.Completed += delegate { transBack.Stop(); LayoutRoot.Opacity = 0; if (NavigationService.CanGoBack) NavigationService.GoBack(); };
            transBack.Begin();
        }

        private void PivotItem_Loading(object sender, PivotItemEventArgs e)
        {
            // Only empty items trigger the worker, so content is built once; a load that arrives
            // while the worker is busy starts nothing.
            if(e.Item.Content == null && !backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Uses the pivot's current selection rather than the item from the loading event, so
            // the item selected at completion is the one filled.
            PivotItem selectedItem = settingsPivot.SelectedItem as PivotItem;

            selectedItem.Dispatcher.BeginInvoke(() =>
            {
                switch (selectedItem.Name)
                {
                    case "basic":
                        selectedItem.Content = new BasicSettings();
                        break;
                    case "scientific":
                        selectedItem.Content = new ScientificSettings();
                        break;
                    case "programmer":
                        selectedItem.Content = new ProgrammerSettings();
                        break;
                    case "currency":
                        selectedItem.Content = new CurrencySettings();
                        break;
                    case "converter":
                        selectedItem.Content = new UnitConverterSettings();
                        break;
                    case "about":
                        selectedItem.Content = new About();
                        break;
                    default:
                        selectedItem.Content = new GeneralSettings();
                        break;
                }
            });
        }
    }
}
