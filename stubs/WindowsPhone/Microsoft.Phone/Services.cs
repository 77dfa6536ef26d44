// Stand-in for the phone's tasks, scheduler and store licence (Microsoft.Phone.Tasks/Scheduler/Marketplace).
using System;
using System.Collections.Generic;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    /// <summary>The phone records what each task was asked to show; nothing opens.</summary>
    public abstract class ShownTask
    {
        public void Show()
        {
            Handset.Current.Tasks.Add(ToString());
        }
    }

    public class EmailComposeTask : ShownTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public override string ToString()
        {
            return "email to " + To + ": " + Subject;
        }
    }

    public class WebBrowserTask : ShownTask
    {
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return "browser: " + Uri;
        }
    }

    public enum MarketplaceContentType { Applications }

    public class MarketplaceSearchTask : ShownTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string SearchTerms { get; set; }

        public override string ToString()
        {
            return "store search: " + SearchTerms;
        }
    }

    public class MarketplaceReviewTask : ShownTask
    {
        public override string ToString()
        {
            return "store review";
        }
    }

    public class MarketplaceDetailTask : ShownTask
    {
        public override string ToString()
        {
            return "store details (buy)";
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name)
            : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name)
            : base(name)
        {
        }
    }

    /// <summary>Keeps the actions the app adds; the phone runs a periodic task's agent when asked.</summary>
    public static class ScheduledActionService
    {
        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return Handset.Current.ScheduledActions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            var task = action as ScheduledTask;
            if (task != null && string.IsNullOrEmpty(task.Description))
                throw new InvalidOperationException("A scheduled task needs a description.");
            // A second action with a name already added makes Dictionary.Add throw
            // ArgumentException here. The phone's ScheduledActionService.Add throws
            // InvalidOperationException in that case.
            Handset.Current.ScheduledActions.Add(action.Name, action);
        }

        public static void Remove(string name)
        {
            if (!Handset.Current.ScheduledActions.Remove(name))
                throw new InvalidOperationException("No scheduled action named " + name);
        }
    }

    public abstract class BackgroundAgent
    {
        internal bool Completed;

        protected void NotifyComplete()
        {
            Completed = true;
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);

        internal void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's answer for this app: unpaid (a trial), unless a test says otherwise.</summary>
    public sealed class LicenseInformation
    {
        static bool paid;

        public bool IsTrial()
        {
            return !paid;
        }

        /// <summary>For tests only: the store answers as for a bought app. The host never calls it.</summary>
        public static void SetPaidForTest(bool isPaid)
        {
            paid = isPaid;
        }
    }
}
