namespace Telbezo.Palplus.Integration.Controls.StatusMonitor
{
	using System;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Base.Exceptions;
	using Telbezo.Palplus.Integration.Controls.Interaction;
	using Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel;

	using NLog;

	using ServiceCommunicationException = System.ServiceModel.CommunicationException;

	/// <summary>
	/// A spatial representation of a data model.
	/// </summary>
	internal abstract class Spatial
	{
		#region Static Fields

		/// <summary>
		/// Lifecycle: Initialize runs InitializeSpatial. Reload runs UpdateData, then Validate,
		/// then either UpdateSpatial or the off-screen move.
		/// </summary>
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		#endregion

		#region Fields

		private ModelVisual3D mainVisual;

		#endregion

		#region Abstract Methods

		/// <summary>
		/// Specific implementation for the initialization of the spatial object.
		/// </summary>
		protected abstract void InitializeSpatial();

		/// <summary>
		/// Updates the data model.
		/// </summary>
		protected abstract void UpdateData();

		/// <summary>
		/// Updates the spatial representation.
		/// </summary>
		protected abstract void UpdateSpatial();

		/// <summary>
		/// Called when the spatial object is attached to the scene.
		/// </summary>
		protected abstract void OnAttach();

		/// <summary>
		/// Called when the spatial object is detached from the scene.
		/// </summary>
		protected abstract void OnDetach();

		/// <summary>
		/// Validates the spatial object.
		/// </summary>
		/// <returns>
		/// True if the spatial object is valid, false for any other situation.
		/// </returns>
		protected internal abstract bool Validate();

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the spatial object.
		/// </summary>
		/// <param name="interactionModel">
		/// The interaction model that contains at least one spatial representation of the machine.
		/// </param>
		internal void Initialize(InteractionModel interactionModel)
		{
			if (interactionModel == null)
			{
				throw new ArgumentNullException("interactionModel");
			}

			// Set before InitializeSpatial, because the overrides read their objects from it.
			this.InteractionModel = interactionModel;
			this.InitializeSpatial();
		}

		/// <summary>
		/// Reloads and synchronizes the data model and the spatial representation.
		/// </summary>
		public void Reload()
		{
			// Only data and communication failures are logged here; other exceptions propagate.
			// Validation still runs afterwards, so a valid object keeps its last state on screen.
			try
			{
				this.UpdateData();
			}
			catch (PalException exception)
			{
				logger.ErrorException("Unable to update data.", exception);
			}
			catch (TimeoutException exception)
			{
				logger.ErrorException("Communication error while updating data.", exception);
			}
			catch (ServiceCommunicationException exception)
			{
				logger.ErrorException("Communication error while updating data.", exception);
			}

			this.IsValid = this.Validate();

			if (this.IsValid)
			{
				this.UpdateSpatial();
			}
			else
			{
				// Moves the invalid object out of the range of the screen
				this.Translation = new Vector3D(100, 0, 0);
			}
		}

		#endregion

		#region Properties

		public Vector3D Translation
		{
			get
			{
				var transform = this.TransformObject;
				return new Vector3D(transform.OffsetX, transform.OffsetZ, -transform.OffsetY);
			}
			
			set
			{
				var transform = this.TransformObject;
				// Same axis mapping as the robot origin: Y goes to OffsetZ and Z goes to OffsetY
				// negated. The off-screen value (100, 0, 0) sets OffsetX to 100.
				transform.OffsetX = value.X;
				transform.OffsetY = -value.Z;
				transform.OffsetZ = value.Y;
			}
		}
		#endregion

		#region Properties

		protected Robot Robot
		{
			get
			{
				// Null while this object is not yet parented under a Robot.
				return this.Root as Robot;
			}
		}

		protected TranslateTransform3D TransformObject
		{
			get;
			set;
		}

		protected internal ModelVisual3D MainVisual
		{
			get
			{
				return this.mainVisual;
			}

			set
			{
				this.mainVisual = value;
				// MainVisual only sets the attach point when none is set yet. Subclasses that set
				// AttachVisual after the base initialisation replace it.
				if (this.AttachVisual == null)
				{
					this.AttachVisual = value;
				}
			}
		}

		protected internal virtual ModelVisual3D AttachVisual
		{
			get;
			set;
		}

		protected Spatial Root
		{
			get
			{
				Spatial current = this;
				// Walks up Parent links to the topmost object. A cycle in Parent links would never
				// end.
				while (current.Parent != null)
				{
					current = current.Parent;
				}

				return current;
			}
		}

		protected internal Spatial Parent
		{
			get;
			internal set;
		}

		protected internal InteractionModel InteractionModel
		{
			get;
			private set;
		}

		public bool IsValid
		{
			get;
			protected set;
		}

		#endregion

		internal void Attach()
		{
			this.OnAttach();
		}

		internal void Detach()
		{
			this.OnDetach();
		}
	}
}
