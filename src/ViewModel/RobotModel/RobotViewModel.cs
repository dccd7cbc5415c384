/*
 * Feeds a WPF 3D robot view, a sorted tool-location list and a temperature parameter list from the
 * machine data and status services. Initilaize stores the service factory, and Connect clears any
 * earlier state and then runs InitializeModel. InitializeModel collects robot arms, builds the
 * scene on the dispatcher, gathers data publishers, opens axis, temperature and status feeds and
 * lists every tool. Feed callbacks and service events may arrive on any thread, and they change
 * the bound collections and the 3D heads only through synchronous Dispatcher.Invoke calls.
 * CreateScene passes the robot the viewport stored by Initialize(viewport), so that call has to
 * come before Connect if the scene is to have a viewport. Disconnect removes the feeds and
 * handlers, and Dispose unhooks the handlers that Initilaize and CreateScene attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base;
using Telbezo.Palplus.Integration.Controls.Interaction;
using Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel;
using Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel;
using Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel;
using Telbezo.Palplus.Integration.Driver.Controls;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Remote;
using Telbezo.Palplus.PalPlusObjects;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using NLog;

namespace Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel
{
    /// <summary>
    /// Implements the status monitor module lifecycle (Initilaize, Connect, Disconnect) plus
    /// IDisposable, and keeps its state in the fields below between calls.
    /// </summary>
    public class RobotViewModel : ViewModelBase, IStatusMonitorModule, IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(RobotViewModel).FullName);
        /// <summary>
        /// Shared by all instances and created once, when the type initializes, from a pack URI
        /// that resolves to a resource in the PalPlusControls assembly.
        /// </summary>
        internal static BitmapImage RobotImage = new BitmapImage(new Uri("pack://application:,,,/PalPlusControls;component/Resources/robot.png"));
        private IServiceFactory serviceFactory;
        private IMachineDataService dataService;
        private IMachineStatusService statusService;
        private Viewport3D viewport;
        private Robot robot;
        /// <summary>
        /// Changed only inside Dispatcher.Invoke (GetAllTools, UpdateTool, ClearStatus), and
        /// exposed sorted through AllToolLocations.
        /// </summary>
        private readonly ObservableCollection<SmartToolViewModel> allToolLocations;
        /// <summary>
        /// Raised by UpdateCameraPosition when CreateScene has built a robot.
        /// </summary>
        internal event EventHandler<CameraPositionChangedEventArgs> CameraPositionChanged;
        /// <summary>
        /// Holds one temperature DataParameter per data logger id. Entries are added by
        /// HandleTemperatureUpdate, removed by OnToolChanged and emptied by ClearStatus.
        /// </summary>
        private readonly ObservableCollection<DataParameter> parameters = new ObservableCollection<DataParameter>();
        /// <summary>
        /// Data publishers keyed by ObjectId. A temperature packet creates a parameter only if its
        /// logger id is in this dictionary. OnToolChanged removes entries for a changed tool's
        /// children and adds new ones when it receives ToolChangeEventArgs.Empty.
        /// </summary>
        private readonly IDictionary<Guid, IMachineObjectData> dataLoggers = new Dictionary<Guid, IMachineObjectData>();
        /// <summary>
        /// Stays at this text until a connection progress or status message replaces it.
        /// </summary>
        private string statusMessage = "Disconnected";
        /// <summary>
        /// Holds only the non-negative ids returned by AddDataLoggingSubscription. Disconnect
        /// removes each of them. If the list is still empty after InitializeModel, the status
        /// message reports that monitoring is impossible.
        /// </summary>
        private readonly List<int> subscriptions = new List<int>();
        /// <summary>
        /// Held by the temperature handler and by OnToolChanged while they read or change
        /// dataLoggers and parameters.
        /// </summary>
        private object dataLoggersLock = new object();
        /// <summary>
        /// Filled by InitializeModel from the plain, RSI and LSI arm descriptions, in that order.
        /// Its count decides HasLeftHead and HasRightHead.
        /// </summary>
        private readonly List<RobotArmModel> robotArms = new List<RobotArmModel>();

        /// <summary>
        /// Every later collection change and the scene creation are marshalled onto this
        /// dispatcher.
        /// </summary>
        public RobotViewModel(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            allToolLocations = new ObservableCollection<SmartToolViewModel>();
        }

        public IEnumerable<SmartToolViewModel> AllToolLocations
        {
            // Each read builds a new lazy query, so every enumeration re-sorts the current
            // contents by SortIndex and then by DisplayLocation. Bindings pick up changes when
            // AllToolLocations is raised.
            get { return allToolLocations.OrderBy(x => x.SortIndex).ThenBy(x => x.DisplayLocation); }
        }

        private Dispatcher Dispatcher { get; set; }

        public bool IsCameraFloating
        {
            get
            {
                return false;
            }
        }

        private void ClearStatus()
        {
            // Subscription ids and arms are dropped on the calling thread. The bound collections
            // are cleared on the dispatcher because WPF collection views require it. robot is
            // detached but keeps its reference.
            subscriptions.Clear();
            robotArms.Clear();
            // Invoke waits until the dispatcher has run the clear, so Connect goes on to
            // InitializeModel only with empty collections.
            Dispatcher.Invoke(new Action(() =>
                                         {
                                             dataLoggers.Clear();
                                             parameters.Clear();
                                             allToolLocations.Clear();
                                             if (robot != null)
                                             {
                                                 robot.Detach();
                                             }
                                         }));
        }

        /// <summary>
        /// Stores the factory used by every later service lookup. The remote service is looked up
        /// with as, so when it is missing no connection progress text ever reaches StatusMessage.
        /// </summary>
        void IStatusMonitorModule.Initilaize(IServiceFactory factory)
        {
            serviceFactory = factory;
            var remoteService = serviceFactory.GetService(typeof(IMachineRemoteService)) as IMachineRemoteService;
            if (remoteService != null)
            {
                remoteService.ConnectionProgressUpdated += HandleConnectionProgressUpdate;
            }
        }

        public bool IsAvailable
        {
            get
            {
                // True only after Initilaize has supplied a factory that can provide the machine
                // data service.
                return serviceFactory != null && serviceFactory.GetService(typeof(IMachineDataService)) != null;
            }
        }

        void IStatusMonitorModule.Connect()
        {
            // Clearing first lets a reconnect start from empty lists and detaches the previous
            // robot before a new scene is built.
            try
            {
                ClearStatus();

                InitializeStatus();
                InitializeModel();
            }
            finally
            {
                // Raised in finally, so bindings re-read IsConnected even when an exception that
                // InitializeModel does not catch escapes.
                OnPropertyChanged(() => IsConnected);
            }
        }

        private void InitializeStatus()
        {
        }

        Guid CdsId { get; set;}

        public bool HasLeftHead
        {
            get
            {
                // One arm is enough for a left head, and a right head needs at least two. For
                // example, one arm gives left true and right false, and two arms give both true.
                return robotArms.Count >= 1;
            }
        }

        public bool HasRightHead
        {
            get
            {
                return robotArms.Count > 1;
            }
        }

        /// <summary>
        /// Runs its steps in a fixed order: arms, DriveX lengths, scene, data publishers, three
        /// feeds, tools. A PalException or CommunicationException at any step is logged and skips
        /// every step after it.
        /// </summary>
        private void InitializeModel()
        {
            try
            {
                dataService = (IMachineDataService)serviceFactory.GetService(typeof(IMachineDataService));
                statusService = (IMachineStatusService)serviceFactory.GetService(typeof(IMachineStatusService));

                // Both handlers are attached on every Connect, and Disconnect detaches them.
                statusService.StatusMessageChanged += HandleStatusMessageChanged;

                dataService.MachineObjectChanged += DataService_MachineObjectChanged;
                // This client id is passed with each of the three feed subscriptions below.
                Guid id = serviceFactory.GetService<IMachineControlService>().ClientId;

                var robotArmObjects = dataService.GetMachineObjects(MachineObjectReference.FromDescription("RobotArmDescription"), ParameterFragment.Description, false);
                foreach (IMachineObjectData moData in robotArmObjects)
                {
                    robotArms.Add(new RobotArmModel(moData));
                }

                robotArmObjects = dataService.GetMachineObjects(MachineObjectReference.FromDescription("RobotArmRsiDescription"), ParameterFragment.Description, false);
                foreach (IMachineObjectData moData in robotArmObjects)
                {
                    robotArms.Add(new RobotArmModel(moData));
                }

                robotArmObjects = dataService.GetMachineObjects(MachineObjectReference.FromDescription("RobotArmLsiDescription"), ParameterFragment.Description, false);
                foreach (IMachineObjectData moData in robotArmObjects)
                {
                    robotArms.Add(new RobotArmModel(moData));
                }

                // For each arm that has an X drive, the drive's value fragment is read and
                // AxisLengthDriveX is set to AxisLength plus 0.11. For example, an AxisLength of
                // 0.8 gives 0.91. If the object does not convert to a DriveX, the arm's length
                // stays unset.
                foreach (var arm in robotArms)
                {
                    if (arm.DriveX != null)
                    {
                        DriveX driveX = dataService.GetMachineObject(arm.DriveX, ParameterFragment.Value).ToModelObject<DriveX>();
                        if (driveX != null)
                        {
                            //Distance from  AxisLength is relative to left end of drive.
                            arm.AxisLengthDriveX = (double)driveX.AxisLength.Value + 0.11;
                        }
                    }
                }

                // Runs CreateScene directly when already on the dispatcher thread, and otherwise
                // through a synchronous Invoke. Either way the robot exists before the feeds below
                // start delivering packets to it.
                if (robotArms.Any())
                {
                    if (Dispatcher.CheckAccess())
                    {
                        CreateScene();
                    }
                    else
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, (Action)CreateScene);
                    }
                }

                // Duplicate ObjectIds returned by the query are skipped, so each publisher appears
                // once.
                foreach (var dataLogger in dataService.GetMachineObjects(MachineObjectReference.FromCapability("IDataPublisher"), ParameterFragment.Description, true))
                {
                    if (!dataLoggers.ContainsKey(dataLogger.ObjectId))
                    {
                        dataLoggers.Add(dataLogger.ObjectId, dataLogger);
                    }
                }

                var axisSubscription = new StatusSubscriptionData(DataLoggerEndpoint.CreateLocal(HandleAxisPositionUpdate, true), SubscriptionTopics.Parameter);
                var subscriptionId = statusService.AddDataLoggingSubscription(id, axisSubscription);
                // A negative id is not stored, so Disconnect never tries to remove it and it does
                // not count toward the check at the end.
                if (subscriptionId >= 0)
                {
                    subscriptions.Add(subscriptionId);
                }
                var temperatureSubscription = new StatusSubscriptionData(DataLoggerEndpoint.CreateLocal(HandleTemperatureUpdate, false), SubscriptionTopics.Temperature);
                subscriptionId = statusService.AddDataLoggingSubscription(id, temperatureSubscription);
                if (subscriptionId >= 0)
                {
                    subscriptions.Add(subscriptionId);
                }
                var statusSubscription = new StatusSubscriptionData(DataLoggerEndpoint.CreateLocal(HandleStatusUpdate, true), SubscriptionTopics.Status);
                subscriptionId = statusService.AddDataLoggingSubscription(id, statusSubscription);
                if (subscriptionId >= 0)
                {
                    subscriptions.Add(subscriptionId);
                }
                // Runs only if the feeds were set up without an exception, because a caught
                // exception skips every remaining step.
                GetAllTools();

                // Raised because robotArms was refilled above.
                OnPropertyChanged(() => HasLeftHead);
                OnPropertyChanged(() => HasRightHead);
            }
            catch (PalException pe)
            {
                logger.ErrorException("Could not initialize StatusMonitor", pe);
            }
            catch (CommunicationException ce)
            {
                logger.ErrorException("Could not initialize StatusMonitor", ce);
            }
            // Also true when an exception was thrown before the first subscription was added.
            if (subscriptions.Count == 0)
            {
                StatusMessage = "Cannot monitor status of the instrument.";
            }
        }

        /// <summary>
        /// The tool query runs on the calling thread, and the view models are built and added on
        /// the dispatcher. For each tool, GetDisplayLocation sets Parent and IsToolInHead on the
        /// blank view model, and CreateSmartToolViewModel then fills in its Tool.
        /// </summary>
        private void GetAllTools()
        {
            IEnumerable<IMachineObjectData> allTools = dataService.GetMachineObjects(MachineObjectReference.FromCapability("ITool"), ParameterFragment.Description, true);
            Dispatcher.Invoke(() =>
            {
                foreach (var tool in allTools)
                {
                    SmartToolViewModel toolDummy = new SmartToolViewModel();
                    string displayLocation = GetDisplayLocation(string.Empty, tool, toolDummy, false);
                    var smartTool = CreateSmartToolViewModel(tool, toolDummy);
                    smartTool.DisplayLocation = displayLocation;
                    allToolLocations.Add(smartTool);
                }
                OnPropertyChanged(() => AllToolLocations);
            });
        }

        // get tools inside robot, syringe heater, upper tool position
        private string GetDisplayLocation(string displayName, IMachineObjectData objectData, SmartToolViewModel smartToolViewModel, bool resetParent)
        {
            // Walks up the parent chain recursively and puts each parent's Name in front with a
            // colon. Only the direct parent is stored as Parent: the first call sets it when
            // Parent is empty or resetParent is true, and the recursive calls pass false. For
            // example, a tool under head H, under arm A with no parent: the path becomes "H", then
            // "A:H", and A's IRobotArm capability then returns just "A" and marks the tool as in
            // the head. A parent that cannot be fetched yields an empty string.
            if(objectData != null && objectData.Parent != null)
            {
                var parentObjectData = dataService.GetMachineObject(objectData.Parent);
                if(parentObjectData == null)
                {
                    return string.Empty;
                }
                string newDisplayName = parentObjectData.Name;
                string newlocation = string.IsNullOrEmpty(displayName) ? newDisplayName : newDisplayName + ":" + displayName;
                if(smartToolViewModel.Parent == null || resetParent)
                {
                    smartToolViewModel.Parent = parentObjectData;
                }
                return GetDisplayLocation(newlocation, parentObjectData, smartToolViewModel, false);
            }
            else if(objectData != null && objectData.MachineObjectDescription.HasCapability("IRobotArm"))
            {
                smartToolViewModel.Tool.IsToolInHead = true;
                return objectData.Name;
            }
            // Reached for a null object or a top object that is not a robot arm. The accumulated
            // path is returned unchanged.
            return displayName;
        }

        /// <summary>
        /// Runs entirely on the dispatcher and chooses a branch by capability: ITool, IParkSlot, or
        /// tool control. An object that matches none of them only causes AllToolLocations to be
        /// raised.
        /// </summary>
        private void UpdateTool(IMachineObjectData objectData)
        {
            Dispatcher.Invoke(() =>
            {
                if (objectData.MachineObjectDescription.HasCapability("ITool"))
                {
                    var existingTool = allToolLocations.FirstOrDefault(x => x.Tool.ToolObjectGuid.Equals(objectData.ObjectId));
                    if(existingTool != null)
                    {
                        // For a listed tool, a smart syringe or SPME child makes it return at once
                        // with nothing changed and no notification. A listed tool with no children
                        // is left as it is.
                        if (objectData.Children.Any())
                        {
                            IMachineObjectData smartSyringe = null;
                            var smartSyringeReference = objectData.Children.FirstOrDefault(x => x.DescriptionName.Equals("SmartSpmeDescription") || x.DescriptionName.Equals("SmartSyringeDescription"));
                            if (smartSyringeReference != null)
                            {
                                //restore stripped tools (tools with nested syringes only get updated when they are hot tools and get restored for GUI)
                                return;
                            }
                            // smartSyringe is always null at this point. The tool is rebuilt from
                            // the new data, and its location and direct parent are recomputed with
                            // resetParent set.
                            existingTool.Tool.CreateTool(objectData, smartSyringe, objectData.Parent.ObjectId);
                            existingTool.DisplayLocation = GetDisplayLocation(string.Empty, objectData, existingTool, true);
                        }
                    }
                    else
                    {
                        // A tool that is not yet listed is added with a freshly computed location.
                        var newtoolDummy = new SmartToolViewModel();
                        var displayName = GetDisplayLocation(string.Empty, objectData, newtoolDummy, true);
                        var smartTool = CreateSmartToolViewModel(objectData, newtoolDummy);
                        smartTool.DisplayLocation = displayName;

                        allToolLocations.Add(smartTool);
                    }
                }

                else if (objectData.MachineObjectDescription.HasCapability("IParkSlot"))
                {
                    // The slot's first child is treated as the parked tool. A listed tool gets the
                    // location "slot parent name:slot name", for example "Tray1:Slot3", takes the
                    // slot as its Parent and is marked as not in the head.
                    if(objectData.Children.Any())
                    {
                        var existingPark = allToolLocations.FirstOrDefault(x => x.Tool.ToolObjectGuid.Equals(objectData.Children.First().ObjectId));
                        if(existingPark != null)
                        {
                            existingPark.DisplayLocation = objectData.Parent.ObjectName + ":" + objectData.Name;
                            existingPark.Parent = objectData;
                            existingPark.Tool.IsToolInHead = false;
                        }
                        else
                        {
                            //create new dummy
                            var toolDummy = new SmartToolViewModel();
                            // The parked tool is not listed yet, so it is fetched by id and added.
                            var tool = dataService.GetMachineObject(objectData.Children.First().ObjectId, ParameterFragment.Description);
                            string displayLoc = GetDisplayLocation(string.Empty, tool, toolDummy, true);
                            var realTool = CreateSmartToolViewModel(tool, toolDummy);
                            realTool.DisplayLocation = displayLoc;
                            allToolLocations.Add(realTool);
                        }
                    }
                    else
                    {
                        //remove existing
                        var existingTool = allToolLocations.FirstOrDefault(x => x.Parent != null && x.Parent.ObjectId.Equals(objectData.ObjectId));
                        if(existingTool != null)
                        {
                            allToolLocations.Remove(existingTool);
                            existingTool.Tool.Dispose();
                        }
                    }
                }
                else if (objectData.MachineObjectDescription.HasCapability("IToolControl") || 
                    objectData.MachineObjectDescription.DescriptionName.Equals("ToolControlDescription"))
                {
                    // The tool control's first child is the tool in the head. Any listed entry for
                    // that tool is removed and disposed, and a new entry is added that shows the
                    // control's parent ObjectName and has the control as its Parent.
                    if(objectData.Children.Any())
                    {
                        // remove dummy tool in robot
                        var existingTool = allToolLocations.FirstOrDefault(x => x.Tool.ToolObjectGuid.Equals(objectData.Children.First().ObjectId));
                        if(existingTool != null)
                        {
                            allToolLocations.Remove(existingTool);
                            existingTool.Tool.Dispose();
                        }
                        // insert real tool
                        IMachineObjectData child = dataService.GetMachineObject(objectData.Children.First(), ParameterFragment.Description, true);
                        var newtoolDummy = new SmartToolViewModel();
                        string displayName = objectData.Parent.ObjectName;
                        newtoolDummy.Parent = objectData;
                        newtoolDummy.Tool.IsToolInHead = true;
                        var realTool = CreateSmartToolViewModel(child, newtoolDummy);
                        realTool.DisplayLocation = displayName;
                        allToolLocations.Add(realTool);
                    }
                    else
                    {
                        // ignore tool removal here: will get restored with tool object update
                        return;
                    }
                }
                // Raised so bindings re-read the sorted view after any change above.
                OnPropertyChanged(()=> AllToolLocations);
            });
        }

        /// <summary>
        /// Only forwards non-null events to EventMediator under the name "MachineObjectChanged". It
        /// does not touch the tool list itself.
        /// </summary>
        private void DataService_MachineObjectChanged(object sender, MachineObjectEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            EventMediator.NotifySubscribers("MachineObjectChanged", e);
        }
        /// <summary>
        /// Fetches the tool again by reference and looks for a smart syringe or SPME child, which
        /// it fetches and passes along, and a syringe heater child, which marks it as a temperature
        /// tool. The tool object must have a Parent for its id. A null tool object returns the view
        /// model without a Tool update.
        /// </summary>
        private SmartToolViewModel CreateSmartToolViewModel(IMachineObjectData toolObject, SmartToolViewModel smartToolViewModel)
        {
            IMachineObjectData syringe = null;
            bool isTemperatureTool = false;
            if(toolObject != null)
            {
                IMachineObjectData toolData = dataService.GetMachineObject(toolObject.GetReference());
                Guid parentObjectId = Guid.Empty;
                if(toolData != null)
                {
                    var smartSyringe = toolData.Children.FirstOrDefault(x => x.DescriptionName.Equals("SmartSyringeDescription") || x.DescriptionName.Equals("SmartSpmeDescription"));
                    if(smartSyringe != null)
                    {
                        syringe = dataService.GetMachineObject(smartSyringe);
                    }
                    var syringeHeater = toolData.Children.FirstOrDefault(x => x.DescriptionName.Equals("SyringeHeaterDescription"));
                    isTemperatureTool = syringeHeater != null;
                }
                parentObjectId = toolObject.Parent.ObjectId;
                smartToolViewModel.Tool.IsTemperatureTool = isTemperatureTool;
                smartToolViewModel.Tool.CreateTool(toolData, syringe, parentObjectId);
            }
            return smartToolViewModel;
        }
        void IStatusMonitorModule.Disconnect()
        {
            var remote = (IMachineRemoteService)serviceFactory.GetService(typeof(IMachineRemoteService));
            // Nothing happens, not even ClearStatus, without a remote service or before Connect.
            // Feed subscriptions are removed only over a live connection; after a dropped one the
            // handlers are still removed. ClearStatus in finally runs even when removing
            // subscriptions fails.
            if (remote != null && statusService != null)
            {
                try
                {
                    foreach (var subscription in subscriptions)
                    {
                        if (subscription >= 0 && remote.IsConnected)
                        {
                            statusService.RemoveDataLoggingSubscription(subscription);
                        }
                    }
                    statusService.StatusMessageChanged -= HandleStatusMessageChanged;

                    dataService.MachineObjectChanged -= DataService_MachineObjectChanged;

                    // Each listed tool is disposed before ClearStatus in finally empties the list.
                    // An exception thrown earlier in the try skips this loop, but the list is
                    // still cleared.
                    foreach (var tool in AllToolLocations)
                    {
                        tool.Tool.Dispose();
                    }
                }

                catch (PalException p)
                {
                    Trace.TraceError(p.Message, p);
                }
                catch (TimeoutException t)
                {
                    Trace.TraceError(t.Message, t);
                }

                catch (CommunicationException cex)
                {
                    Trace.TraceError(cex.Message, cex);
                }
                finally
                {
                    ClearStatus();
                }
            }            
        }

        /// <summary>
        /// Needs an arm flagged as left. Without one, no robot is built and the obstacle and camera
        /// steps are skipped as well. The robot gets the "RobotBasic" visual's interaction model,
        /// the stored viewport, the arms and the data service, and every head's tool change event
        /// is routed to OnToolChanged.
        /// </summary>
        private void CreateScene()
        {
            var leftHead = robotArms.FirstOrDefault(p=>p.IsRobotArmLeft);
            if(leftHead == null )
            {
                return;
            }

            ModelVisual3D robotModel = VisualFactory.CreateVisual("RobotBasic");

            if (robotModel != null)
            {
                InteractionModel interactionModel = InteractionFactory.GetInteractionModels(robotModel).FirstOrDefault(candidate => candidate.InteractionRoot == "RobotBasic");

                robot = new Robot();
                robot.Initialize(viewport, interactionModel, robotArms, dataService);
                robot.ToolUpdateChangedParametersEvent += OnToolUpdateChangedParameters;

                foreach (var head in robot.RobotHeads)
                {
                    head.ToolChangedEvent += OnToolChanged;
                }
            }

            UpdateObstacles();
            UpdateCameraPosition();
        }

        /// <summary>
        /// Only tools that are already listed are refreshed. Updates for unknown tools are ignored
        /// here.
        /// </summary>
        private void OnToolUpdateChangedParameters(object sender, ToolUpdatedChangeParametersEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Tool != null && AllToolLocations.FirstOrDefault(x => x.Tool.ToolObjectGuid.Equals(e.Tool.ObjectId)) != null)
            {
                UpdateTool(e.Tool);
            }
        }

        private void UpdateToolInSlotOrParkstation(Guid objectId)
        {
            // Only tools not yet listed are fetched, so repeated ToolPresent packets for a known
            // tool cost no service call. The list is read on the dispatcher, which changes it.
            if (Dispatcher.Invoke(() => AllToolLocations.FirstOrDefault(x => x.Tool.ToolObjectGuid.Equals(objectId))) == null)  // try to find in tool in slot/park station, if not yet listed in AllToolLocations
            {
                // A tool id the data service cannot resolve is dropped without a list change.
                var tool = dataService.GetMachineObject(objectId, ParameterFragment.Description);
                if (tool != null)
                {
                    UpdateTool(tool);
                }
            }
        }

        /// <summary>
        /// The camera position is derived from the robot's LengthX. The event is raised only when
        /// something has subscribed to it.
        /// </summary>
        private void UpdateCameraPosition()
        {
            CameraPosition position = new CameraPosition(robot.LengthX);

            if (CameraPositionChanged != null)
            {
                CameraPositionChanged(this, new CameraPositionChangedEventArgs() { CameraPosition = position });
            }
        }

        /// <summary>
        /// Works on a snapshot of the obstacles. An obstacle is drawn only when no robot module
        /// refers to its owner's root object id. The root id is looked up again for each module
        /// compared, and a failed lookup yields Guid.Empty.
        /// </summary>
        private void UpdateObstacles()
        {
            foreach(var iteratedObstacle in dataService.GetObstacles().ToList())
            {
                if (!robot.Modules.Select(module => new {module, rootId = GetRootObjectId(iteratedObstacle.Owner) }).Where(e => e.module.MachineObjectReference != null && e.module.MachineObjectReference.ObjectId == e.rootId).Select(e => e.module).Any())
                {
                    ShowObstaclesForUnknownModules(iteratedObstacle);
                }
            }
        }

        /// <summary>
        /// The parent visual applies the matrix, which maps a point (x, y, z) to (x, -z, y). The
        /// child element is translated by the cuboid center plus (0, 0.05, -0.25). For example, a
        /// center of (0.2, 0.3, 0.1) gives an offset of (0.2, 0.35, -0.15), which ends up at (0.2,
        /// 0.15, 0.35).
        /// </summary>
        private void ShowObstaclesForUnknownModules(InaccessibleSpaceData obstacle)
        {
            ModelVisual3D modelVisual = new ModelVisual3D();

            //Set orientationcube in correct position.
            modelVisual.Transform = new MatrixTransform3D(new Matrix3D(1, 0, 0, 0,
                                                                        0, 0, 1, 0,
                                                                        0, -1, 0, 0,
                                                                        0, 0, 0, 1));

            robot.AttachVisual.Children.Add(modelVisual);

            ObstacleElement obstacleElement = new ObstacleElement(obstacle, true);
            modelVisual.Children.Add(obstacleElement);

            Vector center = obstacle.Cuboid.Center;
            Vector3D offset = new Vector3D(center.X, center.Y, center.Z);

            //Compensate for offset errors of models.
            offset += new Vector3D(0, 0.05, -0.25);
            obstacleElement.Transform = new TranslateTransform3D(offset);
        }

        /// <summary>
        /// ConditionalAttribute keeps calls to this method only in builds that define DEBUG. It
        /// matches ShowObstaclesForUnknownModules except for the second ObstacleElement argument.
        /// </summary>
        [Conditional("DEBUG")]
        private void ShowObstaclesForKnownModules(InaccessibleSpaceData obstacle)
        {
            ModelVisual3D modelVisual = new ModelVisual3D();

            //Set orientationcube in correct position.
            modelVisual.Transform = new MatrixTransform3D(new Matrix3D(1, 0, 0, 0,
                                                                        0, 0, 1, 0,
                                                                        0, -1, 0, 0,
                                                                        0, 0, 0, 1));

            robot.AttachVisual.Children.Add(modelVisual);

            ObstacleElement obstacleElement = new ObstacleElement(obstacle, false);
            modelVisual.Children.Add(obstacleElement);

            Vector center = obstacle.Cuboid.Center;
            Vector3D offset = new Vector3D(center.X, center.Y, center.Z);

            //Compensate for offset errors of models.
            offset += new Vector3D(0, 0.05, -0.25);
            obstacleElement.Transform = new TranslateTransform3D(offset);
        }

        /// <summary>
        /// Returns the root node's ObjectId of the reference's object tree. A PalException is
        /// logged at debug level and gives Guid.Empty. Other exceptions propagate to the caller.
        /// </summary>
        private Guid GetRootObjectId(MachineObjectReference moRef)
        {
            Guid ret = Guid.Empty;
            try
            {
                ret = dataService.GetMachineObjectTree(moRef).Node.ObjectId;
            }
            catch (PalException e)
            {
                logger.Debug("Error while getting MachineObjectTree for machineObjectReference: {0} - {1}", moRef.ObjectName, moRef.ObjectName);
                logger.Debug("Error while getting MachineObjectTree. Message: {0}", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// context is always Guid.Empty, so when CdsId is empty every message passes. Otherwise a
        /// message passes when ShowAllClients is set or when its context is CdsId or empty. A null
        /// message or a FormatException leaves the previous text in place.
        /// </summary>
        private void HandleStatusMessageChanged(object sender, StatusEventArgs e)
        {
            var context = Guid.Empty;

            if (e.StatusMessage != null)
            {
                if (ShowAllClients ||
                    CdsId.Equals(context) ||
                    e.StatusMessage.Context.Equals(CdsId) ||
                    e.StatusMessage.Context.Equals(Guid.Empty))
                {
                    try
                    {
                        StatusMessage = e.StatusMessage.GetLocalizedMessage();
                    }
                    catch (FormatException)
                    {
                        // message.GetLocalizedMessage fails if not enough arguments are provided
                        // No way to catch this event.
                        // Ignore it
                    }
                }
            }
        }

        /// <summary>
        /// Null data is logged and ignored. A packet is offered to the robot first; if the robot
        /// does not consume it, it is offered to each module that is an IStateObserver, in order,
        /// until one consumes it. PalException, TimeoutException and CommunicationException are
        /// logged, and other exceptions propagate.
        /// </summary>
        private void HandleStatusUpdate(object data)
        {
            if (data == null || !(data is DataLoggingPacket))
            {
                logger.Trace("HandleStatusUpdate : Invalid Data package data=" + data);
            }

            var dispatcherInvoke = new Action<Action>(
                action => Dispatcher.Invoke(action));

            try
            {
                if (data != null)
                {
                    var packet = (DataLoggingPacket)data;

                    var consumePacket = new Action(() =>
                    {
                        if (robot != null && !((IStateObserver)robot).ConsumeUpdatePacket(packet))
                        {
                            foreach (Module module in robot.Modules)
                            {
                                IStateObserver observer = module as IStateObserver;
                                if (observer != null)
                                {
                                    if (observer.ConsumeUpdatePacket(packet))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    });
                    // The Invoke is synchronous, so the packet has been consumed before the
                    // ToolPresent check runs.
                    dispatcherInvoke(consumePacket);

                    // A ToolPresent packet with a non-empty object id may add a tool that has just
                    // appeared in a slot or park station. This lookup runs on the calling thread.
                    if (packet.ParameterName.Equals("ToolPresent") && packet.ObjectId != Guid.Empty)
                    {
                        UpdateToolInSlotOrParkstation(packet.ObjectId);
                    }
                }
            }

            catch (PalException p)
            {
                logger.ErrorException("Error while processing status update.", p);
            }
            catch (TimeoutException t)
            {
                logger.ErrorException("Communication error while processing status update.", t);
            }

            catch (CommunicationException cex)
            {
                logger.ErrorException("Communication error while processing status update.", cex);
            }
        }

        /// <summary>
        /// Accepts only a packet whose Data is a boxed double. An int or float value fails the is
        /// Double test, is logged and is dropped.
        /// </summary>
        private void HandleAxisPositionUpdate(object data)
        {
            if (!(data is DataLoggingPacket))
            {
                logger.Error("HandleAxisPositionUpdate invalid Data package: {0}", data);
                return;
            }
            var dispatcherInvoke = new Action<Action>(
                action => Dispatcher.Invoke(action));
            
            var packet = (DataLoggingPacket)data;
            Guid loggerId = packet.ObjectId;

            if(!(packet.Data is Double))
            {
                logger.Error("HandleAxisPositionUpdate invalid Data package data: found={0} excepted double", packet.Data);
                return;
            }
            var length = (double) packet.Data;
            // Each packet is matched against the X, Y and Z drives of every arm, and a match
            // writes the value to the head built for that arm. A drive that an arm lacks never
            // matches, and without a robot there is no head to move.
            if (robot != null && robotArms.Any())
            {
                foreach (var robotArm in robotArms)
                {
                    if (robotArm.DriveX != null && robotArm.DriveX.ObjectId.Equals(loggerId))
                    {
                        dispatcherInvoke(() =>
                                         {
                                             var head = robot.RobotHeads.FirstOrDefault(p => p.RobotArm == robotArm);
                                             if (head != null)
                                             {
                                                 head.XPosition = length;
                                             }
                                         });
                    }
                    else if (robotArm.DriveY != null && robotArm.DriveY.ObjectId.Equals(loggerId))
                    {
                        dispatcherInvoke(() =>
                                         {
                                             var head = robot.RobotHeads.FirstOrDefault(p => p.RobotArm == robotArm);
                                             if (head != null)
                                             {
                                                 head.YPosition = length;
                                             }
                                         });
                    }
                    else if (robotArm.DriveZ != null && robotArm.DriveZ.ObjectId.Equals(loggerId))
                    {
                        dispatcherInvoke(() =>
                                         {
                                             var head = robot.RobotHeads.FirstOrDefault(p => p.RobotArm == robotArm);
                                             if (head != null)
                                             {
                                                 head.ZPosition = length;
                                             }
                                         });
                    }
                }
            }
        }

        /// <summary>
        /// Validates the packet like the axis handler. Then, on the dispatcher and under
        /// dataLoggersLock, it updates the parameter for that logger or creates one. A new
        /// parameter needs a robot and a known logger, and its parent is the owning tool or,
        /// failing that, the owning module. For example, the first packet for logger L adds a
        /// parameter, and later packets for L only set ValueSI.
        /// </summary>
        private void HandleTemperatureUpdate(object data)
        {
            if (!(data is DataLoggingPacket))
            {
                logger.Error("HandleTemperatureUpdate invalid Data package: {0}", data);
                return;
            }

            var dispatcherInvoke = new Action<Action>(
                action => Dispatcher.Invoke(action));
            var packet = (DataLoggingPacket)data;
            Guid loggerId = packet.ObjectId;

            if(!(packet.Data is Double))
            {
                logger.Error("HandleTemperatureUpdate invalid Data package data: found={0} excepted double", packet.Data);
                return;
            }
            var temperature = (double) packet.Data;
            dispatcherInvoke(
                () =>
                {
                    lock (dataLoggersLock)
                    {
                        var existingParameter = parameters.FirstOrDefault(candidate => candidate.DataLogger.ObjectId.Equals(loggerId));
                        if (existingParameter != null)
                        {
                            existingParameter.ValueSI = temperature;
                        }
                        else
                        {
                            IMachineObjectData dataLogger;
                            if (robot != null && dataLoggers.TryGetValue(loggerId, out dataLogger))
                            {
                                IMachineObjectData parent = robot.GetParentTool(loggerId);
                                if (parent == null)
                                {
                                    parent = robot.GetParentModule(dataLogger);
                                }
                                existingParameter = new DataParameter(dataLogger, packet.ParameterName, parent);
                                existingParameter.ValueSI = temperature;
                                parameters.Add(existingParameter);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// ToolChangeEventArgs.Empty re-scans the data publishers and adds only new ids. Any other
        /// event drops the parameters and logger entries of the changed object's children. Packets
        /// from those loggers then create no parameters until an Empty event adds the loggers back.
        /// </summary>
        private void OnToolChanged(object sender, ToolChangeEventArgs e)
        {
            if (e == ToolChangeEventArgs.Empty)
            {
                lock (dataLoggersLock)
                {
                    foreach (var dataLogger in dataService.GetMachineObjects(MachineObjectReference.FromCapability("IDataPublisher"), ParameterFragment.Description, true))
                    {
                        if (!dataLoggers.ContainsKey(dataLogger.ObjectId))
                        {
                            dataLoggers.Add(dataLogger.ObjectId, dataLogger);
                        }
                    }
                }
            }
            else
            {
                IMachineObjectData obj = dataService.GetMachineObject(e.MachineObjectReference);

                if (obj != null && obj.Children != null)
                {
                    // The bound parameters are changed on the dispatcher, as the temperature
                    // handler does.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lock (dataLoggersLock)
                        {
                            var children = obj.Children.ToArray();
                            for (int i = 0; i < children.Length; i++)
                            {
                                var child = children[i];
                                if (dataLoggers.ContainsKey(child.ObjectId))
                                {
                                    var existingParameter = parameters.FirstOrDefault(candidate => candidate.DataLogger.ObjectId.Equals(child.ObjectId));
                                    parameters.Remove(existingParameter);
                                    dataLoggers.Remove(child.ObjectId);
                                }
                            }
                        }
                    }));
                    // Raised after the synchronous Invoke, so bindings see the parameters after
                    // the removal.
                    OnPropertyChanged("DataParameters");
                }
            }
        }

        public IEnumerable<DataParameter> DataParameters
        {
            get
            {
                // Returns the live observable collection, so bindings follow every later add and
                // remove.
                return parameters;
            }
        }

        private void HandleConnectionProgressUpdate(object sender, ConnectionProgressEventArgs e)
        {
            // Connection progress text replaces the status message as it is, with no filtering by
            // client.
            StatusMessage = e.StatusText;
        }

        public bool IsConnected
        {
            get
            {
                // False before Initilaize, and also false when there is no remote service.
                if (serviceFactory == null)
                {
                    return false;
                }

                var remote = serviceFactory.GetService(typeof(IMachineRemoteService)) as IMachineRemoteService;
                // Every state other than Disconnected counts as connected.
                return remote != null && remote.ConnectionState != ConnectionState.Disconnected;
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            internal set
            {
                // Only an actual change raises the notification, so repeating the same text costs
                // nothing.
                if (statusMessage != value)
                {
                    statusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        /// <summary>
        /// When true, HandleStatusMessageChanged shows messages from every context.
        /// </summary>
        internal bool ShowAllClients { get; set; }

        /// <summary>
        /// Stores the viewport that CreateScene later gives the robot, and adds the "LightRoot"
        /// visual to it when the factory returns one. Each call adds another light visual.
        /// </summary>
        public void Initialize(Viewport3D viewport)
        {
            if (viewport == null)
            {
                throw new ArgumentNullException("viewport");
            }

            this.viewport = viewport;

            ModelVisual3D lights = VisualFactory.CreateVisual("LightRoot");
            if (lights != null)
            {
                viewport.Children.Add(lights);
            }
        }

        private void UpdateModel()
        {
            // Reloads only after a connect has produced both a data service and a robot.
            if (dataService != null && robot != null)
            {
                robot.Reload();
            }
        }

        /// <summary>
        /// Unhooks the connection progress and status message handlers, detaches the robot and
        /// unhooks its head and tool events. Feed subscriptions and the MachineObjectChanged
        /// handler are removed only by Disconnect.
        /// </summary>
        public void Dispose()
        {
            var remote = serviceFactory.GetService(typeof(IMachineRemoteService)) as IMachineRemoteService;
            if (remote != null)
            {
                remote.ConnectionProgressUpdated -= HandleConnectionProgressUpdate;
            }

            if (statusService != null)
            {
                statusService.StatusMessageChanged -= HandleStatusMessageChanged;
            }

            if (robot != null)
            {
                robot.Detach();
                foreach (var head in robot.RobotHeads)
                {
                    if (head != null)
                    {
                        head.ToolChangedEvent -= OnToolChanged;
                    }
                }
                
                robot.ToolUpdateChangedParametersEvent -= OnToolUpdateChangedParameters;
            }
        }
    }
}
