/*
 * Reads and drives the Xamarin.Forms page on top of Phone as a user would. Views walks the element
 * tree, Texts and Shows read it, and the Wait methods let the app run through Phone.RunUntil until
 * a condition holds. The Tap methods fire the click, tap and completed events that the controls
 * themselves raise. A failed wait reports the page type and all texts on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneStandIn;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>What the user of the phone sees and does: reads the screen, waits, taps.</summary>
    public static class User
    {
        public static Page Page => Phone.Page;

        /// <summary>Every element of the page on top, list rows included.</summary>
        public static IEnumerable<Element> Views(Element root = null)
        {
            root = root ?? Page;
            // Depth-first, each element before its children, so the first match found is the
            // earliest one in tree order.
            yield return root;
            IEnumerable<Element> children = ((IElementController)root).LogicalChildren;
            // List rows come from TemplatedItems and are appended to the logical children so the
            // walk reaches them.
            if (root is ListView list)
                children = children.Concat(list.TemplatedItems.Cast<Element>());
            // ToList copies the children before recursing, so the walk runs over a fixed list
            // while it yields.
            foreach (Element child in children.ToList())
                foreach (Element element in Views(child))
                    yield return element;
        }

        /// <summary>
        /// Only Label, Button and Entry texts count; null and empty ones are dropped.
        /// </summary>
        public static IEnumerable<string> Texts => Views().Select(v => (v as Label)?.Text ?? (v as Button)?.Text ?? (v as Entry)?.Text).Where(t => !string.IsNullOrEmpty(t));

        public static bool Shows(string text) => Texts.Any(t => t.Contains(text));

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // RunUntil returns false when the time runs out, and the failure message then shows
            // the page type and every text on screen.
            Assert.True(Phone.RunUntil(condition, TimeSpan.FromSeconds(seconds)), $"waited {seconds} s for {what}; on screen ({Page?.GetType().Name}): {string.Join(" | ", Texts)}");
        }

        public static T WaitPage<T>(int seconds = 60) where T : Page
        {
            WaitFor(() => Page is T, typeof(T).Name, seconds);
            return (T)Page;
        }

        public static void WaitText(string text, int seconds = 30) => WaitFor(() => Shows(text), "\"" + text + "\"", seconds);

        /// <summary>Lets the app run for a while, as the user waits.</summary>
        public static void Wait(int milliseconds) => Phone.RunUntil(() => false, TimeSpan.FromMilliseconds(milliseconds));

        /// <summary>Taps what shows the text (a button, or the tappable frame around a label).</summary>
        public static void Tap(string text)
        {
            // Needs an exact match, unlike Shows, which matches part of a text; the first match in
            // tree order is the one tapped.
            Element element = Views().FirstOrDefault(v => (v as Label)?.Text == text || (v as Button)?.Text == text);
            Assert.True(element != null, $"\"{text}\" is not on screen: {string.Join(" | ", Texts)}");
            Tap((View)element);
        }

        public static void Tap(View view)
        {
            if (view is Button button)
            {
                button.SendClicked();
                return;
            }
            // Any other view is searched upward through its parents for the first tap recognizer,
            // so tapping a label reaches the tappable frame around it.
            for (Element e = view; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
            }
            Assert.Fail(view.GetType().Name + " is not tappable");
        }

        public static void Tap<T>(string name) where T : View => Tap(Named<T>(name));

        /// <summary>
        /// Throws when the page has no element with that name.
        /// </summary>
        public static T Named<T>(string name) where T : Element => Page.FindByName<T>(name) ?? throw new InvalidOperationException(name + " not found");

        public static void TapRow(ListView list, int row) => ((IListViewController)list).NotifyRowTapped(row, null);

        /// <summary>Types into an entry and presses Enter.</summary>
        public static void Type(Entry entry, string text)
        {
            entry.Text = text;
            entry.SendCompleted();
        }

        public static Alert WaitAlert(string title, int seconds = 30)
        {
            // Matches the text against both the title and the message; the most recent matching
            // alert is returned.
            WaitFor(() => Phone.Alerts.Any(a => a.Title.Contains(title) || a.Message.Contains(title)), "alert " + title, seconds);
            return Phone.Alerts.Last(a => a.Title.Contains(title) || a.Message.Contains(title));
        }
    }
}
