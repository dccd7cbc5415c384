/*
 * Tests how ToolViewModel splits a simulated tool's parameters between a general page and a
 * details page, and how it follows later changes. The constructor registers object descriptions on
 * a SimulatedInstrument, and CreateTool builds a tool under a tool control, optionally with a
 * smart syringe and a heater, then hands them to a ToolViewModel. Tests change values with
 * SetParameter and then publish "MachineObjectChanged" through the static EventMediator, because
 * values set on the instrument reach the view model only through that notification. The Names and
 * Value helpers read back the page lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.Base;
using Telbezo.Palplus.Integration.Controls.Base.Interface;
using Telbezo.Palplus.Integration.Controls.Pal3DViewerDesktop.Source.ViewModel;
using Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel;
using Telbezo.Palplus.Integration.Driver.Controls;
using Telbezo.Palplus.PalPlusApi;
using Xunit;

namespace PalPlusControls.Tests
{
    /// <summary>
    /// The tool's parameter pages, built from the simulated instrument's objects. The tests share
    /// the static EventMediator, so they stay in this one class, which xunit runs in order.
    /// </summary>
    public class ToolViewModelTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new class instance for every test, so each test starts with an empty
        /// instrument.
        /// </summary>
        private readonly SimulatedInstrument instrument = new SimulatedInstrument();

        /// <summary>
        /// Captured before the constructor switches to the invariant culture, so Dispose can
        /// restore it.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        /// <summary>
        /// Set by CreateTool so tests can change the tool's values and publish its change.
        /// </summary>
        private MachineObject tool;

        /// <summary>
        /// Stays null when a test asks for no smart syringe, and CreateTool then passes null on to
        /// the view model.
        /// </summary>
        private MachineObject smartSyringe;

        public ToolViewModelTests()
        {
            // Pins the culture so the formatted dates and resource texts the tests expect don't
            // depend on the machine they run on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The tests expect page order to follow the third argument, not the array order:
            // SyringeType 1, NeedleType 2, Volume 3.
            var toolParameters = new[] { new ParameterDescription("SyringeType", typeof(string), 1), new ParameterDescription("Volume", typeof(int), 3), new ParameterDescription("NeedleType", typeof(string), 2) };
            this.instrument.AddDescription("ToolDescription", new[] { "ITool" }, toolParameters);
            // Same parameters plus GenericToolType at position 4, which the generic-tool test
            // expects to come last.
            this.instrument.AddDescription("GenericToolDescription", new[] { "ITool" }, toolParameters.Concat(new[] { new ParameterDescription("GenericToolType", typeof(string), 4) }).ToArray());
            // The smart syringe has no interfaces. Its hidden ISO date is the source of the
            // visible FirstUsageDate, and TempMaximum is expected only on heated tools.
            this.instrument.AddDescription(
                "SmartSyringeDescription",
                new string[0],
                new ParameterDescription("SerialNumber", typeof(string), 1),
                new ParameterDescription("FirstUsageDateIso", typeof(string), 2) { IsVisible = false },
                new ParameterDescription("FirstUsageDate", typeof(string), 3),
                new ParameterDescription("Volume", typeof(int), 4),
                new ParameterDescription("MaximumStrokesCount", typeof(int), 5),
                new ParameterDescription("RemainingStrokes", typeof(int), 6),
                new ParameterDescription("StrokesAboveMaximum", typeof(int), 7),
                new ParameterDescription("TempMaximum", typeof(double), 8));
            // A child object with this description is what makes a tool a temperature tool.
            this.instrument.AddDescription("SyringeHeaterDescription", new[] { "IDataPublisher" });
            this.instrument.AddDescription("ToolControlDescription", new[] { "IToolControl" });
        }

        /// <summary>
        /// Runs after each test and puts back the culture saved in the field.
        /// </summary>
        public void Dispose()
        {
            CultureInfo.CurrentCulture = this.culture;
        }

        [Fact]
        public void CreateToolPutsTheToolsParametersOnTheGeneralPageAndTheSmartSyringesOnTheDetailsPage()
        {
            var viewModel = this.CreateTool("ToolDescription", true, false);

            // A smart syringe gives the tool two pages.
            Assert.False(viewModel.IsOnePage);
            // SyringeType drops off the general page when a smart syringe is mounted on a plain
            // tool.
            Assert.Equal(new[] { "NeedleType", "Volume" }, Names(viewModel.GeneralToolParameters));
            // FirstUsageDateIso is missing because it isn't visible, and TempMaximum is missing
            // because this tool has no heater.
            Assert.Equal(new[] { "SerialNumber", "FirstUsageDate", "Volume", "MaximumStrokesCount", "RemainingStrokes", "StrokesAboveMaximum" }, Names(viewModel.DetailsToolParameters));
            // The displayed date is derived from the hidden ISO value, in day, short month, year
            // form.
            Assert.Equal("10-Mar-2026", Value(viewModel, "FirstUsageDate"));
        }

        [Fact]
        public void WithoutASmartSyringeEveryToolParameterIsOnOnePage()
        {
            var viewModel = this.CreateTool("ToolDescription", false, false);

            Assert.True(viewModel.IsOnePage);
            // Without a smart syringe SyringeType stays, and the order follows the descriptions'
            // positions 1, 2, 3.
            Assert.Equal(new[] { "SyringeType", "NeedleType", "Volume" }, Names(viewModel.GeneralToolParameters));
            Assert.Empty(viewModel.DetailsToolParameters);
        }

        [Fact]
        public void AGenericToolKeepsSyringeTypeBesideASmartSyringe()
        {
            var viewModel = this.CreateTool("GenericToolDescription", true, false);

            Assert.Equal(new[] { "SyringeType", "NeedleType", "Volume", "GenericToolType" }, Names(viewModel.GeneralToolParameters));
        }

        [Fact]
        public void AMaximumStrokesCountOfZeroHidesTheStrokesLeftAndAboveIt()
        {
            // A maximum of 0 means the stroke counts are not limited, so the two derived counts
            // are expected to disappear.
            var viewModel = this.CreateTool("ToolDescription", true, false, 0);

            Assert.DoesNotContain("RemainingStrokes", Names(viewModel.DetailsToolParameters));
            Assert.DoesNotContain("StrokesAboveMaximum", Names(viewModel.DetailsToolParameters));
            Assert.Contains("MaximumStrokesCount", Names(viewModel.DetailsToolParameters));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TemperatureParametersAreOnTheDetailsPageOnlyForAToolWithAHeater(bool withHeater)
        {
            var viewModel = this.CreateTool("ToolDescription", true, withHeater);

            // The heater child decides both the flag and whether TempMaximum is offered.
            Assert.Equal(withHeater, viewModel.IsTemperatureTool);
            Assert.Equal(withHeater, Names(viewModel.DetailsToolParameters).Contains("TempMaximum"));
        }

        [Fact]
        public void TheCommandsSwitchBetweenThePagesNamingTheToolShowsItAndTheNotMountedMessageComesFromTheResources()
        {
            // A bare view model with no tool is enough to test naming, paging and the message.
            var viewModel = new SmartToolViewModel().Tool;
            var changedProperties = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changedProperties.Add(e.PropertyName);

            viewModel.ToolName = "Tool";
            Assert.True(viewModel.IsVisible);
            // The view must be told IsVisible changed, since setting the name is what makes the
            // tool visible.
            Assert.Contains("IsVisible", changedProperties);

            Assert.True(viewModel.IsShowingGeneral);
            viewModel.ShowDetailsCommand.Execute(null);
            Assert.False(viewModel.IsShowingGeneral);
            viewModel.ShowGeneralCommand.Execute(null);
            Assert.True(viewModel.IsShowingGeneral);
            Assert.Equal("No smart syringe is mounted on this tool.", viewModel.ToolNotMountedMessage);
        }

        [Fact]
        public void AChangeOfTheSmartSyringeReachesThePagesUntilDispose()
        {
            var viewModel = this.CreateTool("ToolDescription", true, false);

            // The new value reaches the view model only through the published change.
            this.instrument.SetParameter(this.smartSyringe, "Volume", 250);
            EventMediator.NotifySubscribers("MachineObjectChanged", new MachineObjectEventArgs(this.smartSyringe));
            Assert.Equal(250, Value(viewModel, "Volume"));

            // After Dispose the view model must stop listening, so the later change of the value
            // leaves 250 in place.
            viewModel.Dispose();
            this.instrument.SetParameter(this.smartSyringe, "Volume", 500);
            EventMediator.NotifySubscribers("MachineObjectChanged", new MachineObjectEventArgs(this.smartSyringe));
            Assert.Equal(250, Value(viewModel, "Volume"));
        }

        [Fact]
        public void AChangeOfTheToolUpdatesItsOwnParametersButLeavesTheSmartSyringesValuesDatesAndVisibility()
        {
            var viewModel = this.CreateTool("ToolDescription", true, false, 0);

            // A null needle type is expected to be shown as "None".
            this.instrument.SetParameter(this.tool, "NeedleType", null);
            this.instrument.SetParameter(this.smartSyringe, "Volume", 25);
            this.instrument.SetParameter(this.smartSyringe, "MaximumStrokesCount", 100);
            this.instrument.SetParameter(this.smartSyringe, "FirstUsageDateIso", "2026-12-01T08:00:00");
            // The syringe change is published before the tool change. The assertions check that
            // the tool change then keeps the syringe's new volume, the re-shown stroke counts (the
            // maximum went from 0 to 100) and the new date.
            EventMediator.NotifySubscribers("MachineObjectChanged", new MachineObjectEventArgs(this.smartSyringe));
            EventMediator.NotifySubscribers("MachineObjectChanged", new MachineObjectEventArgs(this.tool));

            Assert.Equal("None", Value(viewModel, "NeedleType"));
            Assert.Equal(25, Value(viewModel, "Volume"));
            Assert.Contains("RemainingStrokes", Names(viewModel.DetailsToolParameters));
            Assert.Equal("01-Dec-2026", Value(viewModel, "FirstUsageDate"));
        }

        [Fact]
        public void AChangeOfAnotherObjectOrAnotherPayloadLeavesThePagesAsTheyAre()
        {
            var viewModel = this.CreateTool("ToolDescription", true, false);
            // Another object with the same description and a different needle type.
            var otherTool = this.instrument.AddObject("Other tool", "ToolDescription", null, new Dictionary<string, object> { { "NeedleType", "Blunt" } });

            EventMediator.NotifySubscribers("MachineObjectChanged", new MachineObjectEventArgs(otherTool));
            // A payload that is not MachineObjectEventArgs must be ignored.
            EventMediator.NotifySubscribers("MachineObjectChanged", "not a machine object change");

            // Neither publication may touch the tool's own values.
            Assert.Equal("Bevelled", Value(viewModel, "NeedleType"));
        }

        /// <summary>
        /// Creates a tool, with a smart syringe and a heater when asked, and its view model as
        /// RobotViewModel does.
        /// </summary>
        private ToolViewModel CreateTool(string descriptionName, bool withSmartSyringe, bool withHeater, int maximumStrokesCount = 100)
        {
            // The tool control's ObjectId is what CreateTool receives as the third argument.
            var toolControl = this.instrument.AddObject("Tool control", "ToolControlDescription", null);
            // The third argument of AddObject links each object to the one before it: the tool to
            // the tool control, the syringe and the heater to the tool.
            this.tool = this.instrument.AddObject("Tool", descriptionName, toolControl, new Dictionary<string, object> { { "SyringeType", "Syringe 10 µl" }, { "Volume", 10 }, { "NeedleType", "Bevelled" } });
            if (withSmartSyringe)
            {
                this.smartSyringe = this.instrument.AddObject(
                    "Smart syringe",
                    "SmartSyringeDescription",
                    this.tool,
                    new Dictionary<string, object> { { "SerialNumber", "S-1" }, { "FirstUsageDateIso", "2026-03-10T09:30:00" }, { "Volume", 10 }, { "MaximumStrokesCount", maximumStrokesCount }, { "TempMaximum", 45.0 } });
            }

            if (withHeater)
            {
                this.instrument.AddObject("Heater", "SyringeHeaterDescription", this.tool);
            }

            var viewModel = new SmartToolViewModel().Tool;
            // Passes the parent objects and the tool control's id the way the real caller does.
            viewModel.CreateTool(this.tool, this.smartSyringe, toolControl.ObjectId);
            return viewModel;
        }

        /// <summary>
        /// Returns names in page order, so the tests check order as well as content.
        /// </summary>
        private static string[] Names(IEnumerable<ISmartSyringeParameter> parameters)
        {
            return parameters.Select(parameter => parameter.ParameterDescription.Name).ToArray();
        }

        private static object Value(ToolViewModel viewModel, string name)
        {
            // Takes the first match with the general page before the details page, so for a name
            // on both pages, such as Volume, it reads the general page's entry.
            return viewModel.GeneralToolParameters.Concat(viewModel.DetailsToolParameters).First(parameter => parameter.ParameterDescription.Name == name).ParameterValue;
        }
    }
}
