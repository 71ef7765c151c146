/*
 * Drives a user control through an ordered list of stage panels that a subclass fills in
 * InitStages, showing one stage at a time and tracking which stages passed validation. Initialize
 * wires in the managers, runs the subclass hooks, shows the current stage and loads values from
 * the current component. Navigation, validation marks, the validation icons and the parent's Next
 * button are linked: moving to a stage hides every other stage, clears all validation marks and
 * hides the icons. UI changes go through RunInUIThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sellano.vAnalytics.Config.Attributes;
using Sellano.vAnalytics.Config.Interfaces;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.Utils.Extensions;

namespace Sellano.vAnalytics.Config.Controls
{
	/// <summary>
	/// Each stage is a Control in _stages, and CurrentStage is the index of the visible one.
	/// </summary>
	public class BaseDeviceSettingsControl : UserControl, IEmbeddedInfrastructureControl {
		internal StepDeviceComponent ParentComponent { get; set; }
		protected const string FailedValidationFlagId = "iconValidationFailed";
		protected const string SucceededValidationFlagId = "iconValidationSucceeded";
		public const string DoNotLockTag = "do-not-lock";
		protected List<Control> _stages { get; set; }

		/// <summary>
		/// Holds ids from GetStageId for the stages that passed validation; MarkStageAsValidated
		/// adds an id only if it is not already present.
		/// </summary>
		private List<string> _validatedStages;
		protected IManageConfigurations _configManager;
		protected ICancellationManager _cancellationManager;
		private int _currentStage;

		public string Id {
			get {
				return GetStageId(CurrentStage);
			}
		}

		public int CurrentStage {
			get {
				return _currentStage;
			}
			set {
				// Negative values are stored as 0, so ShowPreviousStage and other callers cannot
				// push the index below the first stage.
				if (value < 0) {
					_currentStage = 0;
				} else if (_stages != null && value > (_stages.Count - 1)) {
					_currentStage = _stages.Count;
				} else {
					_currentStage = value;
				}
			}
		}

		public Control ActiveStage {
			get {
				return StagesCount > 0 ? _stages[_currentStage] : null;
			}
		}

		public Control NextStage {
			get {
				return HasNextStage() ? _stages[_currentStage + 1] : null;
			}
		}

		public Control PreviousStage {
			get {
				return HasPreviousStage() ? _stages[_currentStage - 1] : null;
			}
		}

		public int StagesCount {
			get {
				return _stages != null ? _stages.Count : 0;
			}
		}

		public bool IsLastStage {
			get {
				return CurrentStage == StagesCount - 1;
			}
		}

		public bool IsLastControlOfInfrastructure {
			get {
				var infrastructureType = _configManager.CurrentComponent.ComponentSysDefType;
				// The control counts as last when its runtime type matches the mapping with the
				// highest ControlOrder for the current component's type. This needs Initialize to
				// have set _configManager first.
				var lastMapping = DeviceConfigManager.GetDeviceConfigControl(infrastructureType).OrderBy(item => item.ControlOrder).Last();
				return lastMapping.ControlType == this.GetType();
			}
		}

		public bool IsLastStepOfInfrastructure {
			get {
				return IsLastControlOfInfrastructure && IsLastStage;
			}
		}

		public BaseDeviceSettingsControl() {
			_stages = new List<Control>();
			_validatedStages = new List<string>();
			_currentStage = 0;
		}

		protected string GetStageId(int stageNumber) {
			// Joins the full type name and the stage number, so stage 1 of a type named
			// Ns.DbControl gets the id "Ns.DbControl1"; ids stay distinct across subclasses.
			return GetType().ToString() + stageNumber;
		}

		public bool HasNextStage() {
			// Needs at least two stages: with 3 stages and index 2, 2 < 2 is false, so there is no
			// next stage.
			return (_stages.Count - 1 > 0 && _currentStage < (_stages.Count - 1));
		}

		public bool HasPreviousStage() {
			return (_stages.Count - 1 > 0 && _currentStage > 0);
		}

		public void ShowStage(int stageNumber) {
			// Stage numbers below 0 or at or past StagesCount are ignored, so ShowPreviousStage on
			// the first stage and ShowNextStage on the last stage do nothing.
			if (stageNumber >= 0 && stageNumber < _stages.Count) {
				// Runs only after every stage has been hidden. CurrentStage is set before the
				// reset, so HideValidationFlag acts on the new stage. Passing false clears the
				// marks of every stage, so each stage must be validated again after any move.
				HideAllControls(_stages, () => {
					this.RunInUIThread(() => {
						_stages[stageNumber].Visible = true;
					});
					CurrentStage = stageNumber;
					ResetStageValidationStatus(false);
				});
			}
		}

		public bool IsValidatedStage() {
			return _validatedStages.Contains(Id);
		}

		public void MarkStageAsValidated() {
			if (_validatedStages != null && !_validatedStages.Contains(Id)) {
				_validatedStages.Add(Id);
			}
		}

		public void ResetStageValidationStatus(bool resetCurrentStageStatusOnly = true) {
			if (_validatedStages != null) {
				if (resetCurrentStageStatusOnly) {
					if (_validatedStages.Contains(Id)) {
						// The default true removes only the current stage's id and leaves the
						// other stages' marks in place.
						_validatedStages.RemoveAll((itemId) => { return itemId == Id; });
					}
				} else {
					_validatedStages.Clear();
				}
			}

			this.RunInUIThread(() => {
				HideValidationFlag();
				// The Next button's state is refreshed only when the parent has a child named
				// cmdNext.
				if (ParentComponent != null && ParentComponent.Controls["cmdNext"] != null) {
					ParentComponent.RefreshNextButtonState();
				}
			});
		}

		public void LockAllControls(bool isLocked) {
			if ((ActiveStage != null) && (ActiveStage.Controls.Count > 0)) {
				ActiveStage.Controls
					.OfType<Control>()
					.ToList()
					.ForEach((control) => {
						this.RunInUIThread(() => {
							// A control whose Tag text contains DoNotLockTag keeps its Enabled
							// state. Only direct children of the active stage are visited.
							if ((control.Tag != null) && (control.Tag.ToString().Contains(DoNotLockTag))) {
								return;
							}
							control.Enabled = !isLocked;
						});
					});
			}
		}

		public virtual void Initialize(IManageConfigurations configManager, ICancellationManager cancellationManager) {
			_configManager = configManager;
			_cancellationManager = cancellationManager;
			AttachCustomControls();
			AttachCustomPanels();
			// InitStages must fill _stages before ShowStage runs, because ShowStage ignores any
			// index outside the list.
			InitStages();
			ShowStage(this.CurrentStage);
			if (configManager.CurrentComponent != null) {
				LoadValuesFromObject(configManager.CurrentComponent);
			}
		}

		protected virtual void LoadValuesFromObject(Component component) {

		}

		protected virtual void AttachCustomControls() {

		}

		protected virtual void AttachCustomPanels() {

		}

		protected virtual void HideAllControls(List<Control> controlsToHide, Action doAfter = null) {
			if (controlsToHide.Count > 0) {
				controlsToHide.ForEach((control) => {
					this.RunInUIThread(() => {
						control.Visible = false;
					});
				});
			}

			// doAfter runs even when the list is empty.
			if (doAfter != null) {
				doAfter();
			}
		}

		protected virtual void ShowError(string message, string header) {
			this.RunInUIThread(() => {
				var error = new ErrorMessageBox(message, header);
				// ParentComponent must already be set, since its ParentForm owns the dialog.
				error.ShowDialog(ParentComponent.ParentForm);
			});
		}

		public virtual void ShowValidationFlag(bool isFormValid) {
			if (ActiveStage != null) {
				var iconId = isFormValid ? SucceededValidationFlagId : FailedValidationFlagId;
				var iconName = string.Format("{0}_{1}", iconId, this.ActiveStage.Name);
				// Every PictureBox in the active stage is hidden first. Then the icon named
				// "<iconId>_<stageName>" is shown if it exists; otherwise the shared icon named
				// iconId is shown.
				HideAllControls(ActiveStage
									.Controls
									.OfType<PictureBox>()
									.ToList<Control>(),
								() => {
									this.RunInUIThread(() => {
										if (ActiveStage.Controls.ContainsKey(iconName)) {
											ActiveStage.Controls[iconName].Visible = true;
										} else {
											ActiveStage.Controls[iconId].Visible = true;
										}
									});
								});
			}
		}

		public virtual void HideValidationFlag() {
			if ((ActiveStage != null) && (ActiveStage.Controls.Count > 0)) {
				HideAllControls(ActiveStage
									.Controls
									.OfType<PictureBox>()
									.ToList<Control>());
			}
		}

		protected IEnumerable<PictureBox> GetValidationIcons(Panel panel) {
			if (panel != null && panel.Controls.Count > 0) {
				var icons = new[] { SucceededValidationFlagId, FailedValidationFlagId };
				foreach (var icon in icons) {
					// Uses the same naming rule as ShowValidationFlag and yields at most two
					// icons, success first. An icon is skipped when neither its panel-specific
					// name nor its plain name exists.
					var name = string.Format("{0}_{1}", icon, panel.Name);
					if (panel.Controls.ContainsKey(name)) {
						yield return panel.Controls[name] as PictureBox;
					} else if (panel.Controls.ContainsKey(icon)) {
						yield return panel.Controls[icon] as PictureBox;
					}
				}
			}
		}

		public virtual DialogResult ShowMessage(string message, string header, MessageBoxButtons buttons = MessageBoxButtons.OK) {
			return this.RunInUIThread(() => {
				// Returns the button the user clicked, with ParentComponent's form as the owner.
				return MessageBox.Show(ParentComponent.ParentForm, message, header, buttons);
			}, true);
		}

		public virtual void ShowNextStage() {
			ShowStage(CurrentStage + 1);
		}

		public virtual void ShowPreviousStage() {
			ShowStage(CurrentStage - 1);
		}

		protected virtual void InitStages() {

		}

		public virtual void PreserveCurrentStageData() {

		}
	}
}
