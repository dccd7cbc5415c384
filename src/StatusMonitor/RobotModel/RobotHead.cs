/*
 * Models one robot head in the 3D scene, which parents whichever tool is mounted. Robot creates
 * the head, attaches it and assigns its arm model. Position setters write directly into the Z axis
 * and arm transforms. Setting MountedTool moves a tool's visual under the head's mounting point
 * and raises ToolChangedEvent.
 */
namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;

	using Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel;

	using NLog;

	using ModelVisual3D = System.Windows.Media.Media3D.ModelVisual3D;
	using TranslateTransform3D = System.Windows.Media.Media3D.TranslateTransform3D;
	using Vector3D = System.Windows.Media.Media3D.Vector3D;

	internal class RobotHead : Part
	{
		#region Static Fields

		private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel.RobotHead");

		#endregion

		#region Fields

		private Tool mountedTool;

		#endregion

		#region Events

		public event EventHandler<ToolChangeEventArgs> ToolChangedEvent;

		#endregion

		#region Public Properties

		public RobotArmModel RobotArm { get; set; }

		#endregion

		#region Properties

		private TranslateTransform3D ArmTransform { get; set; }

		/// <summary>
		/// Scene Z is stored negated in OffsetY, as in Spatial.Translation, so setting 0.2 writes
		/// -0.2.
		/// </summary>
		public double ZPosition
		{
			get { return -this.TransformObject.OffsetY; }
			set { this.TransformObject.OffsetY = -value; }
		}

		public double XPosition
		{
			get { return this.ArmTransform.OffsetX; }
			set { this.ArmTransform.OffsetX = value; }
		}

		public double YPosition
		{
			get { return this.ArmTransform.OffsetZ; }
			set { this.ArmTransform.OffsetZ = value; }
		}

		#endregion

		#region Methods

		protected override void InitializeSpatial()
		{
			this.TransformObject = this.InteractionModel.GetInteractionObject("ZAxisTransform") as TranslateTransform3D;
			// MainVisual also becomes AttachVisual while that is unset, so mounted tools add their
			// visuals to this tool mounting visual.
			this.MainVisual = this.InteractionModel.GetInteractionObject("ToolMounting") as ModelVisual3D;
			this.ArmTransform = this.InteractionModel.GetInteractionObject("ArmTransform") as TranslateTransform3D;
		}

		#endregion

		#region Properties

		internal Tool MountedTool
		{
			get
			{
				return this.mountedTool;
			}

			set
			{
				// Only a tool this head still parents is detached and reported with its reference;
				// assigning the same tool again detaches and reattaches it and raises both events.
				if (this.mountedTool != null && this.mountedTool.Parent == this)
				{
					this.mountedTool.Detach();
					this.mountedTool.Parent = null;
					logger.Debug("Remove tool {0} to datalogging", this.mountedTool);
					this.OnToolChangedEvent(new ToolChangeEventArgs(this.mountedTool.MachineObjectReference));
				}

				this.mountedTool = value;

				if (value != null)
				{
					// Detaching first removes the tool's visual from its previous parent's attach
					// point, such as a park station slot, before it is added under the head.
					value.Detach();
					value.Parent = null;
					this.mountedTool.Parent = this;
					this.mountedTool.Translation = new Vector3D(0, 0, 0);
					this.mountedTool.Attach();
					logger.Debug("Add tool {0} to datalogging", value);
					this.OnToolChangedEvent(ToolChangeEventArgs.Empty);
				}
			}
		}

		#endregion

		protected override void UpdateData()
		{
		}

		protected override void UpdateSpatial()
		{
		}

		/// <summary>
		/// Adds the whole interaction root rather than MainVisual, which here is only the mounting
		/// point; under Robot the parent's attach visual is its Origin visual.
		/// </summary>
		protected override void OnAttach()
		{
			Spatial parent = this.Parent;
			ModelVisual3D rootVisual = this.InteractionModel.GetInteractionObject(this.InteractionModel.InteractionRoot) as ModelVisual3D;
			if (parent != null && parent.AttachVisual != null && rootVisual != null)
			{
				parent.AttachVisual.Children.Add(rootVisual);
			}
		}

		protected override void OnDetach()
		{
		}

		protected virtual void OnToolChangedEvent(ToolChangeEventArgs e)
		{
			EventHandler<ToolChangeEventArgs> handler = this.ToolChangedEvent;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected internal override bool Validate()
		{
			return this.ArmTransform != null && base.Validate();
		}
	}
}
