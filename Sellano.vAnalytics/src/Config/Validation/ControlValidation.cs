using System;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;

namespace Sellano.vAnalytics.Config.Validation
{
    internal class ControlValidation
    {
        /// <summary>
        /// Checks every control and its children without stopping at the first failure, so each
        /// Validating handler runs and can flag its own control.
        /// </summary>
        public static bool HasValidationErrors(Control.ControlCollection controls)
        {
            bool bHasError = false;
            
            foreach (Control c in controls)
            {
                // set flag so we know that there's an error
                if (!IsValid(c))
                {
                    bHasError = true;
                }
                // check child controls
                if (c.HasChildren && (HasValidationErrors(c.Controls)))
                {
                    bHasError = true;
                }
            }

            return bHasError;
        }
        
        /// <summary>
        /// Children are checked only when validateChilds is true; otherwise only the control's own
        /// handler runs.
        /// </summary>
        public static bool HasValidationErrors(Control control, bool validateChilds = false)
        {
            bool isValid = IsValid(control);
            bool hasValidationError = !isValid;

            // check for child controls if any
            if (validateChilds && control.HasChildren && (HasValidationErrors(control.Controls)))
            {
                hasValidationError = true;
            }

            return hasValidationError;
        }
        
        public static void ShowError(Exception ex, String messageHeader)
        {
            // ShowDialog blocks until the user closes the box.
            new ErrorMessageBox { Exception = ex, MessageHeaderLabelText = messageHeader }.ShowDialog();
        }
        
        public static void ShowError(String messageBody, String messageHeader)
        {
            ShowError(new Exception(messageBody), messageHeader);
        }

        /// <summary>
        /// Raises a control's Validating handlers through reflection, by reading the private
        /// EventValidating key and the non-public Events list. A control with no such field or no
        /// attached handler counts as valid.
        /// </summary>
        private static bool IsValid(object eventSource)
        {
            // hold the eventname (Mono's Control names its key field ValidatingEvent)
            string eventName = Type.GetType("Mono.Runtime") != null ? "ValidatingEvent" : "EventValidating";
            // get the event source's type
            Type eventSrcType = eventSource.GetType();

            // loop through its type hierarchy
            do
            {
                // get the private event objects
                FieldInfo[] fields = eventSrcType.GetFields(
                    BindingFlags.NonPublic |
                    BindingFlags.Instance |
                    BindingFlags.Static);

                // loop through all of the retrieved events
                foreach (FieldInfo field in fields)
                {
                    // check the value
                    if (field.Name == eventName)
                    {
                        // Events is looked up on the runtime type rather than eventSrcType, so
                        // every level of the hierarchy reads the same handler list.
                        var propInfo = eventSource.GetType().GetProperty(
                            "Events",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                        
                        // get the delegate(s)
                        EventHandlerList handlerList = (EventHandlerList)propInfo.GetValue(eventSource, null);
                        Delegate eventDelegate = handlerList[field.GetValue(eventSource)];

                        // make sure at least one listener is registered
                        if (eventDelegate != null)
                        {
                            // The loop returns on its first pass, so handlers added after the
                            // first one are never called.
                            var invocationList = eventDelegate.GetInvocationList();
                            
                            // the first registered listener decides the result
                            foreach (Delegate listener in invocationList)
                            {
                                // dynamically call the listener's event handler
                                object[] args = new object[] { eventSource, new CancelEventArgs() };
                                // Each call gets a fresh CancelEventArgs with Cancel false. An
                                // exception thrown by the handler comes out wrapped in
                                // TargetInvocationException and is not caught here.
                                listener.DynamicInvoke(args);

                                // if Cancel member of the event args is true return false
                                if (((CancelEventArgs)args[1]).Cancel)
                                    return false;

                                return true;
                            }
                        }
                    }
                }

                // go up a type level
                eventSrcType = eventSrcType.BaseType;

                // terminate when there are no more base types
            } while (eventSrcType != null);

            // all is good
            return true;
        }
    }
}
