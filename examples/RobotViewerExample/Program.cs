// Example host of the status monitor module: a window with a Viewport3D and a camera that shows
// the robot of a simulated instrument from stubs/. It runs on Windows only (WPF).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Integration.Controls.StatusMonitor.ViewModel;
using Telbezo.Palplus.Integration.Controls.ViewModel.RobotModel;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Remote;
using Vector = Telbezo.Palplus.Base.Mathematics.Vector;

namespace RobotViewerExample
{
    internal static class Program
    {
        /// <summary>
        /// WPF needs the thread that creates the Application, Window and Viewport3D to be
        /// single-threaded apartment; without this attribute their construction throws.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // The application registers the pack URIs that the library's art and image use.
            var application = new Application();
            // The camera sits at (0.5, 1.2, 2.5) and looks forward and down along (0, -0.4, -1),
            // with Y up and a 45° field of view.
            var viewport = new Viewport3D
            {
                Camera = new PerspectiveCamera(new Point3D(0.5, 1.2, 2.5), new Vector3D(0, -0.4, -1), new Vector3D(0, 1, 0), 45)
            };
            var window = new Window { Title = "PalPlusControls example", Width = 800, Height = 600, Content = viewport };

            SimulatedInstrument instrument = CreateInstrument();
            // Dispatcher.CurrentDispatcher is the dispatcher of this STA thread, the one that
            // application.Run pumps later.
            var robotViewModel = new RobotViewModel(Dispatcher.CurrentDispatcher);
            IStatusMonitorModule module = robotViewModel;
            // The calls follow this order: the viewport first, then the instrument through the
            // module interface, and the instrument is set to Connected before module.Connect runs.
            robotViewModel.Initialize(viewport);
            module.Initilaize(instrument);
            instrument.ChangeConnectionState(ConnectionState.Connected, "Connected");
            module.Connect();
            // On close the module disconnects before the view model is disposed; the handler runs
            // inside application.Run, which returns after the window closes.
            window.Closed += (sender, e) =>
            {
                module.Disconnect();
                robotViewModel.Dispose();
            };

            application.Run(window);
        }

        /// <summary>
        /// One arm holding a tool with a smart syringe and a heater, a park station with three
        /// slots and two tools, and a module that the library has no visual for, with an obstacle.
        /// </summary>
        private static SimulatedInstrument CreateInstrument()
        {
            // Descriptions are added before the objects that name them. An object's description
            // name, less its Description suffix, picks its visual in SpatialFactory: RobotHead for
            // the arm, ParkStationModule for the station and Tool for each ToolLiquid.
            var instrument = new SimulatedInstrument();
            instrument.AddDescription("RobotArmDescription", new[] { "IRobotArm" }, new ParameterDescription("RobotArmType", typeof(string), 1), new ParameterDescription("IsRobotArmLeft", typeof(bool), 2));
            instrument.AddDescription("DriveXDescription", new string[0], new ParameterDescription("AxisLength", typeof(double), 1));
            instrument.AddDescription("DriveYDescription", new string[0]);
            instrument.AddDescription("DriveZDescription", new string[0]);
            instrument.AddDescription("ToolControlDescription", new[] { "IToolControl" });
            instrument.AddDescription("ToolLiquidDescription", new[] { "ITool" }, new ParameterDescription("SyringeType", typeof(string), 1), new ParameterDescription("Volume", typeof(int), 2));
            instrument.AddDescription("SmartSyringeDescription", new string[0], new ParameterDescription("SerialNumber", typeof(string), 1), new ParameterDescription("Volume", typeof(int), 2));
            instrument.AddDescription("SyringeHeaterDescription", new[] { "IDataPublisher" });
            // The park station and the agitator share this array, so both have PositionX,
            // PositionY and PositionZ. Module.GetPosition reads them, and a missing or null value
            // gives 0, which places the park station at (0.1, 0.2, 0).
            var position = new[] { new ParameterDescription("PositionX", typeof(double), 1), new ParameterDescription("PositionY", typeof(double), 2), new ParameterDescription("PositionZ", typeof(double), 3) };
            instrument.AddDescription("ParkStationDescription", new[] { "IParkStation" }, position);
            instrument.AddDescription("ParkSlotDescription", new[] { "IParkSlot" });
            instrument.AddDescription("AgitatorDescription", new string[0], position);

            // A null parent makes a top-level object; the returned object is the parent of the
            // objects added next.
            var arm = instrument.AddObject("Left head", "RobotArmDescription", null, new Dictionary<string, object> { { "RobotArmType", "RobotArm" }, { "IsRobotArmLeft", true } });
            instrument.AddObject("X", "DriveXDescription", arm, new Dictionary<string, object> { { "AxisLength", 0.74 } });
            instrument.AddObject("Y", "DriveYDescription", arm);
            instrument.AddObject("Z", "DriveZDescription", arm);
            var toolControl = instrument.AddObject("Tool control", "ToolControlDescription", arm);
            // Volume appears on both the tool and its smart syringe;
            // ToolViewModel.UpdateParameters keeps them apart by group and copies a tool change
            // only into NotMounted parameters.
            var mountedTool = instrument.AddObject("LS1", "ToolLiquidDescription", toolControl, new Dictionary<string, object> { { "SyringeType", "Syringe 10 µl" }, { "Volume", 10 } });
            instrument.AddObject("Smart syringe", "SmartSyringeDescription", mountedTool, new Dictionary<string, object> { { "SerialNumber", "S-1" }, { "Volume", 10 } });
            instrument.AddObject("Heater", "SyringeHeaterDescription", mountedTool);

            var parkStation = instrument.AddObject("Park station", "ParkStationDescription", null, new Dictionary<string, object> { { "PositionX", 0.1 }, { "PositionY", 0.2 } });
            // Slots 1, 2 and 3 are added; slot 1 holds LS2, slot 2 holds LS3 and slot 3 stays
            // empty.
            for (int slot = 1; slot <= 3; slot++)
            {
                var parkSlot = instrument.AddObject("Slot " + slot, "ParkSlotDescription", parkStation);
                if (slot < 3)
                {
                    instrument.AddObject("LS" + (slot + 1), "ToolLiquidDescription", parkSlot);
                }
            }

            // AgitatorDescription gives the name Agitator, which SpatialFactory.NewSpatial has no
            // case for, so CreateSpatial returns null for it.
            var agitator = instrument.AddObject("Agitator", "AgitatorDescription", null, new Dictionary<string, object> { { "PositionX", 0.5 }, { "PositionY", 0.2 } });
            instrument.AddObstacle(agitator, new Cuboid(new Vector(0.5, 0.2, 0.1), new Vector(0.15, 0.15, 0.2)));
            return instrument;
        }
    }
}
