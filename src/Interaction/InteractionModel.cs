namespace Telbezo.Palplus.Integration.Controls.Interaction
{
	using System.Collections.Generic;
	using System.Windows;

	/// <summary>
	/// The named parts of one visual, found by their names.
	/// </summary>
	public class InteractionModel
	{
		#region Fields

		private readonly IDictionary<string, DependencyObject> interactionObjects;

		#endregion

		public InteractionModel(string interactionRoot, IDictionary<string, DependencyObject> interactionObjects)
		{
			this.InteractionRoot = interactionRoot;
			this.interactionObjects = interactionObjects;
		}

		#region Properties

		/// <summary>
		/// Gets the name of the visual that holds the parts.
		/// </summary>
		public string InteractionRoot { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the part of that name, or null.
		/// </summary>
		public object GetInteractionObject(string name)
		{
			DependencyObject interactionObject;
			return this.interactionObjects.TryGetValue(name, out interactionObject) ? interactionObject : null;
		}

		#endregion
	}
}
