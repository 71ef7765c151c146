using System;
using System.Windows.Forms;
using Sellano.vAnalytics.Config.Attributes;
using Sellano.vAnalytics.Config.Controls;
using Sellano.vAnalytics.Utils.Extensions;
using System.Linq;

namespace Sellano.vAnalytics.Config
{
    public partial class ConfigWizard : Form
    {
        /// <summary>
        /// Assigned in the constructor after InitializeComponent. Load and every transition depend
        /// on it being set.
        /// </summary>
        private IManageConfigurations _configManager;

        /// <summary>
        /// Get Infrastructure Type from ConfigManager 
        /// </summary>
        private string InfrastructureType { get => _configManager.CurrentComponent.ComponentSysDefType; }

        public ConfigWizard(string[] args)
        {
            InitializeComponent();
            // Keep argument parsing ahead of GetInstance so AppConstant values are already set
            // when the manager is first obtained.
            SetArgValues(args);
            _configManager = ConfigManager.GetInstance();
        }

        private string getArgValue(string [] args,int index)
        {
            string value = args[index];
            if (value.Contains(':'))
            {
                string[] pair = value.Split(':');
                // Values in "name:value" form keep every colon after the first, so
                // "APPDATAHOME:C:\Data" yields "C:\Data". Otherwise the next argument is the
                // value. If the flag is last and has no colon, the flag text itself is returned.
                value = string.Join(":", pair.Skip(1));
            }
            else if(index < args.Length-1)
            {
                value = args[index + 1];
            }
            return value;
        }

        private void SetArgValues(string[] args)
        {
            if (args != null && args.Any())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Matching is a case-insensitive substring test, so "-instance" and
                    // "/Instance" both match, and INSTANCE is tested first. The loop does not skip
                    // the consumed value, so a value containing either word is read as a flag too.
                    // A later match overwrites an earlier one.
                    if (args[i].ToUpper().Contains("INSTANCE"))
                    {
                        AppConstant.InstanceName = getArgValue(args, i);
                    }
                    else if(args[i].ToUpper().Contains("APPDATAHOME"))
                    {
                        string value= getArgValue(args, i);
                        // Only trailing double quotes are removed. A quoted path ending in a
                        // backslash reaches args with a trailing quote left on it.
                        value = value.TrimEnd('"');
                        AppConstant.AppDataHome = value;
                    }
                }
            }
        }

        #region Events
        /// <summary>
        /// The banner fills the whole client area (650x468) while the progress bar is hidden. Top
        /// is reset to 0 because TransitionTo places pages under the bar. The banner is shown
        /// without Initialize.
        /// </summary>
        private void ConfigWizard_Load(object sender, EventArgs e)
        {
            //Welcome Page Events
            stepWelcome1.ProceedClicked += stepWelcome1_ProceedClicked;

            //Server Authentication Page Events
            stepServerAuth1.BackClicked += stepServerAuth1_BackClicked;
            stepServerAuth1.NextClicked += stepServerAuth1_NextClicked;

            //Validation Page Events
            stepValidation1.NextClicked += stepValidation1_NextClicked;
            stepValidation1.BackClicked += stepValidation1_BackClicked;

            //Components Page Events
            stepComponents1.BackClicked += stepComponents1_BackClicked;
            stepComponents1.NextClicked += stepComponents1_NextClicked;
            stepComponents1.AddComponentClicked += stepComponents1_AddComponentClicked;
            stepComponents1.EditComponentClicked += stepComponents1_EditComponentClicked;

            //Infrastructure Component Type Page Events
            stepInfrastructureType1.BackClicked += stepInfrastructureType1_BackClicked;
            stepInfrastructureType1.NextClicked += stepInfrastructureType1_NextClicked;

            //Device Component Page events
            stepDeviceComponent1.BackClicked += stepDeviceComponent1_BackClicked;
            stepDeviceComponent1.NextClicked += stepDeviceComponent1_NextClicked;

            //Component Page Events (Add / Edit Component)
            stepComponent1.SaveClicked += stepComponent1_SaveClicked;
            stepComponent1.CancelClicked += stepComponent1_CancelClicked;

            //Get reference of StepComponent Control
            stepComponents1.StepComponent = stepComponent1;

            //Next Page Event
            stepNext1.BackClicked += stepNext1_BackClicked;
            stepNext1.CloseClicked += stepNext1_CloseClicked;

            //Service Start Page Event 
            stepServiceStart1.BackClicked += stepServiceStart1_BackClicked;
            stepServiceStart1.ServicesStarted += stepServiceStart1_ServicesStarted;

            //Banner Start Page Event
            stepBanner1.ContinueClicked += stepBanner1_ContinueClicked;

            //Hide the progress seek bar at the beginning of the ConfigWizard 
            progress1.Visible = false;
            //Then call for the banner page (Instance Page)
            TransitionTo(stepBanner1, 0,false);
            //And finally set its Y offset to zero (spot zero)      
            stepBanner1.Top = 0;
        }

        private void stepServiceStart1_ServicesStarted(object sender, EventArgs e)
        {
            // Step 4 is the last progress position. The finish page is reached only through the
            // services-started event.
            TransitionTo(stepNext1, 4);
        }

        private void stepServiceStart1_BackClicked(object sender, EventArgs e)
        {
            // Returning from service start re-initializes the components page.
            TransitionTo(stepComponents1, 3);
        }

        //Banner Page
        private void stepBanner1_ContinueClicked(object sender, EventArgs e)
        {
            // Now make the seek bar visible
            progress1.Visible = true;
            // The bar is made visible before the transition so that the welcome page lines up
            // under it at step 0.
            TransitionTo(stepWelcome1, 0);
        }

        private void stepNext1_CloseClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void stepNext1_BackClicked(object sender, EventArgs e)
        {
            // Back from the finish page re-initializes the components page at step 3.
            TransitionTo(stepComponents1, 3);

        }

        /// <summary>
        /// Component Page - Returns to the Components Page after saving.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        private void stepComponent1_SaveClicked(object sender, EventArgs e)
        {
            // No re-initialize here, so the components page keeps its current state after saving.
            TransitionTo(stepComponents1, 3, false);
        }

        /// <summary>
        /// Function defined to Hide all the available UserControls
        /// </summary>
        private void HideAll()
        {
            stepBanner1.Visible = false;
            stepWelcome1.Visible = false;
            stepServerAuth1.Visible = false;
            stepValidation1.Visible = false;
            stepComponents1.Visible = false;
            stepInfrastructureType1.Visible = false;
            stepComponent1.Visible = false;
            stepNext1.Visible = false;
            stepServiceStart1.Visible = false;
            stepDeviceComponent1.Visible = false;
        }

        /// <summary>
        /// Invokes the Initialize method of UserControls.
        /// Where Configuration Manager passed as an Object for the UserControl
        /// </summary>
        /// <param name="control">UserControl page of Control to be navigate.</param>
        /// <param name="step">Integer value states the step of the progress bar.</param>
        private void TransitionTo(UserControl control, int step, bool invokeInitialize = true)
        {
            // Hiding everything first leaves exactly one page visible. A new page must be added to
            // HideAll, or it stays on screen under the next one.
            HideAll();
            control.Visible = true;
            progress1.DrawLine(step);
            // Pages sit directly under the progress bar, at 42 px with the designer sizes.
            control.Top = progress1.Bottom;
            // Every page passed with invokeInitialize true must implement IInitialize, or the cast
            // throws InvalidCastException.
            if (invokeInitialize)
                ((IInitialize)control).Initialize(_configManager);
        }

        /// <summary>
        /// Component Page - Cancel the Operation.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        private void stepComponent1_CancelClicked(object sender, EventArgs e)
        {
            // Cancel also skips Initialize, keeping the components page as it was.
            TransitionTo(stepComponents1, 3, false);
        }

        /// <summary>
        /// Components Page - Edit event to modify the selected ComponentInstance's Property.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        private void stepComponents1_EditComponentClicked(object sender, EventArgs e)
        {
            TransitionTo(stepInfrastructureType1, 3);
        }

        /// <summary>
        /// Components Page - Add new InstanceComponent.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        private void stepComponents1_AddComponentClicked(object sender, EventArgs e)
        {
            TransitionTo(stepInfrastructureType1, 3);
        }

        /// <summary>
        /// Infrastructure Device Components page - go to respective InfraDevice Component Page
        /// </summary>
        /// <param name="sender">UserControlStepComponent</param>
        /// <param name="e">EventArgs</param>
        private void stepInfrastructureType1_NextClicked(object sender, EventArgs e)
        {
            // Infrastructure types registered with DeviceConfigManager get the multi-stage device
            // pages. All others use the single component page.
            if (DeviceConfigManager.Contains(InfrastructureType))
            {
                TransitionTo(stepDeviceComponent1, 3);
                return;
            }

            TransitionTo(stepComponent1, 3);
        }

        /// <summary>
        /// Infrastucture Device Components Page - Stepwise Back button event.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepInfrastructureType1_BackClicked(object sender, EventArgs e)
        {
            // Back from the type page does not re-initialize the components page.
            TransitionTo(stepComponents1, 3, false);
        }

        /// <summary>
        /// InfraDevice Component Page - go to respective InfraDevice Component Page
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepDeviceComponent1_NextClicked(object sender, EventArgs e)
        {
            // The direction flag selects between the next stage and the previous one.
            NavigateBetweenMultiStagesControls(true);

        }

        /// <summary>
        /// Infrastructure Device Components Page - Stepwise Back button event.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepDeviceComponent1_BackClicked(object sender, EventArgs e)
        {
            NavigateBetweenMultiStagesControls(false);
        }

        /// <summary>
        /// Components Page - Next/Proceed to Component Page Starting of the Services.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        private void stepComponents1_NextClicked(object sender, EventArgs e)
        {
            // The page is initialized before StartServices runs, so the start runs on a freshly
            // initialized page.
            TransitionTo(stepServiceStart1, 3);
            stepServiceStart1.StartServices(false);
        }

        /// <summary>
        /// Components Page - Stepwise Back button event.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepComponents1_BackClicked(object sender, EventArgs e)
        {
            TransitionTo(stepValidation1, 2);
        }

        /// <summary>
        /// Validation Page - Stepwise Back button event.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepValidation1_BackClicked(object sender, EventArgs e)
        {
            TransitionTo(stepServerAuth1, 1);
        }

        /// <summary>
        /// Validation Page - Next/Proceed to Components Page.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepValidation1_NextClicked(object sender, EventArgs e)
        {

            TransitionTo(stepComponents1, 3);
        }

        /// <summary>
        /// Server Authentication Page - Next/Proceed to Validation Page.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepServerAuth1_NextClicked(object sender, EventArgs e)
        {
            TransitionTo(stepValidation1, 2);
            // Validation runs only after the page has been initialized with the config manager.
            stepValidation1.ValidateSettings();
        }

        /// <summary>
        /// Server Authentication Page - Stepwise Back button event.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepServerAuth1_BackClicked(object sender, EventArgs e)
        {
            TransitionTo(stepWelcome1, 0);
        }

        /// <summary>
        /// Welcome Page - Next/Proceed to Server Authentication Page.
        /// </summary>
        /// <param name="sender">(UserControlStepComponent) Reference of Component Page</param>
        /// <param name="e">EventArgs</param>
        private void stepWelcome1_ProceedClicked(object sender, EventArgs e)
        {
            TransitionTo(stepServerAuth1, 1);
        }

        /// <summary>
        /// Invokes the Navigating InfraDevice Components Pages(UserControlDeviceStepComponent) for anaylytic gateway request connection details.
        /// </summary>
        /// <param name="isMoveForward">Define the direction of Page movement</param>
        /// <remarks> isMoveForward = true - "Go To Next Page" otherwise "Go To Previus Page" </remarks>
        private void NavigateBetweenMultiStagesControls(bool isMoveForward)
        {

            if (!string.IsNullOrEmpty(InfrastructureType))
            {
                var controls = DeviceConfigManager.GetDeviceConfigControl(InfrastructureType).OrderBy(item => item.ControlOrder);
                if (controls != null && controls.Any())
                {
                    Type activeControlType = null;
                    DeviceConfigMapping currentMapping = null;
                    if (stepDeviceComponent1.CurrentControlType == null)
                    {
                        // With no control shown yet, the first mapping by ControlOrder is used.
                        activeControlType = controls.FirstOrDefault().ControlType;
                    }
                    else
                    {
                        // SingleOrDefault throws if two mappings for this type share a
                        // ControlType, so each control type may appear once per infrastructure
                        // type.
                        currentMapping = controls.SingleOrDefault(ctrl => ctrl.ControlType == stepDeviceComponent1.CurrentControlType);
                        if (currentMapping != null)
                            activeControlType = currentMapping.ControlType;
                    }

                    // The hosted page is matched by exact runtime type, not by subclass. If none
                    // is found, navigation falls through to the page switch at the end.
                    BaseDeviceSettingsControl curControl =
                            this.FilterControlsOne(control => control.GetType() ==
                            activeControlType) as BaseDeviceSettingsControl;
                    if (curControl != null)
                    {
                        if (isMoveForward)
                        {
                            // Inner stages of the current device control are used up before the
                            // wizard moves to the next mapping in ControlOrder.
                            if (curControl.HasNextStage())
                            {
                                curControl.ShowNextStage();
                                return;
                            }
                            else
                            {
                                currentMapping = controls.ToList().Next(currentMapping);
                                if (currentMapping != null)
                                {
                                    // Activator needs a public parameterless constructor. The "as"
                                    // cast yields null for a type that is not a
                                    // BaseDeviceSettingsControl.
                                    stepDeviceComponent1.SetControl(Activator.CreateInstance(currentMapping.ControlType) as BaseDeviceSettingsControl, false);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            if (curControl.HasPreviousStage())
                            {
                                curControl.ShowPreviousStage();
                                return;
                            }
                            else
                            {
                                currentMapping = controls.ToList().Previous(currentMapping);
                                if (currentMapping != null)
                                {
                                    // Moving back passes true to SetControl, while moving forward
                                    // passes false.
                                    curControl = Activator.CreateInstance(currentMapping.ControlType) as BaseDeviceSettingsControl;
                                    stepDeviceComponent1.SetControl(curControl, true);
                                    return;
                                }
                            }
                        }
                    }
                }

            }
            // Reached when there is no infrastructure type, no mappings, no matching page, or no
            // further mapping in the chosen direction. Forward re-initializes the components page.
            // Back returns to the type page without re-initializing it.
            if (isMoveForward)
                TransitionTo(stepComponents1, 3);

            else
                TransitionTo(stepInfrastructureType1, 3, false);
        }

        #endregion
    }
}
