/*
 * Base for scene parts bound to one machine object: Initialize stores that object's reference,
 * InitializeSpatial finds the LocalTransform and root visual, and attach and detach move the root
 * visual in and out of the parent's attach point. Spatial.Reload calls Validate, so a part whose
 * transform or visual was not found is moved off screen instead of positioned.
 */
namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System;
	using System.Windows.Media.Media3D;

	using Telbezo.Palplus.Base;

	internal abstract class Part : Spatial
	{
		#region Methods

		/// <summary>
		/// Null is rejected, so the reference that later machine object lookups use is set.
		/// </summary>
		protected internal virtual void Initialize(MachineObjectReference machineObjectReference)
		{
			if (machineObjectReference == null)
			{
				throw new ArgumentNullException("machineObjectReference");
			}

			this.MachineObjectReference = machineObjectReference;
		}

		protected internal override bool Validate()
		{
			return this.TransformObject != null && this.MainVisual != null;
		}

		/// <summary>
		/// A part is moved by its LocalTransform, and its visual is its interaction root.
		/// </summary>
		protected override void InitializeSpatial()
		{
			this.TransformObject = this.InteractionModel.GetInteractionObject("LocalTransform") as TranslateTransform3D;
			this.MainVisual = this.InteractionModel.GetInteractionObject(this.InteractionModel.InteractionRoot) as ModelVisual3D;
		}

		/// <summary>
		/// A part attaches its main visual into its parent's attach point.
		/// </summary>
		protected override void OnAttach()
		{
			// If any of the three is missing, the part is simply left out of the scene and no
			// error is raised.
			if (this.Parent != null && this.Parent.AttachVisual != null && this.MainVisual != null)
			{
				this.Parent.AttachVisual.Children.Add(this.MainVisual);
			}
		}

		protected override void OnDetach()
		{
			if (this.Parent != null && this.Parent.AttachVisual != null)
			{
				this.Parent.AttachVisual.Children.Remove(this.MainVisual);
			}
		}

		#endregion

		#region Properties

		public MachineObjectReference MachineObjectReference
		{
			get;
			protected set;
		}

		#endregion
	}
}
