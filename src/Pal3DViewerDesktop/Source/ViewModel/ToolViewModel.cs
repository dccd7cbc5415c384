using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base;
using Telbezo.Palplus.Integration.Controls.Base.Interface;
using Telbezo.Palplus.Integration.Controls.Base.Parameter;
using Telbezo.Palplus.Integration.Controls.Interaction;
using Telbezo.Palplus.Integration.Driver.Controls;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;
using System.Windows.Media.Media3D;

namespace Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel
{
    public partial class ToolViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Logger
        /// </summary>
        private readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Temperature tool value.
        /// </summary>
        private bool isTemperatureTool;

        /// <summary>
        /// Control identifier of the machine object that is associated
        /// with this tool representation.
        /// </summary>
        private Guid toolControlObjectId;
        
        /// <summary>
        /// Parameters of the smar syringe.
        /// </summary>
        private readonly ObservableCollection<ISmartSyringeParameter> smartSyringeParameters = new ObservableCollection<ISmartSyringeParameter>();

        /// <summary>
        /// True when there is no smart syringe, so every parameter is shown on a single page.
        /// </summary>
        private bool isOnePage;

        private string toolName;

        /// <summary>
        /// Flag indicating whether the respective tool is mounted in the instrument head.
        /// </summary>
        private bool isToolInHead;

        /// <summary>
        /// The tool counts as generic when its description has this parameter; a generic tool keeps
        /// all of its parameters even with a smart syringe.
        /// </summary>
        private const string GenericToolType = "GenericToolType";

        private bool isGeneric;

        /// <summary>
        /// Containes parameters, which must be shown with correct value
        /// from its dataset (date/time).
        /// </summary>
        private readonly List<string> isoDateParameterNames = new List<string>
        {
            "FirstUsageDateIso",
            "LastUsageDateIso"
        };

        /// <summary>
        /// Containes by keys parameters whose visibility depends on
        /// the corresponding [value](List) parameters value.
        /// </summary>
        private readonly Dictionary<string, List<string>> toChangeVisibilityParameterNamesAll = new Dictionary<string, List<string>>
        {
            { "InnerPhase", new List<string>{"InnerPhase", "InnerPhaseThickness", "InnerPhaseVolume", "InnerPhaseSurface"} },
            { "MiddlePhase", new List<string>{"MiddlePhase", "MiddlePhaseThickness", "MiddlePhaseVolume", "MiddlePhaseSurface"} },
            { "MaximumStrokesCount", new List<string>{ "RemainingStrokes", "StrokesAboveMaximum"}},
            { "ExpiryDuration", new List<string>{ "DaysTillExpiry", "ExpiredDays"}},
            { "TempAboveMaxDuration", new List<string>{ "TempAboveMaxValue", "TempAboveMaxDuration"}},
        };

        /// <summary>
        /// Parameter names of the tool, which are not shown when a smart object exists.
        /// </summary>
        private readonly List<string> toolParameterNamesNotToShow = new List<string>
        {
            "SyringeType",
        };


        /// <summary>
        /// Parameter Names of ToolParameters
        /// </summary>
        private readonly List<string> toolParameterNamesHandlingNullValueToNone = new List<string>
        {
            "SyringeType",
            "GenericToolType",
            "GenericToolType",
            "Dilutor",
            "NeedleType",
        };

        /// <summary>
        /// Starts true so the general page is shown first.
        /// </summary>
        private bool isShowingGeneral = true;

        #endregion

        #region Ctor

        public ToolViewModel()
        {
            this.IsTemperatureTool = false;

            // These commands only switch between the general and details pages; the parameter
            // lists stay the same.
            this.ShowGeneralCommand = new RelayCommand(this.ShowGeneral);
            this.ShowDetailsCommand = new RelayCommand(this.ShowDetails);

            this.IsOnePage = false;

            // The handler stays registered with the mediator until Dispose unregisters it.
            EventMediator.Register("MachineObjectChanged", this.ToolViewModel_ModuleDataChangedEvent);

            this.IsToolInHead = false;
            
        }

        private void ShowDetails(Object obj)
        {
            IsShowingGeneral = false;
        }

        private void ShowGeneral(Object obj)
        {
            IsShowingGeneral = true;
        }

        /// <summary>
        /// Event handler for the event, which is raised when
        /// a machine object has changed its state.
        /// </summary>
        /// <param name="e"> ObjectId of the changed MachineObjects</param>
        /// <see cref="EventMediator"/>
        private void ToolViewModel_ModuleDataChangedEvent(object e)
        {
            // A null payload is ignored.
            if (e == null)
                return;

            try
            {

                // A payload of another type throws InvalidCastException, which is logged below and
                // otherwise ignored.
                var args = (MachineObjectEventArgs)e;
                var changedMachineObject = args.ModifiedMachineObject;

                //Check for changed tool
                if (changedMachineObject != null)
                {
                    // Matching is by name; a change to the tool itself or to one of its direct
                    // children is passed to UpdateParameters. Deeper descendants are not matched.
                    if (changedMachineObject.Name.Equals(this.ToolName))
                    {
                        UpdateParameters(changedMachineObject);
                        return;
                    }

                    //Check for changed children of the tool
                    if( changedMachineObject.Parent != null)
                    {
                        if(changedMachineObject.Parent.ObjectName.Equals(this.ToolName))                              
                        {
                            UpdateParameters(changedMachineObject);
                            return;
                        }
                    }
                }
            }
            catch (InvalidCastException ex)
            {
                // Only cast failures are caught here; any other exception reaches the mediator.
                this.logger.Debug(ex);
            }
        }

        /// <summary>
        /// Create a tool in a way that two types of smart syringe parameters (for general page and
        /// for details page) exist. Each smart syringe parameters has to be sort by Index.
        /// </summary>
        /// <param name="toolModule">Object of tool</param>
        /// <param name="smartObject">Object of smart syringe</param>
        internal void CreateTool(IMachineObjectData toolModule, IMachineObjectData smartObject, Guid toolControlGuid)
        {

            // With no tool module, the earlier state is kept, including the parameter list,
            // because clearing happens only after this check.
            if (toolModule == null)
                return;
            toolControlObjectId = toolControlGuid;
            this.ToolObjectGuid = toolModule.ObjectId;

            // Cleared so that calling CreateTool again rebuilds the list instead of adding
            // duplicates.
            this.smartSyringeParameters.Clear();



            this.ToolName = toolModule.Name;

            // Check if the tool has a temperaturce object as a child
            if (toolModule.Children.Any())
            {
                // The tool counts as a temperature tool when a child has the syringe heater
                // description.
                MachineObjectReference temperatureObject = toolModule.Children.FirstOrDefault(x => (x.DescriptionName.Equals("SyringeHeaterDescription")));
                this.IsTemperatureTool = (temperatureObject != null);
            }
            else
            {
                this.IsTemperatureTool = false;
            }

            string smartObjectName = string.Empty;

            // there is a smart syringe
            if (smartObject != null)
            {
                // The smart syringe's description name is passed to the factory for tool
                // parameters as well; it stays empty without a smart syringe.
                smartObjectName = smartObject.DescriptionName;
                this.IsOnePage = false;
                // parameters of SmartSyringe as GeneralParameters 
                foreach (var parameter in smartObject.Parameters)
                {
                    // Smart parameters start in the Mounted group, which is the details page only.
                    // A matching tool parameter below can also put one on the general page. Null
                    // results from the factory are skipped.
                    var smartSyringeParameterViewModelFactory = new SmartSyringeParameterViewModelFactory();
                    var smartParameter =
                        smartSyringeParameterViewModelFactory.Create(smartObjectName, parameter, parameter.ParameterDescription,
                                                                    SmartSyringeGroupEnumeration.Mounted);
                    if (smartParameter != null)
                    {
                        this.smartSyringeParameters.Add(smartParameter);
                    }
                }

                // Runs again after the tool parameters are added, so date pairs that come only
                // from the tool are formatted too.
                this.HandleDateParameters();
            }
            else
            {
                this.IsOnePage = true;
            }

            this.isGeneric = toolModule.MachineObjectDescription.HasParameter(GenericToolType);

            // parameters of tool toolModule
            foreach (var parameter in toolModule.Parameters)
            {


                // Without a smart syringe every tool parameter is added. With one, SyringeType is
                // left out unless the tool is generic.
                if (smartObject == null) addToParams();
                else
                {
                    if (isGeneric)
                    {
                        addToParams();
                    }
                    else if (!toolParameterNamesNotToShow.Contains(parameter.ParameterDescription.Name))
                    {
                        addToParams();
                    }
                }

                // Uses the current loop's parameter; a return here skips only that parameter.
                void addToParams()
                {
                    // The product number could not come out from the tool object of palplus. It should come from the specification of 
                    // the tool object. Because what comes out now is a string that starts with DE: ...
                    // Right now the product number from the tool object is linked directly to the product number from the smart syringe object. 
                    if (parameter.Name.Equals("SmartSpmeProductNumber") || parameter.Name.Equals("SmartSyringeProductNumber") || parameter.Name.Equals("ProductNumber"))
                    {
                        var smartParameterProductNumber = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Contains("ProductNumber"));

                        if (smartParameterProductNumber != null)
                        {
                            smartParameterProductNumber.GeneralIndex = parameter.ParameterDescription.Sort;
                            smartParameterProductNumber.IsVisibleOnGeneral = true;
                            smartParameterProductNumber.Group = SmartSyringeGroupEnumeration.MountedAndDateGeneral;
                            return;
                        }
                    }

                    // A tool parameter with a smart counterpart of the same name is not added
                    // twice. Instead, the smart one is moved to MountedAndDateGeneral so it shows
                    // on both pages.
                    var smartParameter = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Equals(parameter.Name));

                    if (smartParameter != null)
                    {
                        // Only ever clears the general read-only flag, and only when the smart
                        // parameter itself is writable.
                        if (!smartParameter.IsReadOnly)
                            smartParameter.IsReadOnlyOnGeneral = false;

                        // If the tool's description hides this parameter, the smart parameter
                        // stays in Mounted and appears on the details page only.
                        if (SmartSyringeParameterViewModelFactory.IsVisible(parameter.ParameterDescription))
                        {
                            smartParameter.GeneralIndex = parameter.ParameterDescription.Sort;
                            smartParameter.Group = SmartSyringeGroupEnumeration.MountedAndDateGeneral;
                            smartParameter.IsVisibleOnGeneral = true;
                        }
                    }
                    else 
                    {
                        // Tool-only parameters go to NotMounted, which is the general page only. Null
                        // results from the factory are skipped, as for smart parameters.
                        SmartSyringeParameterViewModelFactory factory = new SmartSyringeParameterViewModelFactory();
                        ISmartSyringeParameter viewModelParameter = factory.Create(smartObjectName, parameter,
                           parameter.ParameterDescription, SmartSyringeGroupEnumeration.NotMounted);
                        if (viewModelParameter != null)
                        {
                            viewModelParameter.IsVisibleOnGeneral = SmartSyringeParameterViewModelFactory.IsVisible(parameter.ParameterDescription);
                            this.smartSyringeParameters.Add(viewModelParameter);
                        }
                    }
                }
            }

            this.HandleDateParameters();
            

            // Must run after both sources are merged: dependent parameters can come from either
            // one, and this overrides the general-page visibility set above.
            this.HandlingParameterVisibility();

            // Notifying a lot of viewmodels.
            this.OnPropertyChanged(() => this.DetailsToolParameters);
            this.OnPropertyChanged(() => this.GeneralToolParameters);
            this.OnPropertyChanged(() => this.IsOnePage);
            this.OnPropertyChanged(() => this.IsToolInHead);
        }

        /// <summary>
        /// Sets the date in a specific userfriendly format to date parameters.
        /// </summary>
        private void HandleDateParameters()
        {
            foreach (var isoDateParameterName in this.isoDateParameterNames)
            {
                var isoDateParameter = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Equals(isoDateParameterName));

                if (isoDateParameter != null)
                {
                    // Drops the "Iso" suffix, so "FirstUsageDateIso" formats into
                    // "FirstUsageDate".
                    string dateParameterName = isoDateParameterName.Substring(0, isoDateParameterName.Length - 3);
                    var toBePaintedDateParameter = this.smartSyringeParameters.FirstOrDefault(p => p.ParameterDescription.Name.Equals(dateParameterName));

                    if (toBePaintedDateParameter != null)
                    {
                        var isoDate = isoDateParameter.ParameterValue;

                        try
                        {
                            var culture = CultureInfo.CurrentCulture;
                            // The value must be a string, and parsing uses the current culture. It
                            // is shown as a two-digit day, the culture's abbreviated month name
                            // and a four-digit year, separated by hyphens.
                            var parsedDate = DateTime.Parse((string)isoDate);
                            toBePaintedDateParameter.ParameterValue = parsedDate.ToString("dd-MMM-yyyy", culture);
                        }
                        catch (Exception ex)
                        {
                            // On failure the display parameter keeps its previous value.
                            this.logger.Debug(string.Format("Error transforming date of Parameter {0}. " + ex.Message, isoDateParameter));
                        }
                    }
                }
            }
        }

        #endregion Ctor

        #region Properties

        public RelayCommand ShowGeneralCommand { get; private set; }

        public RelayCommand ShowDetailsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the temperature tool.
        /// </summary>
        /// <value>
        /// The temperature tool value.
        /// </value>
        public bool IsTemperatureTool
        {
            get
            {
                return this.isTemperatureTool;
            }
            set
            {
                this.isTemperatureTool = value;
                this.OnPropertyChanged("IsTemperatureTool");
            }
        }

        public string ToolNotMountedMessage
        {
            get
            {
                // A missing resource yields an empty string rather than null.
                var resourceObject = TerminalResources.ResourceManager.GetString("SmartSyringeNotMountedWarning");
                return string.IsNullOrEmpty(resourceObject) ? string.Empty : resourceObject;
            }
        }

        /// <summary>
        /// Gets or sets the name of the tool.
        /// </summary>
        public string ToolName
        {
            get
            {
                return this.toolName;
            }
            set
            {
                this.toolName = value;
                this.OnPropertyChanged("ToolName");
                this.OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Gets or sets the tool object unique identifier.
        /// </summary>
        /// <value>
        /// The tool object GUID.
        /// </value>
        public Guid ToolObjectGuid { get; set; }

        /// <summary>
        /// Gets the tool control object unique identifier.
        /// </summary>
        /// <value>
        /// The tool control object GUID.
        /// </value>
        public Guid ToolControlObjectGuid
        {
            get
            {
                return this.toolControlObjectId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is one page.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is one page; otherwise, <c>false</c>.
        /// </value>
        public bool IsOnePage
        {
            get
            {
                return this.isOnePage;
            }
            private set
            {
                this.isOnePage = value;
                this.OnPropertyChanged("IsOnePage");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            // Stays hidden until a tool name is set.
            get { return !string.IsNullOrEmpty(this.ToolName); }
        }

        /// <summary>
        /// Detect if the tool is mounted in the head or not
        /// </summary>
        public bool IsToolInHead
        {
            get
            {
                return this.isToolInHead;
            }
            set
            {
                this.isToolInHead = value;
                this.OnPropertyChanged("IsToolInHead");
            }
        }

        /// <summary>
        /// Gets filtered list of parameters where SmartSyringeGroupEnumeration is equal to Mounted or MountedAndDateGeneral.
        /// </summary>
        public IEnumerable<ISmartSyringeParameter> DetailsToolParameters
        {
            get
            {
                // Temperature parameters are left out unless the tool has a heater child. Ties in
                // DetailsIndex are ordered by display name.
                if (this.IsTemperatureTool)
                    return this.smartSyringeParameters.Where(p => (p.Group == SmartSyringeGroupEnumeration.Mounted
                        || p.Group == SmartSyringeGroupEnumeration.MountedAndDateGeneral) && p.IsVisible).OrderBy(x => x.DetailsIndex).ThenBy(x => x.DisplayName);
                else
                    return this.smartSyringeParameters.Where(p => (p.Group == SmartSyringeGroupEnumeration.Mounted
                        || p.Group == SmartSyringeGroupEnumeration.MountedAndDateGeneral) && !p.IsTemperatureParameter
                        && p.IsVisible).OrderBy(x => x.DetailsIndex).ThenBy(x => x.DisplayName);
            }
        }

        /// <summary>
        /// Gets filtered list of parameters where SmartSyringeGroupEnumeration is equal to NotMounted or MountedAndDateGeneral.
        /// </summary>
        public IEnumerable<ISmartSyringeParameter> GeneralToolParameters
        {
            get
            {
                // Null entries are skipped. Only IsVisibleOnGeneral is checked here, while the
                // details list checks IsVisible.
                return this.smartSyringeParameters.Where(p =>
                 {
                     if (p != null)
                     {
                         if (p.Group == SmartSyringeGroupEnumeration.NotMounted
                             || p.Group == SmartSyringeGroupEnumeration.MountedAndDateGeneral)
                         {
                             return (p.IsVisibleOnGeneral);
                         }
                     }

                    return false;
                 }).OrderBy(x => x.GeneralIndex).ThenBy(x => x.DisplayName);
            }
        }

        public bool IsShowingGeneral
        {
            get
            {
                return isShowingGeneral;
            }
            set
            {
                isShowingGeneral = value;
                OnPropertyChanged("IsShowingGeneral");
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// According to the condition condition, decides whether a parameter is visible or not.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="visiblityCondition">Condition on which is the visibleOnGeneral set to true or false.</param>
        private void SetParameterVisibility(string name, bool visiblityCondition)
        {
            // Only the first parameter with this name is changed; an unknown name does nothing.
            var smartSyringeParameter = this.smartSyringeParameters.FirstOrDefault(x => x.ParameterDescription.Name.Equals(name));

            if (smartSyringeParameter != null)
            {
                if (visiblityCondition)
                {
                    smartSyringeParameter.IsVisibleOnGeneral = true;
                    smartSyringeParameter.IsVisible = true;
                    return;
                }

                smartSyringeParameter.IsVisibleOnGeneral = false;
                smartSyringeParameter.IsVisible = false;
            }
        }

        /// <summary>
        /// Set visibility of ParameterNames.
        /// </summary>
        private void HandlingParameterVisibility()
        {
            // Some keys list themselves among their dependents, for example InnerPhase and
            // TempAboveMaxDuration. The controlling parameter is then hidden by its own value as
            // well.
            foreach (var changeVisibilityParameterName in this.toChangeVisibilityParameterNamesAll)
            {
                var parameter = this.smartSyringeParameters
                                .FirstOrDefault(x => x.ParameterDescription.Name
                                .Equals(changeVisibilityParameterName.Key));
                if (parameter != null)
                {
                    foreach (var changeDependentParam in changeVisibilityParameterName.Value)
                    {
                        // Any other parameter type leaves the condition false, which hides every
                        // dependent.
                        bool visiblityCondition = false;

                        // Visible means a non-empty string, a non-zero integer or true. For
                        // example, MaximumStrokesCount of 0 hides RemainingStrokes and
                        // StrokesAboveMaximum.
                        if (parameter is StringSyringeParameterViewModel)
                        {
                            visiblityCondition = !string.IsNullOrEmpty( (string)parameter.ParameterValue ) ;
                        }
                        else if (parameter is IntegerSyringeParameterViewModel)
                        {
                            visiblityCondition = (int)parameter.ParameterValue != 0;
                        }
                        else if (parameter is BooleanSyringeParameterViewModel)
                        {
                            visiblityCondition = (bool)parameter.ParameterValue;
                        }

                        // Sets both the general and details visibility of the dependent.
                        SetParameterVisibility(changeDependentParam, visiblityCondition);
                    }
                }
            }
        }

        /// <summary>
        /// A function, which is fired when tool is being disposed.
        /// </summary>
        public void Dispose()
        {
            // Must be called to detach this instance from machine change events.
            EventMediator.Unregister("MachineObjectChanged", this.ToolViewModel_ModuleDataChangedEvent);
        }

        #endregion Methods
    }
}
