namespace Sellano.vAnalytics.Utils.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Provides capabilities for finding specific controls amongst a set of control
    /// </summary>
    public static class ControlExtensions {
        /// <summary>
        /// Finds all controls that match a given criteria
        /// </summary>
        /// <param name="start">Starting point container to find controls</param>
        /// <param name="isMatch">Function to filter controls</param>
        /// <returns>An array of controls that meet the given criteria</returns>
        public static Control[] FilterControls(this Control start, Func<Control, bool> isMatch) {
            var matches = new List<Control>();
            Action<Control> filter = null;

            // Pre-order depth-first walk: a parent is tested before its children, and the start
            // control is included.
            filter = c => {
                if (isMatch(c)) {
                    matches.Add(c);
                }

                foreach (Control child in c.Controls) {
                    filter(child);
                }
            };

            filter(start);

            return matches.ToArray();
        }

        /// <summary>
        /// Finds the first control that matches a given critieria
        /// </summary>
        /// <param name="start">Starting point container to find controls</param>
        /// <param name="isMatch">Function to filter controls</param>
        /// <returns>The first control that meets the given criteria</returns>
        public static Control FilterControlsOne(this Control start, Func<Control, bool> isMatch) {
            // The whole tree is still walked; the first match in pre-order wins, or null if none.
            Control[] controls = FilterControls(start, isMatch);

            return controls.Length > 0 ? controls[0] : null;
        }

        /// <summary>
        /// Off the UI thread the call re-enters itself on the UI thread, so the disposed check and
        /// updater always run there.
        /// </summary>
        public static void RunInUIThread(this Control uiElement, Action updater, bool forceSynchronous = false) {
            if (uiElement == null) {
                throw new ArgumentNullException("uiElement");
            }

            if (uiElement.InvokeRequired) {
                // Invoke blocks until the updater finishes; BeginInvoke returns at once and any
                // exception surfaces on the UI thread.
                if (forceSynchronous) {
                    uiElement.Invoke((Action)(() => { uiElement.RunInUIThread(updater, forceSynchronous); }));
                } else {
                    uiElement.BeginInvoke((Action)(() => { uiElement.RunInUIThread(updater, forceSynchronous); }));
                }
            } else {
                // Only checked on the UI thread, where disposal cannot race with the update.
                if (uiElement.IsDisposed) {
                    throw new ObjectDisposedException("Control is already disposed.");
                }

                updater();
            }
        }

        /// <summary>
        /// Returns the updater's result, or default(T) when called off the UI thread without forceSynchronous.
        /// </summary>
        public static T RunInUIThread<T>(this Control uiElement, Func<T> updater, bool forceSynchronous = false) {
            if (uiElement == null) {
                throw new ArgumentNullException("uiElement");
            }

            if (uiElement.InvokeRequired) {
                if (forceSynchronous) {
                    return (T)uiElement.Invoke((Func<T>)(() => uiElement.RunInUIThread<T>(updater, forceSynchronous)));
                } else {
                    uiElement.BeginInvoke((Action)(() => { uiElement.RunInUIThread<T>(updater, forceSynchronous); }));
                }
            } else {
                if (uiElement.IsDisposed) {
                    throw new ObjectDisposedException("Control is already disposed.");
                }

                return updater();
            }

            return default(T);
        }
    }
}
