// Stand-in for the instrument: a simulated machine in memory behind the client API's services.
// It is not the instrument's own software. See README.md.
namespace Telbezo.Palplus.PalPlusApi
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.Exceptions;
	using Telbezo.Palplus.Base.Mathematics;
	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.Integration.Driver.Controls;
	using Telbezo.Palplus.PalPlusApi.Remote;
	using Telbezo.Palplus.PalPlusObjects;
	using Telbezo.Palplus.PalPlusObjects.Spezialized;

	/// <summary>
	/// A simulated instrument: the service factory, and the data, status, control and remote
	/// services over an in-memory machine. Its caller adds descriptions, objects and obstacles,
	/// then moves objects, sets parameters, publishes packets and reports status and connection
	/// changes.
	/// </summary>
	public class SimulatedInstrument : IServiceFactory, IMachineDataService, IMachineStatusService, IMachineControlService, IMachineRemoteService
	{
		#region Fields

		private readonly Dictionary<string, MachineObjectDescription> descriptions = new Dictionary<string, MachineObjectDescription>();

		private readonly List<MachineObject> machineObjects = new List<MachineObject>();

		private readonly List<InaccessibleSpaceData> obstacles = new List<InaccessibleSpaceData>();

		private readonly Dictionary<int, StatusSubscriptionData> subscriptions = new Dictionary<int, StatusSubscriptionData>();

		private int nextSubscriptionId;

		#endregion

		public SimulatedInstrument()
		{
			this.ClientId = Guid.NewGuid();
		}

		#region Events

		public event EventHandler<MachineObjectEventArgs> MachineObjectChanged;

		public event EventHandler<StatusEventArgs> StatusMessageChanged;

		public event EventHandler<ConnectionProgressEventArgs> ConnectionProgressUpdated;

		#endregion

		#region Properties

		public Guid ClientId { get; private set; }

		public ConnectionState ConnectionState { get; private set; }

		public bool IsConnected
		{
			get { return this.ConnectionState == ConnectionState.Connected; }
		}

		#endregion

		#region Filling the machine

		public void AddDescription(string descriptionName, IEnumerable<string> capabilities, params ParameterDescription[] parameterDescriptions)
		{
			this.descriptions[descriptionName] = new MachineObjectDescription(descriptionName, capabilities, parameterDescriptions);
		}

		/// <summary>
		/// Adds an object under parent (null for a top-level object) with a parameter for each of
		/// its description's, taking the given values and the value type's default for the rest.
		/// </summary>
		public MachineObject AddObject(string name, string descriptionName, MachineObject parent, IDictionary<string, object> values = null)
		{
			MachineObjectDescription description;
			if (!this.descriptions.TryGetValue(descriptionName, out description))
			{
				throw new PalException("Unknown description " + descriptionName);
			}

			values = values ?? new Dictionary<string, object>();
			var parameters = description.ParameterDescriptions.Select(parameterDescription => new ParameterData(
				parameterDescription,
				values.ContainsKey(parameterDescription.Name) ? values[parameterDescription.Name] : DefaultValue(parameterDescription.ValueType)));
			var machineObject = new MachineObject(name, description, parameters.ToList());
			this.machineObjects.Add(machineObject);
			if (parent != null)
			{
				machineObject.ParentObject = parent;
				parent.ChildObjects.Add(machineObject);
			}

			return machineObject;
		}

		public void AddObstacle(MachineObject owner, Cuboid cuboid)
		{
			this.obstacles.Add(new InaccessibleSpaceData(owner.GetReference(), cuboid));
		}

		#endregion

		#region Running the machine

		/// <summary>
		/// Moves an object under a new parent, such as a tool into a slot or a tool control, and
		/// publishes ToolPresent on the Status topic for the holder it left and the one it entered.
		/// </summary>
		public void MoveObject(MachineObject machineObject, MachineObject newParent)
		{
			MachineObject oldParent = machineObject.ParentObject;
			if (oldParent != null)
			{
				oldParent.ChildObjects.Remove(machineObject);
			}

			machineObject.ParentObject = newParent;
			newParent.ChildObjects.Add(machineObject);
			this.OnMachineObjectChanged(machineObject);

			if (oldParent != null)
			{
				this.Publish(SubscriptionTopics.Status, new DataLoggingPacket(oldParent.ObjectId, "ToolPresent", oldParent.ChildObjects.Any()));
			}

			this.Publish(SubscriptionTopics.Status, new DataLoggingPacket(newParent.ObjectId, "ToolPresent", true));
		}

		public void SetParameter(MachineObject machineObject, string parameterName, object value)
		{
			ParameterData parameter = machineObject.Parameters.FirstOrDefault(candidate => candidate.Name == parameterName);
			if (parameter == null)
			{
				throw new PalException(machineObject.Name + " has no parameter " + parameterName);
			}

			parameter.Value = value;
			this.OnMachineObjectChanged(machineObject);
		}

		/// <summary>
		/// Hands the packet to every subscription of the topic.
		/// </summary>
		public void Publish(SubscriptionTopics topic, DataLoggingPacket packet)
		{
			foreach (StatusSubscriptionData subscription in this.subscriptions.Values.Where(candidate => candidate.Topic == topic).ToList())
			{
				subscription.Endpoint.Deliver(packet);
			}
		}

		public void ReportStatus(StatusMessage message)
		{
			var handler = this.StatusMessageChanged;
			if (handler != null)
			{
				handler(this, new StatusEventArgs(message));
			}
		}

		public void ChangeConnectionState(ConnectionState state, string statusText)
		{
			this.ConnectionState = state;
			var handler = this.ConnectionProgressUpdated;
			if (handler != null)
			{
				handler(this, new ConnectionProgressEventArgs(statusText));
			}
		}

		#endregion

		#region IServiceFactory

		public object GetService(Type serviceType)
		{
			return serviceType.IsInstanceOfType(this) ? this : null;
		}

		public T GetService<T>() where T : class
		{
			return this.GetService(typeof(T)) as T;
		}

		#endregion

		#region IMachineDataService

		public IEnumerable<IMachineObjectData> GetMachineObjects(ParameterFragment parameterFragment, bool recursive = false)
		{
			return this.machineObjects.Where(candidate => recursive || candidate.ParentObject == null).ToList();
		}

		public IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference query, ParameterFragment parameterFragment, bool recursive)
		{
			return this.GetMachineObjects(parameterFragment, recursive).Where(candidate => query.Capability != null
				? candidate.MachineObjectDescription.HasCapability(query.Capability)
				: candidate.DescriptionName == query.DescriptionName).ToList();
		}

		public IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment parameterFragment = ParameterFragment.AllReportingParameters, bool refresh = false)
		{
			return this.GetMachineObject(reference.ObjectId, parameterFragment);
		}

		public IMachineObjectData GetMachineObject(Guid objectId, ParameterFragment parameterFragment)
		{
			return this.machineObjects.FirstOrDefault(candidate => candidate.ObjectId == objectId);
		}

		public IMachineObjectData GetMachineObjectParent(IMachineObjectData child, ParameterFragment parameterFragment)
		{
			return child.Parent != null ? this.GetMachineObject(child.Parent.ObjectId, parameterFragment) : null;
		}

		public IMachineObjectDescriptionData GetMachineObjectDescription(string descriptionName)
		{
			MachineObjectDescription description;
			return descriptionName != null && this.descriptions.TryGetValue(descriptionName, out description) ? description : null;
		}

		public MachineObjectTree GetMachineObjectTree(MachineObjectReference reference)
		{
			MachineObject node = this.machineObjects.FirstOrDefault(candidate => candidate.ObjectId == reference.ObjectId);
			if (node == null)
			{
				throw new PalException("Unknown machine object " + reference.ObjectName);
			}

			while (node.ParentObject != null)
			{
				node = node.ParentObject;
			}

			return new MachineObjectTree(node);
		}

		public IEnumerable<InaccessibleSpaceData> GetObstacles()
		{
			return this.obstacles.ToList();
		}

		#endregion

		#region IMachineStatusService

		public int AddDataLoggingSubscription(Guid clientId, StatusSubscriptionData subscription)
		{
			int subscriptionId = this.nextSubscriptionId++;
			this.subscriptions.Add(subscriptionId, subscription);
			return subscriptionId;
		}

		public void RemoveDataLoggingSubscription(int subscriptionId)
		{
			this.subscriptions.Remove(subscriptionId);
		}

		#endregion

		private static object DefaultValue(Type valueType)
		{
			return valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
		}

		private void OnMachineObjectChanged(MachineObject machineObject)
		{
			var handler = this.MachineObjectChanged;
			if (handler != null)
			{
				handler(this, new MachineObjectEventArgs(machineObject));
			}
		}
	}

	/// <summary>
	/// An object of the simulated machine.
	/// </summary>
	public class MachineObject : IMachineObjectData
	{
		private readonly List<ParameterData> parameters;

		internal MachineObject(string name, MachineObjectDescription description, List<ParameterData> parameters)
		{
			this.ObjectId = Guid.NewGuid();
			this.Name = name;
			this.Description = description;
			this.parameters = parameters;
			this.ChildObjects = new List<MachineObject>();
		}

		public Guid ObjectId { get; private set; }

		public string Name { get; private set; }

		public string DescriptionName
		{
			get { return this.Description.DescriptionName; }
		}

		public MachineObjectReference Parent
		{
			get { return this.ParentObject != null ? this.ParentObject.GetReference() : null; }
		}

		public IEnumerable<MachineObjectReference> Children
		{
			get { return this.ChildObjects.Select(child => child.GetReference()).ToList(); }
		}

		public IEnumerable<ParameterData> Parameters
		{
			get { return this.parameters; }
		}

		public IMachineObjectDescriptionData MachineObjectDescription
		{
			get { return this.Description; }
		}

		internal MachineObjectDescription Description { get; private set; }

		internal MachineObject ParentObject { get; set; }

		internal List<MachineObject> ChildObjects { get; private set; }

		public MachineObjectReference GetReference()
		{
			return new MachineObjectReference(this.ObjectId, this.Name, this.DescriptionName);
		}
	}

	/// <summary>
	/// A description of the simulated machine.
	/// </summary>
	internal class MachineObjectDescription : IMachineObjectDescriptionData
	{
		private readonly List<string> capabilities;

		internal MachineObjectDescription(string descriptionName, IEnumerable<string> capabilities, IEnumerable<ParameterDescription> parameterDescriptions)
		{
			this.DescriptionName = descriptionName;
			this.capabilities = capabilities.ToList();
			this.ParameterDescriptions = parameterDescriptions.ToList();
		}

		public string DescriptionName { get; private set; }

		internal List<ParameterDescription> ParameterDescriptions { get; private set; }

		public bool HasCapability(string capability)
		{
			return this.capabilities.Contains(capability);
		}

		public bool HasParameter(string parameterName)
		{
			return this.ParameterDescriptions.Any(parameterDescription => parameterDescription.Name == parameterName);
		}
	}
}
