/*
 * Runs the example warehouse scene end to end. Each test writes a copy of the shipped config and
 * plan into a fresh temporary folder, edited where the case needs it, then points the
 * streaming-assets path there and connects a plan-playing peer. It then loads and steps the scene
 * and checks the floor tiles, robot placement, canvas text, console output, saved statistics and
 * camera control. Console output goes to a buffer for each test. Disposal restores the console and
 * clears the held input state. Helpers look up robots in id order, tiles by grid cell and a
 * robot's cube colour.
 */
using System;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using DefaultNamespace;
using Example;
using Newtonsoft.Json.Linq;
using Unity.MLAgents;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

// The engine stand-in's scene, input and console are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The jobs, through the scene that the example builds, the shipped config and plan (changed
    /// where a case needs it) and the example's plan-playing peer.
    /// </summary>
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own temporary folder
        /// for the written config, plan and InputOutput files, and in some cases for Stats.json
        /// too.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Collects everything the scene prints, so tests can search it for the RobotIDs message or
        /// for "Collision!".
        /// </summary>
        private readonly StringWriter console = new StringWriter();
        /// <summary>
        /// Read when the field is initialised, before the constructor redirects the console, so
        /// Dispose can put the original writer back.
        /// </summary>
        private readonly TextWriter standardOutput = Console.Out;

        public SceneTests()
        {
            // Redirected before Load runs, so output from loading and from every step lands in the
            // buffer.
            Console.SetOut(console);
        }

        public void Dispose()
        {
            Console.SetOut(standardOutput);
            // Held keys, mouse buttons and axes are static, so a test that holds W or the right
            // button would otherwise carry that input into the next test.
            Input.HeldKeys.Clear();
            Input.HeldMouseButtons.Clear();
            Input.Axes.Clear();
        }

        /// <summary>
        /// Parses the file again on every call, so an edit made through one call never reaches
        /// another caller.
        /// </summary>
        private static JObject Shipped(string file) =>
            JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "shipped", file)));

        /// <summary>
        /// The order matters: the files are written first, then the streaming-assets path and the
        /// peer are set, and WarehouseScene.Load runs last so that it reads these copies.
        /// </summary>
        private WarehouseScene Load(bool centralized, Action<JObject> changeConfig = null, Action<JObject> changePlan = null,
            string statsDirectory = null)
        {
            var config = Shipped("warehouse.json");
            // The hook edits the parsed object in place before it is serialised, for example
            // setting Rotation to 40.
            changeConfig?.Invoke(config);
            File.WriteAllText(Path.Combine(folder, "warehouse.json"), config.ToString());
            // A null statsDirectory is written as a JSON null, which the statistics test expects
            // to produce "No directory was provided".
            var inputOutput = new JObject { ["ConfigFile"] = "warehouse.json", ["StatsDirectory"] = statsDirectory };
            File.WriteAllText(Path.Combine(folder, "InputOutput.json"), inputOutput.ToString());
            var plan = Shipped("plan.json");
            changePlan?.Invoke(plan);
            File.WriteAllText(Path.Combine(folder, "plan.json"), plan.ToString());

            Application.streamingAssetsPath = folder;
            // The camera test derives its expected move from this step, so one step with W held
            // should move CAMERA_SPEED * 0.02.
            Time.fixedDeltaTime = 0.02f;
            // The peer reads the written plan, not the shipped one, so plan edits such as an empty
            // Goals list or a changed first step reach the run.
            Academy.Instance.Connect(new PlanPeer(Path.Combine(folder, "plan.json")));
            return WarehouseScene.Load(centralized);
        }

        /// <summary>
        /// Robots come back in robotIds order, and the tests rely on index i matching
        /// InitialNodes[i], GoalNodes[i] and the plan's Goals[i].
        /// </summary>
        private static IRobot[] Robots(WarehouseScene scene) =>
            scene.Manager.robotIds.Select(id => scene.Manager.robotGameObjects[id].GetComponent<IRobot>()).ToArray();

        /// <summary>
        /// Find searches only direct children, so the lookup goes first to "Agent" and then to
        /// "AgentCube_Blue".
        /// </summary>
        private static Color CubeColor(IRobot robot) =>
            robot.GetMonoBehaviour().transform.Find("Agent").Find("AgentCube_Blue").GetComponent<Renderer>().material.color;

        /// <summary>
        /// Grid rows map to world x and columns to world z. Single throws unless exactly one tile
        /// sits at that cell.
        /// </summary>
        private static Tile TileAt(WarehouseScene scene, int row, int column) =>
            scene.Floor.GetComponentsInChildren<Tile>().Single(t => t.transform.position.x == row && t.transform.position.z == column);

        [Theory]
        [InlineData(40, null, "Invalid rotation in config file, rotation should be a divisor of 90")]
        [InlineData(90, "/no/such/folder", "Directory provided in InputOutput.json does not exist: /no/such/folder")]
        public void ReadErrorIsShownAndNothingIsBuilt(int rotation, string statsDirectory, string message)
        {
            // Both cases fail while reading: a rotation of 40, or a stats directory that does not
            // exist. After ten steps the error shows on the canvas and no parameters, robots or
            // tiles exist.
            var scene = Load(true, config => config["Rotation"] = rotation, statsDirectory: statsDirectory);
            scene.Run(10);

            Assert.Equal(message, scene.Canvas.text);
            Assert.Null(scene.Manager.parameters);
            Assert.Null(scene.Manager.robotGameObjects);
            Assert.Empty(scene.Floor.GetComponentsInChildren<Tile>());
        }

        [Fact]
        public void FloorHasATilePerCellWithWallsArrowsAndGoalColoursAndTheCameraLooksAtIt()
        {
            var scene = Load(true);
            // A single step is enough to build the floor, the robots and the camera.
            SceneLoop.Step();

            // There is one tile for each cell of the shipped matrix.
            Assert.Equal(30, scene.Floor.GetComponentsInChildren<Tile>().Length);
            var wall = TileAt(scene, 0, 0);
            Assert.Equal(Constants.HEIGHT_WALL, wall.transform.localScale.y);
            Assert.True(wall.GetComponent<BoxCollider>().enabled && wall.GetComponent<BoxCollider>().isTrigger);
            Assert.Equal(Constants.COLOR_WALL, wall.GetComponent<Renderer>().material.color);
            var plain = TileAt(scene, 2, 2);
            Assert.Equal(Constants.HEIGHT_TILE, plain.transform.localScale.y);
            Assert.False(plain.GetComponent<BoxCollider>().enabled);
            Assert.False(plain.transform.Find(Constants.TILE_ARROW_1).gameObject.activeSelf);
            Assert.Equal(Constants.COLOR_TILE, plain.GetComponent<Renderer>().material.color);
            // East, south, west and north arrows turn 0, 90, 180 and 270 degrees.
            var arrows = new[] { TileAt(scene, 1, 2), TileAt(scene, 2, 4), TileAt(scene, 3, 2), TileAt(scene, 2, 1) };
            // Rounding before taking the remainder maps an angle such as 359.9999 to 360 and then
            // to 0, so east compares as 0.
            Assert.Equal(new[] { 0.0, 90, 180, 270 }, arrows.Select(t => Math.Round(t.transform.eulerAngles.y) % 360));
            Assert.All(arrows, t => Assert.True(t.transform.Find(Constants.TILE_ARROW_1).gameObject.activeSelf));
            // Every goal cell's tile carries the colour that goalNodesColors gives it.
            foreach (var (cell, color) in scene.Manager.goalNodesColors)
            {
                Assert.Equal(color, TileAt(scene, cell.Row, cell.Column).GetComponent<Renderer>().material.color);
            }

            var camera = scene.Camera.transform;
            AssertNear(new Vector3(7, 6, -1), camera.position);
            var toCenter = scene.Floor.GetBoundsWithChildren().center - camera.position;
            // Dividing by the magnitude makes the direction to the floor's centre a unit vector,
            // so it can be compared with the camera's rotated forward.
            AssertNear(toCenter / toCenter.magnitude, camera.rotation * Vector3.forward);
        }

        [Fact]
        public void RobotsStartAtTheirNodesColouredLikeTheirPresetGoals()
        {
            // Fixing the goal order and emptying the plan's Goals makes the robots take their
            // goals from the config's GoalNodes.
            var scene = Load(false, config => config["GoalNodesOrderNotFixed"] = false, plan => plan["Goals"] = new JArray());
            SceneLoop.Step();

            var config = Shipped("warehouse.json");
            var robots = Robots(scene);
            Assert.Equal(2, robots.Length);
            for (var i = 0; i < robots.Length; i++)
            {
                var initial = config["InitialNodes"][i].ToObject<Node>();
                var goal = config["GoalNodes"][i].ToObject<Node>();
                var transform = robots[i].GetMonoBehaviour().transform;
                // Robots stand at height 0.445, with row on x and column on z.
                AssertNear(new Vector3(initial.GridPosition.Row, 0.445f, initial.GridPosition.Column), transform.position);
                Assert.Equal(initial.Degrees, Math.Round(transform.eulerAngles.y));
                Assert.True(transform.GetComponent<BoxCollider>().isTrigger);
                Assert.Equal(goal, robots[i].goalNode);
                Assert.Equal(scene.Manager.goalNodesColors[goal.GridPosition], CubeColor(robots[i]));
            }
        }

        [Fact]
        public void WarehouseGoesToTheAlgorithmAndTheCanvasWaitsForTheFirstAction()
        {
            var scene = Load(true);
            SceneLoop.Step();

            // For robot ids 12 and 13, the message printed on the first step would contain
            // "RobotIDs":[12,13].
            Assert.Contains($"\"RobotIDs\":[{string.Join(",", scene.Manager.robotIds)}]", console.ToString());
            Assert.Equal(Constants.WAITING_MESSAGE, scene.Canvas.text);
            // The waiting message must clear within 30 steps, once the peer's first action
            // arrives.
            for (var step = 0; step < 30 && scene.Manager.simulationWaitingForFirstAction; step++)
            {
                SceneLoop.Step();
            }
            Assert.False(scene.Manager.simulationWaitingForFirstAction);
            Assert.Equal("", scene.Canvas.text);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RunBringsTheRobotsToTheirGoalsAndSavesTheStatistics(bool centralized)
        {
            // Statistics go into the test's own folder. The 10000 steps are an upper bound, not
            // the length of the run.
            var scene = Load(centralized, statsDirectory: folder);
            scene.Run(10000);

            var statsFile = Path.Combine(folder, "Stats.json");
            Assert.Equal("statistics saved to " + statsFile, scene.Canvas.text);
            var stats = JObject.Parse(File.ReadAllText(statsFile));
            // The shipped plan yields the same totals in both modes.
            Assert.Equal(6, (int)stats["MakeSpan"]);
            Assert.Equal(10, (int)stats["SumOfCosts"]);
            Assert.True((double)stats["TimeInMsUntilFirstAction"] > 0);
            var robots = Robots(scene);
            var goals = Shipped("plan.json")["Goals"].ToObject<Node[]>();
            for (var i = 0; i < robots.Length; i++)
            {
                var transform = robots[i].GetMonoBehaviour().transform;
                // The expected y is copied from the actual position, so only x and z are compared.
                AssertNear(new Vector3(goals[i].GridPosition.Row, transform.position.y, goals[i].GridPosition.Column), transform.position);
                Assert.Equal(goals[i].Degrees, Math.Round(transform.eulerAngles.y));
            }
            if (centralized)
            {
                // Only the centralized scene puts BehaviorParameters on the manager, and the test
                // expects 8 observations and 8 action branches for the shipped warehouse.
                var brain = scene.Manager.GetMonoBehaviour().GetComponent<BehaviorParameters>().BrainParameters;
                Assert.Equal(8, brain.VectorObservationSize);
                Assert.Equal(8, brain.ActionSpec.BranchSizes.Length);
            }
        }

        [Fact]
        public void GoalsFromThePlanAreTakenWhenTheOrderIsNotFixed()
        {
            // With the shipped config unchanged, each robot takes the plan's goal at its index,
            // and its cube takes that goal tile's colour.
            var scene = Load(true);
            SceneLoop.Step();

            var goals = Shipped("plan.json")["Goals"].ToObject<Node[]>();
            Assert.Equal(goals, Robots(scene).Select(robot => robot.goalNode));
            Assert.Equal(goals.Select(goal => scene.Manager.goalNodesColors[goal.GridPosition]), Robots(scene).Select(CubeColor));
        }

        [Theory]
        [InlineData(false, true, "unity not excepting goal assignment from Python code, goals are preset")]
        [InlineData(true, false, "The Python code did not assign a goal node for robot with instanceID {0}")]
        public void GoalAssignmentOutOfTurnStopsTheRunWithItsMessage(bool orderNotFixed, bool planHasGoals, string message)
        {
            // A fixed order while the plan still sends goals is refused as out of turn. An unfixed
            // order with an empty goal list reports the first robot's id, filled into {0}.
            var scene = Load(true, config => config["GoalNodesOrderNotFixed"] = orderNotFixed,
                plan => plan["Goals"] = planHasGoals ? plan["Goals"] : new JArray());
            scene.Run(100);

            Assert.True(scene.Manager.simulationDone);
            Assert.Equal(string.Format(message, scene.Manager.robotIds[0]), scene.Canvas.text);
        }

        [Fact]
        public void TouchingAWallHaltsEveryRobot()
        {
            // Robot 0 heads north from (1, 1) into the wall at (0, 1).
            var scene = Load(true, changePlan: plan => plan["Steps"][0][0] = JToken.FromObject(new Node(new Position(0, 1), 270)));
            scene.Run(1000);

            Assert.True(scene.Manager.collisions);
            Assert.Contains("Collision!", console.ToString());
            // Positions are captured after the collision, and 30 more steps must leave every robot
            // exactly where it was.
            var places = Robots(scene).Select(robot => robot.GetMonoBehaviour().transform.position).ToArray();
            for (var step = 0; step < 30; step++)
            {
                SceneLoop.Step();
            }
            Assert.Equal(places, Robots(scene).Select(robot => robot.GetMonoBehaviour().transform.position));
        }

        [Theory]
        [InlineData(false, "No statistics saved. No directory was provided.")]
        [InlineData(true, "Could not find a part of the path")]
        public void StatisticsThatCannotBeSavedAreReportedOnTheCanvas(bool statsDirectoryGoneBeforeTheEnd, string message)
        {
            // In the true case a real directory is passed to Load and then deleted before running,
            // so saving at the end fails with an IO message.
            var statsDirectory = statsDirectoryGoneBeforeTheEnd ? Directory.CreateTempSubdirectory().FullName : null;
            var scene = Load(false, statsDirectory: statsDirectory);
            if (statsDirectory != null)
            {
                Directory.Delete(statsDirectory);
            }
            scene.Run(10000);

            // The robots still reach their goals, and only the save fails.
            Assert.True(scene.Manager.AllRobotsAtGoalNode());
            // StartsWith is used because the IO message goes on to name the path.
            Assert.StartsWith(message, scene.Canvas.text);
        }

        [Fact]
        public void CameraMovesOnKeysTurnsWithTheRightButtonAndFocusesOnAnObject()
        {
            var scene = Load(true);
            SceneLoop.Step();
            var camera = scene.Camera.transform;
            var center = scene.Floor.GetBoundsWithChildren().center;
            var distance = (center - camera.position).magnitude;

            // W is held for exactly one step. The camera starts out facing the centre, so the
            // distance shrinks by CAMERA_SPEED * fixedDeltaTime.
            Input.HeldKeys.Add(KeyCode.W);
            SceneLoop.Step();
            Input.HeldKeys.Clear();
            Assert.Equal(distance - Constants.CAMERA_SPEED * Time.fixedDeltaTime, (center - camera.position).magnitude, 3);

            var turn = camera.eulerAngles;
            // With the right button held and Mouse X at 1, yaw grows by CAMERA_SENSITIVITY while
            // pitch stays the same.
            Input.HeldMouseButtons.Add(1);
            Input.Axes["Mouse X"] = 1;
            SceneLoop.Step();
            Assert.Equal(turn.y + Constants.CAMERA_SENSITIVITY, camera.eulerAngles.y, 3);
            Assert.Equal(turn.x, camera.eulerAngles.x, 3);

            // For a factor of 1.2 the distance is extent * 1.2 / sin 30°, that is extent * 2.4. An
            // extent of 5 puts the camera 12 behind the floor, with the near clip plane at 12 - 5
            // = 7.
            scene.Camera.FocusOn(scene.Floor, 1.2f);
            var extent = scene.Floor.GetBoundsWithChildren().extents.magnitude;
            var focusDistance = extent * 1.2f / MathF.Sin(MathF.PI / 6);
            AssertNear(scene.Floor.transform.position - Vector3.forward * focusDistance, camera.position);
            Assert.Equal(focusDistance - extent, scene.Camera.nearClipPlane, 3);
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // The vectors are compared by the length of their difference, with a tolerance of
            // 0.05.
            Assert.True((expected - actual).magnitude < 0.05f, $"expected {expected}, was {actual}");
        }
    }
}
