// Stand-in for the instrument's client API (Telbezo.Palplus.Base and its namespaces): only the
// members that PalPlusControls calls. See README.md.
namespace Telbezo.Palplus.Base
{
	using System;

	/// <summary>
	/// Names a machine object, or, made by FromCapability or FromDescription, a query for the
	/// objects that have a capability or a description.
	/// </summary>
	public class MachineObjectReference
	{
		public MachineObjectReference(Guid objectId, string objectName, string descriptionName)
		{
			this.ObjectId = objectId;
			this.ObjectName = objectName;
			this.DescriptionName = descriptionName;
		}

		public Guid ObjectId { get; private set; }

		public string ObjectName { get; private set; }

		public string DescriptionName { get; private set; }

		/// <summary>
		/// The capability a query reference asks for; null for any other reference.
		/// </summary>
		public string Capability { get; private set; }

		public static MachineObjectReference FromCapability(string capability)
		{
			return new MachineObjectReference(Guid.Empty, null, null) { Capability = capability };
		}

		public static MachineObjectReference FromDescription(string descriptionName)
		{
			return new MachineObjectReference(Guid.Empty, null, descriptionName);
		}

		/// <summary>
		/// Two references to one object are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as MachineObjectReference;
			return other != null && other.ObjectId == this.ObjectId;
		}

		public override int GetHashCode()
		{
			return this.ObjectId.GetHashCode();
		}
	}

	/// <summary>
	/// One value published by a data logger on a subscription topic.
	/// </summary>
	public class DataLoggingPacket
	{
		public DataLoggingPacket(Guid objectId, string parameterName, object data)
		{
			this.ObjectId = objectId;
			this.ParameterName = parameterName;
			this.Data = data;
		}

		public Guid ObjectId { get; private set; }

		public string ParameterName { get; private set; }

		public object Data { get; private set; }
	}
}

namespace Telbezo.Palplus.Base.ParameterFramework
{
	using System;

	/// <summary>
	/// Which parameters a read returns; the stand-in returns every parameter for each.
	/// </summary>
	public enum ParameterFragment
	{
		Description,
		Value,
		MandatoryParameters,
		AllReportingParameters
	}

	/// <summary>
	/// How a description shows one of its parameters.
	/// </summary>
	public class ParameterDescription
	{
		public ParameterDescription(string name, Type valueType, int sort)
		{
			this.Name = name;
			this.ValueType = valueType;
			this.Sort = sort;
			this.DisplayName = name;
			this.IsVisible = true;
		}

		public string Name { get; private set; }

		public Type ValueType { get; private set; }

		public int Sort { get; private set; }

		public string DisplayName { get; set; }

		public bool IsVisible { get; set; }

		public bool IsReadOnly { get; set; }
	}

	/// <summary>
	/// A parameter of a machine object and its current value.
	/// </summary>
	public class ParameterData
	{
		public ParameterData(ParameterDescription parameterDescription, object value)
		{
			this.ParameterDescription = parameterDescription;
			this.Value = value;
		}

		public string Name
		{
			get { return this.ParameterDescription.Name; }
		}

		public ParameterDescription ParameterDescription { get; private set; }

		public object Value { get; set; }
	}
}

namespace Telbezo.Palplus.Base.Exceptions
{
	using System;

	/// <summary>
	/// Raised by the instrument's services when a request cannot be answered.
	/// </summary>
	public class PalException : Exception
	{
		public PalException(string message)
			: base(message)
		{
		}
	}
}

namespace Telbezo.Palplus.Base.Mathematics
{
	public struct Vector
	{
		public Vector(double x, double y, double z)
			: this()
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public double X { get; private set; }

		public double Y { get; private set; }

		public double Z { get; private set; }
	}

	/// <summary>
	/// A box given by its centre and its size along each axis.
	/// </summary>
	public class Cuboid
	{
		public Cuboid(Vector center, Vector size)
		{
			this.Center = center;
			this.Size = size;
		}

		public Vector Center { get; private set; }

		public Vector Size { get; private set; }
	}
}
