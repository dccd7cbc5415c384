namespace Telbezo.Palplus.Integration.Controls.Interaction
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media.Media3D;

	/// <summary>
	/// Finds the named parts of a visual. A part is named in XAML by the attached property
	/// InteractionFactory.InteractionName.
	/// </summary>
	public static class InteractionFactory
	{
		#region Static Fields

		public static readonly DependencyProperty InteractionNameProperty = DependencyProperty.RegisterAttached("InteractionName", typeof(string), typeof(InteractionFactory));

		#endregion

		#region Public Methods

		public static string GetInteractionName(DependencyObject element)
		{
			return (string)element.GetValue(InteractionNameProperty);
		}

		public static void SetInteractionName(DependencyObject element, string value)
		{
			element.SetValue(InteractionNameProperty, value);
		}

		/// <summary>
		/// Gets the interaction model of a visual: its root is the visual's own name, and it holds
		/// every named visual and transform below it. A visual without a name has none.
		/// </summary>
		public static IEnumerable<InteractionModel> GetInteractionModels(ModelVisual3D visual)
		{
			string root = visual != null ? GetInteractionName(visual) : null;
			if (root == null)
			{
				return Enumerable.Empty<InteractionModel>();
			}

			var interactionObjects = new Dictionary<string, DependencyObject>();
			CollectInteractionObjects(visual, interactionObjects);
			return new[] { new InteractionModel(root, interactionObjects) };
		}

		#endregion

		#region Methods

		private static void CollectInteractionObjects(DependencyObject element, IDictionary<string, DependencyObject> interactionObjects)
		{
			if (element == null)
			{
				return;
			}

			string name = GetInteractionName(element);
			if (name != null)
			{
				interactionObjects[name] = element;
			}

			var visual = element as ModelVisual3D;
			if (visual != null)
			{
				CollectInteractionObjects(visual.Transform, interactionObjects);
				foreach (Visual3D child in visual.Children)
				{
					CollectInteractionObjects(child, interactionObjects);
				}
			}

			var transformGroup = element as Transform3DGroup;
			if (transformGroup != null)
			{
				foreach (Transform3D transform in transformGroup.Children)
				{
					CollectInteractionObjects(transform, interactionObjects);
				}
			}
		}

		#endregion
	}
}
