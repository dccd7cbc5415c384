// Stand-in for the instrument's client API (Telbezo.Palplus.PalPlusApi and the namespaces beside
// it): only the types and members that PalPlusControls calls. See README.md.
namespace Telbezo.Palplus.PalPlusApi
{
	using System;
	using System.Collections.Generic;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.ParameterFramework;
	using Telbezo.Palplus.Integration.Driver.Controls;
	using Telbezo.Palplus.PalPlusObjects;
	using Telbezo.Palplus.PalPlusObjects.Spezialized;

	/// <summary>
	/// Gives the instrument's services.
	/// </summary>
	public interface IServiceFactory
	{
		object GetService(Type serviceType);

		T GetService<T>() where T : class;
	}

	/// <summary>
	/// A machine object as the data service reads it.
	/// </summary>
	public interface IMachineObjectData
	{
		Guid ObjectId { get; }

		string Name { get; }

		string DescriptionName { get; }

		/// <summary>
		/// The object holding this one; null for a top-level object.
		/// </summary>
		MachineObjectReference Parent { get; }

		IEnumerable<MachineObjectReference> Children { get; }

		IEnumerable<ParameterData> Parameters { get; }

		IMachineObjectDescriptionData MachineObjectDescription { get; }

		MachineObjectReference GetReference();
	}

	/// <summary>
	/// The top of the tree that holds a machine object.
	/// </summary>
	public class MachineObjectTree
	{
		public MachineObjectTree(IMachineObjectData node)
		{
			this.Node = node;
		}

		public IMachineObjectData Node { get; private set; }
	}

	/// <summary>
	/// Reads the machine objects, their descriptions and the obstacles.
	/// </summary>
	public interface IMachineDataService
	{
		event EventHandler<MachineObjectEventArgs> MachineObjectChanged;

		/// <summary>
		/// The objects of the whole tree, or with recursive false the top-level objects only.
		/// </summary>
		IEnumerable<IMachineObjectData> GetMachineObjects(ParameterFragment parameterFragment, bool recursive = false);

		/// <summary>
		/// The objects that a query reference asks for.
		/// </summary>
		IEnumerable<IMachineObjectData> GetMachineObjects(MachineObjectReference query, ParameterFragment parameterFragment, bool recursive);

		/// <summary>
		/// The object, or null when there is none; refresh asks the instrument anew.
		/// </summary>
		IMachineObjectData GetMachineObject(MachineObjectReference reference, ParameterFragment parameterFragment = ParameterFragment.AllReportingParameters, bool refresh = false);

		IMachineObjectData GetMachineObject(Guid objectId, ParameterFragment parameterFragment);

		IMachineObjectData GetMachineObjectParent(IMachineObjectData child, ParameterFragment parameterFragment);

		IMachineObjectDescriptionData GetMachineObjectDescription(string descriptionName);

		/// <summary>
		/// The tree whose node is the top-level ancestor; PalException for an unknown object.
		/// </summary>
		MachineObjectTree GetMachineObjectTree(MachineObjectReference reference);

		IEnumerable<InaccessibleSpaceData> GetObstacles();
	}

	/// <summary>
	/// Status messages and data logging subscriptions.
	/// </summary>
	public interface IMachineStatusService
	{
		event EventHandler<StatusEventArgs> StatusMessageChanged;

		/// <summary>
		/// Returns the subscription's id, or a negative number when it is not registered.
		/// </summary>
		int AddDataLoggingSubscription(Guid clientId, StatusSubscriptionData subscription);

		void RemoveDataLoggingSubscription(int subscriptionId);
	}

	public interface IMachineControlService
	{
		Guid ClientId { get; }
	}

	public enum SubscriptionTopics
	{
		Parameter,
		Temperature,
		Status
	}

	/// <summary>
	/// Where the packets of a subscription go.
	/// </summary>
	public class DataLoggerEndpoint
	{
		private readonly Action<object> handler;

		private DataLoggerEndpoint(Action<object> handler)
		{
			this.handler = handler;
		}

		/// <summary>
		/// An endpoint in this process. The stand-in hands every packet over at once on the
		/// publishing thread, so packets keep their order whether ordered is asked for or not.
		/// </summary>
		public static DataLoggerEndpoint CreateLocal(Action<object> handler, bool ordered)
		{
			return new DataLoggerEndpoint(handler);
		}

		internal void Deliver(DataLoggingPacket packet)
		{
			this.handler(packet);
		}
	}

	public class StatusSubscriptionData
	{
		public StatusSubscriptionData(DataLoggerEndpoint endpoint, SubscriptionTopics topic)
		{
			this.Endpoint = endpoint;
			this.Topic = topic;
		}

		public DataLoggerEndpoint Endpoint { get; private set; }

		public SubscriptionTopics Topic { get; private set; }
	}

	/// <summary>
	/// A status message: a text with format items, its arguments, and the client it concerns.
	/// </summary>
	public class StatusMessage
	{
		private readonly string text;

		private readonly object[] arguments;

		public StatusMessage(Guid context, string text, params object[] arguments)
		{
			this.Context = context;
			this.text = text;
			this.arguments = arguments;
		}

		public Guid Context { get; private set; }

		/// <summary>
		/// The text with its arguments; FormatException when arguments are missing. The stand-in
		/// has no translations.
		/// </summary>
		public string GetLocalizedMessage()
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, this.text, this.arguments);
		}
	}

	public class StatusEventArgs : EventArgs
	{
		public StatusEventArgs(StatusMessage statusMessage)
		{
			this.StatusMessage = statusMessage;
		}

		public StatusMessage StatusMessage { get; private set; }
	}
}

namespace Telbezo.Palplus.PalPlusApi.Remote
{
	using System;

	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected
	}

	public class ConnectionProgressEventArgs : EventArgs
	{
		public ConnectionProgressEventArgs(string statusText)
		{
			this.StatusText = statusText;
		}

		public string StatusText { get; private set; }
	}

	/// <summary>
	/// The connection to the instrument.
	/// </summary>
	public interface IMachineRemoteService
	{
		event EventHandler<ConnectionProgressEventArgs> ConnectionProgressUpdated;

		bool IsConnected { get; }

		ConnectionState ConnectionState { get; }
	}
}

namespace Telbezo.Palplus.PalPlusObjects.Spezialized
{
	/// <summary>
	/// A machine object's description: its capabilities and parameters.
	/// </summary>
	public interface IMachineObjectDescriptionData
	{
		string DescriptionName { get; }

		bool HasCapability(string capability);

		bool HasParameter(string parameterName);
	}
}

namespace Telbezo.Palplus.PalPlusObjects
{
	using System.Linq;

	using Telbezo.Palplus.Base;
	using Telbezo.Palplus.Base.Mathematics;
	using Telbezo.Palplus.PalPlusApi;

	/// <summary>
	/// A space that an object of the instrument takes up, where the arms may not go.
	/// </summary>
	public class InaccessibleSpaceData
	{
		public InaccessibleSpaceData(MachineObjectReference owner, Cuboid cuboid)
		{
			this.Owner = owner;
			this.Cuboid = cuboid;
		}

		public MachineObjectReference Owner { get; private set; }

		public Cuboid Cuboid { get; private set; }
	}

	public static class MachineObjectExtensions
	{
		/// <summary>
		/// Gives a T for an object described as "&lt;name of T&gt;Description", each property read
		/// from the parameter of its name (the parameter itself where the property takes one);
		/// otherwise null.
		/// </summary>
		public static T ToModelObject<T>(this IMachineObjectData machineObject) where T : class, new()
		{
			if (machineObject == null || machineObject.DescriptionName != typeof(T).Name + "Description")
			{
				return null;
			}

			var model = new T();
			foreach (var property in typeof(T).GetProperties())
			{
				var parameter = machineObject.Parameters.FirstOrDefault(candidate => candidate.Name == property.Name);
				if (parameter != null)
				{
					property.SetValue(model, property.PropertyType.IsInstanceOfType(parameter) ? parameter : parameter.Value);
				}
			}

			return model;
		}
	}
}

namespace Telbezo.Palplus.PalPlusObjects.MachineObjects
{
	using Telbezo.Palplus.Base.ParameterFramework;

	/// <summary>
	/// The X drive of a robot arm.
	/// </summary>
	public class DriveX
	{
		public ParameterData AxisLength { get; set; }
	}
}

namespace Telbezo.Palplus.Integration.Driver.Controls
{
	using System;

	using Telbezo.Palplus.PalPlusApi;

	public class MachineObjectEventArgs : EventArgs
	{
		public MachineObjectEventArgs(IMachineObjectData modifiedMachineObject)
		{
			this.ModifiedMachineObject = modifiedMachineObject;
		}

		public IMachineObjectData ModifiedMachineObject { get; private set; }
	}
}
