namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.Exceptions;
	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.Integration.Controls.Interaction;
	using Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel;
	using Telbezo.Palplus.PalPlusApi;
	using Telbezo.Palplus.PalPlusObjects.Spezialized;

	using NLog;

	/// <summary>
	/// The robot.
	/// </summary>
	internal class Robot : Spatial, IStateObserver
	{
		#region Static Fields

		private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel.Robot");

		#endregion

		#region Fields

		private readonly List<Module> modules = new List<Module>();

		private readonly List<Tool> tools = new List<Tool>();
		/// <summary>
		/// Maps each child object id of a known tool to that tool's machine object. It is filled in
		/// GetTool when a tool is first created.
		/// </summary>
		private Dictionary<Guid, IMachineObjectData> toolChildrens = new Dictionary<Guid, IMachineObjectData>();

		private readonly TraySystem traySystem = new TraySystem();

		private readonly List<RobotHead> robotHeads = new List<RobotHead>();

		private readonly List<RobotArmModel> robotArms = new List<RobotArmModel>();

		private Viewport3D viewport;

		private IMachineDataService dataService;

		#endregion

		#region Events

		/// <summary>
		/// Raised by UpdateTool after a head's mounted tool changes.
		/// </summary>
		public event EventHandler<ToolUpdatedChangeParametersEventArgs> ToolUpdateChangedParametersEvent;

		#endregion

		#region Public Properties

		public IEnumerable<RobotHead> RobotHeads
		{
			get
			{
				return this.robotHeads;
			}
		}

		#endregion

		#region Properties

		private TranslateTransform3D OriginTransform
		{
			get;
			set;
		}

		private ScaleTransform3D XScalingTransform
		{
			get;
			set;
		}

		protected Viewport3D Viewport
		{
			get
			{
				return this.viewport;
			}
		}

		public double LengthX
		{
			get;
			set;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initializes the Robot object.
		/// </summary>
		/// <param name="viewport">
		/// The visual viewport the spatial object attaches to.
		/// </param>
		/// <param name="interactionModel">
		/// The interaction model that contains the spatial representation of the machine.
		/// </param>
		/// <param name="dataService">
		/// The data service used to retrieve machine/tray data.
		/// </param>
		public void Initialize(Viewport3D viewport, InteractionModel interactionModel, IEnumerable<RobotArmModel> robotArms, IMachineDataService dataService)
		{
			if (viewport == null)
			{
				throw new ArgumentNullException("viewport");
			}

			if (dataService == null)
			{
				throw new ArgumentNullException("dataService");
			}

			// The data service and viewport are assigned before Initialize(interactionModel),
			// because InitializeSpatial attaches to the viewport and reloads from the data
			// service.
			this.dataService = dataService;
			this.viewport = viewport;
			this.robotArms.AddRange(robotArms);
			this.Initialize(interactionModel);

			// Only the first left arm and the first non-left arm are used. The left head is added
			// first, so RobotHeads lists left before right.
			RobotArmModel model = this.robotArms.FirstOrDefault(p => p.IsRobotArmLeft);
			if (model != null)
			{
				var leftArm = SpatialFactory.CreateSpatial(model.RobotArmType.ToString()) as RobotHead;
				if (leftArm != null)
				{
					leftArm.Parent = this;
					leftArm.Attach();
					leftArm.RobotArm = model;
					this.robotHeads.Add(leftArm);
				}
			}

			model = this.robotArms.FirstOrDefault(p => !p.IsRobotArmLeft);
			if (model != null)
			{
				var rightArm = SpatialFactory.CreateSpatial(model.RobotArmType.ToString()) as RobotHead;
				if (rightArm != null)
				{
					rightArm.Parent = this;
					rightArm.Attach();
					rightArm.RobotArm = model;
					this.robotHeads.Add(rightArm);
				}
			}

			// The reload during Initialize ran before any head existed, so mounted tools are first
			// resolved here.
			this.UpdateTool();
		}

		#endregion

		#region Methods

		protected override void InitializeSpatial()
		{
			this.TransformObject = this.InteractionModel.GetInteractionObject("LocalTransform") as TranslateTransform3D;
			this.MainVisual = this.InteractionModel.GetInteractionObject(this.InteractionModel.InteractionRoot) as ModelVisual3D;
			this.AttachVisual = this.InteractionModel.GetInteractionObject("Origin") as ModelVisual3D;
			this.OriginTransform = this.InteractionModel.GetInteractionObject("OriginTransform") as TranslateTransform3D;
			this.XScalingTransform = this.InteractionModel.GetInteractionObject("xScalingTransform") as ScaleTransform3D;
			this.Attach();
			this.Reload();
		}

		protected override void UpdateData()
		{
			this.traySystem.Reload(this.dataService);
			// Modules are created once per object id and reused. Every reload refreshes all of
			// them.
			foreach (IMachineObjectData machineObject in this.dataService.GetMachineObjects(ParameterFragment.MandatoryParameters, false))
			{
				Module module = this.GetModule(machineObject.GetReference());
				if (module == null)
				{
					module = SpatialFactory.CreateSpatial(machineObject) as Module;
					if (module != null)
					{
						// AddModule sets Parent before Reload, so the module can reach this Robot
						// through Root.
						this.AddModule(module);
						module.Initialize(machineObject.GetReference());
					}
				}

				if (module != null)
				{
					module.Reload();
				}
			}

			this.UpdateAxes();
			this.UpdateTool();
		}

		private void UpdateAxes()
		{
			RobotArmModel leftArm = robotArms.FirstOrDefault(p => p.IsRobotArmLeft);
			RobotArmModel rightArm = robotArms.FirstOrDefault(p => !p.IsRobotArmLeft);

			if (leftArm != null && rightArm != null)
			{
				this.LengthX = rightArm.AxisLengthDriveX + 0.11;
			}
			else if (leftArm != null)
			{
				this.LengthX = leftArm.AxisLengthDriveX + 0.11;
			}

			if (rightArm != null)
			{
				this.LengthX = rightArm.AxisLengthDriveX + 0.11;
			}

			// LengthX is the right arm's X drive length when a right arm exists, else the left
			// arm's, plus 0.11. Values outside (0.4, 4), including no arms at all, fall back to
			// 0.85. For example, a drive length of 0.74 gives 0.85, and ScaleX = 20/17 × 0.85 =
			// 1.0.
			double lengthX = this.LengthX > 0.4 && this.LengthX < 4 ? this.LengthX : 0.85;
			this.XScalingTransform.ScaleX = ((20.0 / 17.0) * lengthX);
			// The device support is the one module without a reference; a later reload reuses it.
			var deviceSupport = this.modules.FirstOrDefault(module => module.MachineObjectReference == null) ?? SpatialFactory.CreateSpatial("DeviceSupport") as Module;
			if (deviceSupport != null)
			{
				this.AddModule(deviceSupport);
				deviceSupport.Reload();
			}
		}

		private void UpdateTool()
		{
			foreach (RobotHead head in this.robotHeads)
			{
				// A head without ToolControl is skipped; the heads after it are still checked.
				if (head.RobotArm.ToolControl == null)
				{
					continue;
				}

				// first child of tool control hold the tool
				IMachineObjectData toolControl = this.Robot.GetMachineObject(head.RobotArm.ToolControl, ParameterFragment.MandatoryParameters);
				if (toolControl != null)
				{
					MachineObjectReference toolReference = toolControl.Children.FirstOrDefault();
					Tool mountedTool = head.MountedTool;
					// If the same tool is already mounted, nothing changes and no event is raised
					// for this head; the next head is checked.
					if (mountedTool != null && mountedTool.MachineObjectReference.Equals(toolReference))
					{
						continue;
					}

					// GetTool returns the cached instance for a known object id, so a tool parked
					// and picked up again keeps its visual.
					Tool newTool = toolReference != null ? this.GetTool(toolReference) : null;
					head.MountedTool = newTool;

					// Get SPME/Syringe Object if exits
					IMachineObjectData toolObject = null;
					IMachineObjectData smartObject = null;
					if (toolReference != null)
					{
						toolObject = this.dataService.GetMachineObject(toolReference);
						if (toolObject != null)
						{
							// The smart object is the tool's first child described as a smart
							// syringe or smart SPME.
							MachineObjectReference smartObjectReference = toolObject.Children.FirstOrDefault(x => x.DescriptionName.Equals("SmartSyringeDescription") || x.DescriptionName.Equals("SmartSpmeDescription"));
							if (smartObjectReference != null)
							{
								smartObject = this.dataService.GetMachineObject(smartObjectReference);
							}
						}
					}

					// When the tool is removed, the event is still raised, with null tool and
					// smart object.
					this.OnToolUpdateChangedParametersEvent(new ToolUpdatedChangeParametersEventArgs(toolControl, toolObject, smartObject));
				}
			}
		}

		/// <summary>
		/// Gets the data for the specified machine object.
		/// </summary>
		/// <param name="reference">
		/// The reference to the machine object.
		/// </param>
		/// <param name="parameterFragment">
		/// The parameter fragment.
		/// </param>
		/// <returns>
		/// The <see cref="IMachineObjectData"/>.
		/// </returns>
		internal IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment parameterFragment)
		{
			if (reference == null)
			{
				throw new ArgumentNullException("reference");
			}

			return this.dataService.GetMachineObject(reference, parameterFragment);
		}

		/// <summary>
		/// Gets the description for the specified machine object.
		/// </summary>
		/// <param name="descriptionName">
		/// The name of the description.
		/// </param>
		/// <returns>
		/// The <see cref="IMachineObjectDescriptionData"/>.
		/// </returns>
		internal IMachineObjectDescriptionData GetMachineObjectDescription(string descriptionName)
		{
			return this.dataService.GetMachineObjectDescription(descriptionName);
		}

		/// <summary>
		/// Gets the tray container for the specified tray.
		/// </summary>
		/// <param name="trayContainerReference">
		/// The reference to the tray container.
		/// </param>
		/// <returns>
		/// The <see cref="TrayContainer"/>.
		/// </returns>
		internal TrayContainer GetTrayContainer(MachineObjectReference trayContainerReference)
		{
			if (trayContainerReference == null)
			{
				throw new ArgumentNullException("trayContainerReference");
			}

			return this.traySystem.GetContainer(trayContainerReference);
		}

		/// <summary>
		/// Gets the <see cref="Module"/> object identified by the machine object reference.
		/// </summary>
		/// <param name="reference">
		/// The reference of the machine object to retrieve.
		/// </param>
		/// <returns>
		/// The <see cref="Module"/> object identified by the given object reference.
		/// </returns>
		public Module GetModule(MachineObjectReference reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException("reference");
			}

			return this.GetModule(reference.ObjectId);
		}

		/// <summary>
		/// Gets the <see cref="Module"/> object identified by the given object identifier.
		/// </summary>
		/// <param name="objectId">
		/// The identifier of the machine object.
		/// </param>
		/// <returns>
		/// The <see cref="Module"/> identified by the given object identifier.
		/// </returns>
		public Module GetModule(Guid objectId)
		{
			// First module whose reference has this object id, or null. The device support has no
			// reference and never matches.
			return this.modules.Where(module => module.MachineObjectReference != null && module.MachineObjectReference.ObjectId == objectId).FirstOrDefault();
		}

		/// <summary>
		/// The robot is the scene root: its main visual goes straight into the viewport, while
		/// other parts attach into their parent's AttachVisual.
		/// </summary>
		protected override void OnAttach()
		{
			if (this.viewport != null && this.MainVisual != null)
			{
				this.Viewport.Children.Add(this.MainVisual);
			}
		}

		protected override void OnDetach()
		{
			if (this.viewport != null && this.MainVisual != null)
			{
				this.Viewport.Children.Remove(this.MainVisual);
			}
		}

		protected internal override bool Validate()
		{
			bool isValid = true;

			foreach (RobotHead head in this.RobotHeads)
			{
				isValid &= head.Validate();
			}

			// Valid only with a main visual and every head valid. With no heads, the visual alone
			// decides.
			return this.MainVisual != null && isValid;
		}

		protected override void UpdateSpatial()
		{
			this.Origin = new Vector3D(0.05, 0, 0);
		}

		#endregion

		#region Properties

		internal Vector3D Origin
		{
			get
			{
				var transform = this.OriginTransform;
				return new Vector3D(transform.OffsetX, transform.OffsetZ, -transform.OffsetY);
			}

			set
			{
				var transform = this.OriginTransform;
				// Maps model coordinates to the transform: X stays X, Y goes to OffsetZ, and Z
				// goes to OffsetY negated. The fixed origin (0.05, 0, 0) sets OffsetX to 0.05.
				transform.OffsetX = value.X;
				transform.OffsetY = -value.Z;
				transform.OffsetZ = value.Y;
				this.OriginTransform = transform;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Changes the tool the robot holds.
		/// </summary>
		/// <param name="toolReference">
		/// Reference of the tool machine object.
		/// </param>
		private void ChangeTool(MachineObjectReference toolReference)
		{
			foreach (RobotHead head in this.RobotHeads)
			{
				Tool oldTool = head.MountedTool;
				if (oldTool != null && oldTool.MachineObjectReference == toolReference)
				{
					return;
				}

				Tool newTool = toolReference != null ? this.GetTool(toolReference) : null;
				head.MountedTool = newTool;
			}
		}

		/// <summary>
		/// Gets the tool identified by the given object identifier.
		/// </summary>
		/// <param name="toolReference">
		/// The reference to the tool identifier.
		/// </param>
		/// <returns>
		/// The tool identified by the given tool identifier.
		/// </returns>
		public Tool GetTool(MachineObjectReference toolReference)
		{
			// The lock serialises lookup and creation, so concurrent callers get one Tool per
			// object id.
			lock (this.tools)
			{
				// Callers pass only non-null references. A null here throws
				// NullReferenceException.
				Tool tool = this.tools.FirstOrDefault(candidate => candidate.MachineObjectReference.ObjectId == toolReference.ObjectId);

				if (tool == null)
				{
					IMachineObjectDescriptionData descriptionData = this.dataService.GetMachineObjectDescription(toolReference.DescriptionName);
					if (descriptionData != null)
					{
						string toolType;
						
						// Exact description names win over capabilities. A description with
						// several capabilities takes the first match in the order gas, gripper,
						// val. Anything else is a liquid tool.
						if (descriptionData.DescriptionName.Equals("ToolSPMEArrowDescription"))
						{
							toolType = "ToolSPMEArrow";
						}
						else if (descriptionData.DescriptionName.Equals("ToolLiquidD8_COCDescription"))
						{
							toolType = "ToolCOC";
						}
						else if (descriptionData.HasCapability("IToolGas"))
						{
							toolType = "ToolGas";
						}
						else if (descriptionData.HasCapability("IToolGripper"))
						{
							toolType = "ToolGripper";
						}
						else if (descriptionData.HasCapability("IToolVal"))
						{
							toolType = "ToolFiber";
						}
						else
						{
							toolType = "ToolLiquid";
						}

						tool = SpatialFactory.CreateSpatial(toolType) as Tool;
						if (tool != null)
						{
							// The tool is cached before reading its children. If the description
							// or the created spatial is null, null is returned and the next call
							// tries again.
							this.tools.Add(tool);
							tool.Initialize(toolReference);

							try
							{
								IMachineObjectData toolMachineObject = this.dataService.GetMachineObject(toolReference);
								foreach (var child in toolMachineObject != null ? toolMachineObject.Children : new MachineObjectReference[0])
								{
									// Dictionary.Add throws ArgumentException if a child id is
									// already mapped. Only PalException is caught below.
									this.toolChildrens.Add(child.ObjectId, toolMachineObject);
								}
							}
							catch (PalException)
							{
								// The tool stays cached and is returned even if its children could
								// not be mapped. Later calls find it in the cache and do not
								// retry.
								logger.Debug("error while reading machine object data. {0}", toolReference.ObjectName);
							}
						}
					}
				}

				return tool;
			}
		}
		
		/// <summary>
		/// Get the Machine object of the Parent Tool of the child
		/// </summary>
		/// <param name="objectId">
		/// child Id
		/// </param>
		/// <returns>
		/// The <see cref="IMachineObjectData"/>.
		/// </returns>
		internal IMachineObjectData GetParentTool(Guid objectId)
		{
			IMachineObjectData parentTool;
			// Returns null for ids not mapped by GetTool.
			this.toolChildrens.TryGetValue(objectId, out parentTool);

			return parentTool;
		}

		/// <summary>
		/// Gets the parent machine object of the given child.
		/// </summary>
		/// <param name="child">
		/// The child machine object.
		/// </param>
		/// <returns>
		/// The parent machine object of the given child.
		/// </returns>
		internal IMachineObjectData GetParentModule(IMachineObjectData child)
		{
			return this.dataService.GetMachineObjectParent(child, ParameterFragment.MandatoryParameters);
		}

		#endregion

		#region Public Properties

		public IEnumerable<Module> Modules
		{
			get
			{
				return this.modules;
			}
		}

		#endregion

		#region Methods

		public void AddModule(Module module)
		{
			if (module == null)
			{
				throw new ArgumentNullException("module");
			}

			// Adding an instance that is already present does nothing, so it is not attached
			// twice.
			if (!this.modules.Contains(module))
			{
				this.modules.Add(module);
				module.Parent = this;
				module.Attach();
			}
		}

		public void RemoveModule(Module module)
		{
			// Removing a module that is not in the list does nothing.
			if (this.modules.Contains(module))
			{
				module.Detach();
				module.Parent = null;
				this.modules.Remove(module);
			}
		}

		#endregion

		#region Implemented Interfaces

		#region IStateObserver

		bool IStateObserver.ConsumeUpdatePacket(DataLoggingPacket packet)
		{
			foreach (RobotArmModel robotArm in this.robotArms)
			{
				// An arm without ToolControl is skipped; the arms after it are still checked.
				if (robotArm.ToolControl == null)
				{
					continue;
				}

				if (packet.ParameterName == "ToolPresent" && packet.ObjectId == robotArm.ToolControl.ObjectId)
				{
					this.UpdateTool();
					return true;
				}

				// A ToolPresent for another object still refreshes the heads but is not consumed,
				// so other observers, such as park stations, also receive it. With two arms, this
				// refresh runs twice.
				if (packet.ParameterName == "ToolPresent")
				{
					this.UpdateTool();
				}
			}

			return false;
		}

		#endregion

		#endregion

		private string GetParentName(Guid objectId)
		{
			var machines = this.dataService.GetMachineObjects(ParameterFragment.MandatoryParameters);
			foreach (var machine in machines)
			{
				foreach (MachineObjectReference child in machine.Children)
				{
					if (child.ObjectId.Equals(objectId))
					{
						return machine.Name;
					}
				}
			}

			return null;
		}

		protected virtual void OnToolUpdateChangedParametersEvent(ToolUpdatedChangeParametersEventArgs e)
		{
			// The handler is copied to a local so an unsubscribe between the null check and the
			// call cannot make it null.
			EventHandler<ToolUpdatedChangeParametersEventArgs> handler = this.ToolUpdateChangedParametersEvent;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
