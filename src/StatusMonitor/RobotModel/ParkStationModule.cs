namespace Telbezo.Palplus.Integration.Controls.StatusMonitor.RobotModel
{
	using System.Linq;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// The park station module.
	/// </summary>
	internal class ParkStationModule : ToolStationModule, IStateObserver
	{
		#region Fields

		/// <summary>
		/// Three park slots. Slot numbers 1 to 3 map to array indices 0 to 2.
		/// </summary>
		private readonly Tool[] tools = new Tool[3];

		#endregion

		#region Methods

		protected override void InitializeSpatial()
		{
			base.InitializeSpatial();
			this.AttachVisual = this.InteractionModel.GetInteractionObject("ToolMounting") as System.Windows.Media.Media3D.ModelVisual3D;
		}

		protected override void UpdateData()
		{
			// If the fetch returns null, the last known machine object is kept, so the slots keep
			// showing their previous tools.
			this.MachineObject = this.Robot.GetMachineObject(this.MachineObjectReference, ParameterFragment.AllReportingParameters) ?? this.MachineObject;

			// The child at position index is slot index + 1. Children beyond the third are dropped
			// by the range check in ChangeTool. A slot that cannot be fetched keeps its tool, like
			// the station above, and the remaining slots are still refreshed.
			MachineObjectReference[] children = this.MachineObject != null ? this.MachineObject.Children.ToArray() : new MachineObjectReference[0];
			for (int index = 0; index < children.Length; index++)
			{
				IMachineObjectData slot = this.Robot.GetMachineObject(children[index], ParameterFragment.MandatoryParameters);
				if (slot == null)
				{
					continue;
				}

				MachineObjectReference toolReference = slot.Children.FirstOrDefault();

				this.ChangeTool(toolReference, index + 1);
			}
		}

		/// <summary>
		/// Changes the tool loaded on a slot of the station.
		/// </summary>
		/// <param name="toolReference">
		/// Reference of the tool that replaces the previous one.
		/// </param>
		/// <param name="slotIndex">
		/// The slot index that designates the tool's location.
		/// </param>
		private void ChangeTool(MachineObjectReference toolReference, int slotIndex)
		{
			// Slot numbers are 1-based. Out-of-range numbers are ignored silently.
			if (slotIndex < 1 || slotIndex > this.tools.Length)
			{
				return;
			}

			Tool newTool = toolReference != null ? this.Robot.GetTool(toolReference) : null;
			this.ChangeTool(newTool, slotIndex);
		}

		/// <summary>
		/// Changes the tool loaded on a slot of the station.
		/// </summary>
		/// <param name="newTool">
		/// The new tool that replaces the one on the station.
		/// </param>
		/// <param name="slotIndex">
		/// The slot index that designates the tool's location.
		/// </param>
		private void ChangeTool(Tool newTool, int slotIndex)
		{
			Tool oldTool = this.tools[slotIndex - 1];
			if (oldTool == newTool)
			{
				return;
			}

			// The old tool is only detached if this station still owns it. Once a head has mounted
			// it, its Parent is the head and it must stay attached there.
			if (oldTool != null && oldTool.Parent == this)
			{
				oldTool.Detach();
				oldTool.Parent = null;
			}

			this.tools[slotIndex - 1] = newTool;

			if (newTool != null)
			{
				newTool.Parent = this;
				newTool.Translation = GetSlotOffset(slotIndex);
				newTool.Attach();
			}
		}

		#endregion

		#region Implemented Interfaces

		#region IStateObserver

		bool IStateObserver.ConsumeUpdatePacket(DataLoggingPacket packet)
		{
			if (this.MachineObject == null)
			{
				return false;
			}

			// Only a ToolPresent packet for one of this station's own slot objects triggers a full
			// reload of all slots.
			if (packet.ParameterName == "ToolPresent" && this.MachineObject.Children.Any(child => child.ObjectId == packet.ObjectId))
			{
				this.UpdateData();
				return true;
			}

			return false;
		}

		#endregion

		#endregion
	}
}
