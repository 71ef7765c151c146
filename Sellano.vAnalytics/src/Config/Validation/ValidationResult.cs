namespace Sellano.vAnalytics.Config.Validation {
    using System.Collections.Generic;

    /// <summary>
    /// Represents the results of validating a model
    /// </summary>
    public class ValidationResult {
        /// <summary>
        /// Gets or sets a value indicating whether the model is valid
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets a collection of validation errors that occured
        /// </summary>
        public List<string> ValidationErrorMessages { get; set; }

        /// <summary>
        /// Starts with an empty list so callers can add messages without a null check; IsValid
        /// stays false until set.
        /// </summary>
        public ValidationResult() {
            this.ValidationErrorMessages = new List<string>();
        }

    }
}
