using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using Sellano.vAnalytics.Config.Attributes;
using Sellano.vAnalytics.Config.Controls;
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Config.Validation;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Attributes;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Wizard step that hosts one device settings control. It validates the active stage in the
    /// background with cancel support, and on the last stage saves the component to the server.
    /// </summary>
    public class StepDeviceComponent : UserControl, IInitialize
    {
        private enum NextButtonState
        {
            /// <summary>
            /// GetStringValue turns this text into the Next button label.
            /// </summary>
            [StringValue("Next >")]
            Next,
            [StringValue("Add")]
            Add,
            [StringValue("Save")]
            Save
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        #region Members

        // stores the current control type
        public Type CurrentControlType { get; private set; }

        // stores the current of the active control
        private BaseDeviceSettingsControl _activeControl
        {
            get
            {
                if (grpDeviceConfigs == null)
                    return null;

                // Returns null when the first child is not a BaseDeviceSettingsControl.
                return grpDeviceConfigs.Controls[0] as BaseDeviceSettingsControl;
            }
        }

        // manages component configurations
        private IManageConfigurations _configManager;

        // manages state of background jobs
        private ICancellationManager _cancellationManager;

        #endregion

        #region Handle_Events

        public event EventHandler BackClicked;
        public event EventHandler NextClicked;

        #endregion

        #region Constructor

        public StepDeviceComponent()
        {
            InitializeComponent();
        }

        #endregion

        #region Implementation of IInitialize

        public void Initialize(IManageConfigurations configManager)
        {
            _configManager = configManager;
            CleanUpControls();

            if (_configManager.CurrentComponent != null)
            {
                LoadValuesFromObject(_configManager.CurrentComponent);
            }
            // Only the first control by ControlOrder is shown. If the list is empty, nothing is
            // hosted.
            var controls = DeviceConfigManager.GetDeviceConfigControl(_configManager.CurrentComponent.ComponentSysDefType).OrderBy(item => item.ControlOrder);

            if (
                controls.Any())
            {
                SetControl(
                    Activator.CreateInstance(controls.First().ControlType) as UserControl, false);
            }
            Logger.Debug("Entering StepDeviceComponent form for {0} infrastructure type", _configManager.CurrentComponent.ComponentSysDefType);
        }

        #endregion

        #region Private methods

        // method is fired when 'Back' button is clicked, invoked event handler
        private void cmdBack_Click(object sender, EventArgs e)
        {
            BackClicked(sender, e);
        }


        /* Callback method to respond when user clicks "Next" button.
         * Method fires up validation (in different thread) and if user hasn't
         * cancelled the operation shows next view from the list down below (@ActiveControl@) 
         * 
         * 
         * @param sender The event's sender object reference
         * @param e The event args reference
         */
        async private void cmdNext_Click(object sender, EventArgs e)
        {
            // A fresh source per click, so cancelling one check never affects a later one.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            // ValidateForm catches its own exceptions, so the continuation runs even after a
            // cancelled or faulted check. Cancellation is seen only through this source, which
            // ValidateForm registers with the cancellation manager.
            await Task.Run(() => ValidateForm(cancellationTokenSource), cancellationTokenSource.Token)
                .ContinueWith((nextStage) =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // This continuation runs on the UI thread. It moves on when the stored
                        // result is true or the stage was already marked validated. Otherwise it
                        // only marks the stage, so a second Next click skips re-validation
                        // (ValidateForm returns early) and reaches SwitchToAnotherView, where the
                        // warning lets the user go on anyway.
                        if (_validationDictionary[_activeControl.Id] || _activeControl.IsValidatedStage())
                        {
                            SwitchToAnotherView(cancellationTokenSource);
                        }
                        else
                        {
                            _activeControl.MarkStageAsValidated();
                        }
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }


        /* Callback method to respond when user clicks "Validate" button.
         * Method fires up validation (in different thread) and marks current form(stage) 
           as validated if user hasn't cancelled the operation
         * 
         * 
         * @param sender The event's sender object reference
         * @param e The event args reference
         */
        private async void btnValidate_Click(object sender, EventArgs e)
        {
            // Clearing the validated flag first is required: otherwise ValidateForm would return
            // early and nothing would be re-checked.
            if (_activeControl.IsValidatedStage())
            {
                _activeControl.ResetStageValidationStatus(true);
                Logger.Debug("The form has been validated already -> Resetting validation state...");
            }

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            await Task.Run(() => ValidateForm(cancellationTokenSource), cancellationTokenSource.Token)
                .ContinueWith((doAfter) =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // The stage is marked validated whatever the result was, so a following
                        // Next uses the stored result without running the check again.
                        _activeControl.MarkStageAsValidated();
                        Logger.Debug("Marking {0} form(stage) as validated", _activeControl.Id);
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }


        /* Method is called when user is trying to cancel validation operation
         * 
         * 
         * @param sender The event's sender object reference
         * @param e The event args reference
         */
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Logger.Debug("Cancelling the operation due to user event");
            // Cancels the source registered by ValidateForm. The pending continuation then sees
            // the cancellation and neither switches view nor marks the stage.
            _cancellationManager.CancelCancellationTokenForCurrentThread();
            // The UI is restored at once instead of waiting for the background check to notice the
            // cancellation.
            HideValidationInProgressUI();
            Logger.Debug("- CANCELLED.");
        }




        /* Sets the control, wrapped in a wrapper {@link: StagePresenter}.
         * Takes the control rowValue, creates a wrapper with controls rowValue 
         * pushed to its constructor (wrapper auto-magically wraps it up)
         * 
         * 
         * @param control Control to set. Typically is infrastructure control
         * @param isShowLastStage True to show last stage(useful for editing). 
         * Useful when user opens "Edit" mode
         */
        public void SetControl(UserControl control, bool isShowLastStage = false)
        {
            // Each hosted control gets its own cancellation manager, so registered sources never
            // carry over between controls.
            _cancellationManager = new CancellationManager();

            (control as IEmbeddedInfrastructureControl).Initialize(_configManager, _cancellationManager);

            if (grpDeviceConfigs != null)
            {
                // The group is cleared so that the new control is its only child; _activeControl
                // reads Controls[0].
                grpDeviceConfigs.Controls.Clear();
                grpDeviceConfigs.Controls.Add(control);
                CurrentControlType = control.GetType();

                (control as BaseDeviceSettingsControl).ParentComponent = this;
            }

            if (isShowLastStage)
            {
                // Stage indexes are zero-based: with 3 stages this shows stage 2.
                _activeControl.ShowStage(_activeControl.StagesCount - 1);
            }

            RefreshNextButtonState();
        }


        /* Updates the "Next" button label. Can be "Next", "Add" or "Save".
         */
        public void RefreshNextButtonState()
        {
            if (_activeControl.IsLastStepOfInfrastructure)
            {
                // On the last stage the label is Save when editing an existing component and Add
                // when creating one.
                NextButtonState state = _configManager.IsCurrentComponentInEdit ? NextButtonState.Save : NextButtonState.Add;
                UpdateNextButton(state);
            }
            else
            {
                UpdateNextButton(NextButtonState.Next);
            }
        }
        private void UpdateNextButton(NextButtonState state, bool isEnabled = false)
        {
            // By default Next is disabled. After SetControl or a stage refresh, it only becomes
            // enabled when a validation finishes without the error message.
            cmdNext.Enabled = isEnabled;
            cmdNext.Text = state.GetStringValue();
        }


        /* Cleans up the controls: clears values and validation dictionary, 
         * hides the labels
         */
        private void CleanUpControls()
        {
            // The header is reset from a new Component before the current one, if any, is loaded.
            LoadValuesFromObject(new Component());
            UpdateNextButton(NextButtonState.Next);
            lblErrorMessage.Visible = false;
            // A new dictionary for each device, so results from an earlier device never take part
            // in the all-stages check before saving.
            _validationDictionary = new Dictionary<string, bool>();
        }

        private void LoadValuesFromObject(Component component)
        {
            // An Id of 0 is treated as a component not yet saved, so the header reads Adding.
            string operationMode = component.Id == 0 ? "Adding" : "Editing";
            lblAddInfrastructure.Text = string.IsNullOrEmpty(component.ComponentType) ? string.Format("{0} <Device Type>", operationMode) : string.Format("{0} {1}", operationMode, component.ComponentType);
        }

        #endregion

        #region Validation

        // stores the validation results for each of the screens
        private Dictionary<string, bool> _validationDictionary;


        /* Method validates the active control. If there are any errors, setups the 
         * UI to reflect those issues, logs a message. After that, validates the component.
         * 
         * Validation status could be HARD error, SOFT error or validation could pass.
         * If the validation is failed, just marks the control as faulty and breaks execution.
         * 
         * @param cancellationTokenSource The cancellationTokenSource will be disposed upon forceful
         * validation termination
         */
        private void ValidateForm(CancellationTokenSource cancellationTokenSource)
        {
            Logger.Debug("Initiating validation of {0} form...", _activeControl.Id);

            try
            {
                if (_activeControl.IsValidatedStage())
                {
                    Logger.Debug("{0} form has been validated already -> Skipping validation of the form", _activeControl.Id);
                    return;
                }

                // Registering the source lets btnCancel_Click, on the UI thread, cancel this
                // specific check.
                this._cancellationManager.PreserveCancellationTokenForCurrentThread(cancellationTokenSource);

                ShowValidationInProgressUI();

                // Switch off the success validation flag
                this._activeControl.HideValidationFlag();
                // The entry starts as true, and a failed field or component-level check sets it
                // to false.
                this._validationDictionary[_activeControl.Id] = true;

                Logger.Debug("Validating each control on {0} form...", _activeControl.Id);

                // Validate each of the controls of the active stage separately
                if (ControlValidation.HasValidationErrors(_activeControl.ActiveStage.Controls))
                {
                    this._validationDictionary[_activeControl.Id] = false;
                    this.HideValidationInProgressUI(true);
                    Logger.Debug("- FAILED. Stopping the validation...");
                    return;
                }
                else
                {
                    Logger.Debug("- PASSED.");
                }

                // Validate the component
                Logger.Debug("Validating the component (overall validation)...");

                bool isComponentValid = !ControlValidation.HasValidationErrors(_activeControl.ActiveStage, false);

                if (!isComponentValid)
                {
                    _validationDictionary[_activeControl.Id] = false;
                    Logger.Debug("- FAILED. Stopping the execution...");
                }
                else
                {
                    Logger.Debug("- PASSED.");
                    Logger.Debug("{0} form has been validated successfully.", _activeControl.Id);
                }

                // Once cancelled, the flag is not shown. The throw lands in the catch below, which
                // logs it, and the progress UI is still hidden afterwards.
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    _activeControl.ShowValidationFlag(isComponentValid);
                }
                else
                {
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "The error appeared during validation of the form.");

                if (ex.InnerException != null)
                {
                    Logger.Error(ex.InnerException, "ValidateForm - InnerException");
                }
            }

            // Reached after success, failure or a caught exception. The early returns either skip
            // the in-progress UI entirely or have already hidden it with the error message.
            HideValidationInProgressUI();
            Logger.Debug("Validation of the form finished.");
        }


        /* Method checks if user has switched to another form(screen) without validating input
         * If he hasn't validate input on current form, shows the message box, saying that input hasn't been 
         * validated, asking him if he wants to move to the next view.
         * 
         * If the validation of current form(stage) has been successful, method checks if the user still adds the infrastructure
         * or he validates the last step(stage) of infrastructure config. If the last infrastructure step has been validated
         * it will take all errors for all forms and if some form(s) has them, will inform user that he should make sure that component
         * validation has been successful
         * 
         * @param cancellationTokenSource The cancellationTokenSource will be disposed upon forceful
         * validation termination
         */
        private void SwitchToAnotherView(CancellationTokenSource cancellationTokenSource)
        {
            Logger.Debug("Initiating move to the next view...");

            // Do not proceed as validation has failed
            if (!_validationDictionary[_activeControl.Id] && !_activeControl.IsLastStepOfInfrastructure)
            {
                // Only a non-last stage whose component check failed asks here. Answering No keeps
                // the user on the current stage and saves nothing.
                var infrastructureErrorMessage = new InfrastructureMessageBox()
                {
                    Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_InputValidationFailed),
                    Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WarningTitle)
                };

                if (MessageBox.Show(infrastructureErrorMessage.Message, infrastructureErrorMessage.Title, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }

            // The stage data is kept even when the user chose to go on past a failed check.
            _activeControl.PreserveCurrentStageData();

            // Preserve the data before saving it on server
            if (_activeControl.IsLastStepOfInfrastructure)
            {
                // Here we check if we are trying to move to the next screen, but there
                // are some problems with the current screen's activeControl, if so, a user
                // will have warning messagebox
                bool isValidated = _validationDictionary.All(f => f.Value);
                // Every recorded stage result must be true. Stages never validated have no entry
                // and are not counted. Example: {A: true, B: false} gives false, so the user is
                // warned, and on Yes the component is saved with false.
                if (!isValidated)
                {
                    var infrastructureErrorMessage = new InfrastructureMessageBox()
                    {
                        Message = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_ReValidate),
                        Title = InfrastructureConfigManager.GetMessage(InfrastructureMessageType.ValidationWarning_WarningTitle)
                    };

                    if (MessageBox.Show(infrastructureErrorMessage.Message, infrastructureErrorMessage.Title, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return;
                    }
                }

                // Send the component to the server together with its validation status
                _configManager.SaveCurrentComponentOnServer(isValidated);
            }

            Logger.Debug("Moved to the next view successfully.");

            // Call the NextBtnClicked event
            NextClicked(null, null);
        }

        #endregion

        #region UI-related stuff
        /* Method invoked when validation is starting the work
         * it updates UI to reflect this condition(change in UI is 
         * trivial, binded to current icon)
         */ 
        private void ShowValidationInProgressUI()
        {
            this.RunInUIThread(() =>
            {
                this.iconProgress.Visible = true;
                this.lblErrorMessage.Visible = false;
                this.cmdNext.Enabled = false;
                this.cmdBack.Enabled = false;
                this.btnValidate.Visible = false;
                this.btnCancel.Visible = true;
                _activeControl.LockAllControls(true);
            }, true);
        }

        // Method invoked when validation has finished it's work
        private void HideValidationInProgressUI(bool showErrorMessage= false)
        {
            this.RunInUIThread(() =>
            {
                this.iconProgress.Visible = false;
                this.lblErrorMessage.Visible = showErrorMessage;
                // Next stays disabled while the field error message is shown.
                this.cmdNext.Enabled = !showErrorMessage;
                this.cmdBack.Enabled = true;
                this.btnValidate.Visible = true;
                this.btnCancel.Visible = false;
                _activeControl.LockAllControls(false);
            }, false);
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        private Label lblAddInfrastructure;
        private PictureBox pictureBox1;
        private GroupBox grpDeviceConfigs;
        private PictureBox pictureBox3;
        private Button cmdBack;
        private Button cmdNext;
        private Button btnValidate;
        private PictureBox iconProgress;
        private Label lblErrorMessage;
        private Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepDeviceComponent));
            this.lblAddInfrastructure = new Label();
            this.pictureBox1 = new PictureBox();
            this.grpDeviceConfigs = new GroupBox();
            this.pictureBox3 = new PictureBox();
            this.cmdBack = new Button();
            this.cmdNext = new Button();
            this.btnValidate = new Button();
            this.iconProgress = new PictureBox();
            this.lblErrorMessage = new Label();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress)).BeginInit();
            this.SuspendLayout();
            // 
            // lblAddInfrastructure
            // 
            this.lblAddInfrastructure.Font = new System.Drawing.Font("Calibri", 13F, System.Drawing.FontStyle.Bold);
            this.lblAddInfrastructure.Location = new System.Drawing.Point(0, 15);
            this.lblAddInfrastructure.Name = "lblAddInfrastructure";
            this.lblAddInfrastructure.Size = new System.Drawing.Size(650, 22);
            this.lblAddInfrastructure.TabIndex = 1114;
            this.lblAddInfrastructure.Text = "Adding <Device Type>";
            this.lblAddInfrastructure.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(0, 103, 172);
            this.pictureBox1.Location = new System.Drawing.Point(0, 54);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(650, 3);
            this.pictureBox1.TabIndex = 1113;
            this.pictureBox1.TabStop = false;
            // 
            // grpDeviceConfigs
            // 
            this.grpDeviceConfigs.BackColor = System.Drawing.Color.White;
            this.grpDeviceConfigs.Location = new System.Drawing.Point(0, 62);
            this.grpDeviceConfigs.Margin = new Padding(2);
            this.grpDeviceConfigs.Name = "grpDeviceConfigs";
            this.grpDeviceConfigs.Padding = new Padding(2);
            this.grpDeviceConfigs.Size = new System.Drawing.Size(650, 318);
            this.grpDeviceConfigs.TabIndex = 1115;
            this.grpDeviceConfigs.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.FromArgb(0, 103, 172);
            this.pictureBox3.Location = new System.Drawing.Point(0, 384);
            this.pictureBox3.Margin = new Padding(2);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(650, 42);
            this.pictureBox3.TabIndex = 1116;
            this.pictureBox3.TabStop = false;
            // 
            // cmdBack
            // 
            this.cmdBack.BackColor = System.Drawing.Color.FromArgb(78, 179, 209);
            this.cmdBack.CausesValidation = false;
            this.cmdBack.FlatAppearance.BorderSize = 0;
            this.cmdBack.FlatStyle = FlatStyle.Flat;
            this.cmdBack.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBack.ForeColor = System.Drawing.Color.White;
            this.cmdBack.Location = new System.Drawing.Point(15, 391);
            this.cmdBack.Margin = new Padding(2);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(122, 28);
            this.cmdBack.TabIndex = 1117;
            this.cmdBack.Text = "< Back";
            this.cmdBack.UseVisualStyleBackColor = false;
            this.cmdBack.Click += new EventHandler(this.cmdBack_Click);
            // 
            // cmdNext
            // 
            this.cmdNext.BackColor = System.Drawing.Color.FromArgb(78, 179, 209);
            this.cmdNext.CausesValidation = false;
            this.cmdNext.FlatAppearance.BorderSize = 0;
            this.cmdNext.FlatStyle = FlatStyle.Flat;
            this.cmdNext.Font = new System.Drawing.Font("Calibri", 10.17801F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdNext.ForeColor = System.Drawing.Color.White;
            this.cmdNext.Location = new System.Drawing.Point(517, 391);
            this.cmdNext.Margin = new Padding(2);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(122, 28);
            this.cmdNext.TabIndex = 1118;
            this.cmdNext.Text = "Next >";
            this.cmdNext.UseVisualStyleBackColor = false;
            this.cmdNext.Click += new EventHandler(this.cmdNext_Click);
            // 
            // btnValidate
            // 
            this.btnValidate.BackColor = System.Drawing.Color.FromArgb(78, 179, 209);
            this.btnValidate.CausesValidation = false;
            this.btnValidate.FlatAppearance.BorderSize = 0;
            this.btnValidate.FlatStyle = FlatStyle.Flat;
            this.btnValidate.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.btnValidate.ForeColor = System.Drawing.Color.White;
            this.btnValidate.Location = new System.Drawing.Point(375, 391);
            this.btnValidate.Margin = new Padding(2);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(122, 28);
            this.btnValidate.TabIndex = 1119;
            this.btnValidate.Text = "Validate";
            this.btnValidate.UseVisualStyleBackColor = false;
            this.btnValidate.Click += new EventHandler(this.btnValidate_Click);
            // 
            // iconProgress
            // 
            this.iconProgress.Image = ((System.Drawing.Image)(resources.GetObject("iconProgress.Image")));
            this.iconProgress.Location = new System.Drawing.Point(352, 397);
            this.iconProgress.Name = "iconProgress";
            this.iconProgress.Size = new System.Drawing.Size(16, 16);
            this.iconProgress.SizeMode = PictureBoxSizeMode.AutoSize;
            this.iconProgress.TabIndex = 1121;
            this.iconProgress.TabStop = false;
            this.iconProgress.Visible = false;
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.AutoSize = true;
            this.lblErrorMessage.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMessage.ForeColor = System.Drawing.Color.Red;
            this.lblErrorMessage.Location = new System.Drawing.Point(180, 399);
            this.lblErrorMessage.Margin = new Padding(2, 0, 2, 0);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(146, 13);
            this.lblErrorMessage.TabIndex = 1120;
            this.lblErrorMessage.Text = "Please provide correct values";
            this.lblErrorMessage.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(78, 179, 209);
            this.btnCancel.CausesValidation = false;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Calibri", 10.17801F);
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(375, 391);
            this.btnCancel.Margin = new Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(122, 28);
            this.btnCancel.TabIndex = 1122;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // StepDeviceComponent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.iconProgress);
            this.Controls.Add(this.lblErrorMessage);
            this.Controls.Add(this.btnValidate);
            this.Controls.Add(this.cmdNext);
            this.Controls.Add(this.cmdBack);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.grpDeviceConfigs);
            this.Controls.Add(this.lblAddInfrastructure);
            this.Controls.Add(this.pictureBox1);
            this.Margin = new Padding(2);
            this.Name = "StepDeviceComponent";
            this.Size = new System.Drawing.Size(650, 426);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconProgress)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
