/*
 * Defines an in-scene terminal model that, when a player stands within one unit with the hand
 * attached, opens a terminal screen. Designer-editable flags choose which options that screen
 * shows, and string paths name the level, door, loading-screen and log files those options use;
 * all of them go straight to the TerminalScreen constructor. A copy constructor duplicates every
 * setting, and an in-game content load swaps in meshes read from an XML file and moves the model
 * backward.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using XEngine.Framework.Audio;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.View;



namespace Nonsentience
{
    /// <summary>
    /// Each public property below carries Category, DisplayName and Description attributes, which
    /// group it under Terminal in a property grid; the private fields behind them hold the values.
    /// </summary>
    [XmlSerializable]
    public class Terminal : TargetableModel
    {
        /// <summary>
        /// The file paths start as empty strings rather than null, so a new terminal passes empty
        /// strings, not nulls, to the screen.
        /// </summary>
        private string realWorldLevelFile = "";
        private string dataWorldLevelFile = "";
        private string openDoorFile = "";
        private string loadingRealScreenFile = "";
        private string loadingDataScreenFile = "";
        private string logScreenFile = "";

        /// <summary>
        /// The option flags start false, so a new terminal offers no options until they are set.
        /// </summary>
        bool openDoorEnabled;
        bool doorToDataWorld;
        bool switchToDataEnabled;
        bool switchToRealEnabled;
        bool toggleLasersEnabled;
        bool canNotOpenDoorEnabled;
        bool showLogEnabled;

        [Description("If true, the open door option will be displayed.")]
        [Category("Terminal")]
        [DisplayName("Open Door")]
        public bool OpenDoorOption
        {

            get { return openDoorEnabled; }
            set { openDoorEnabled = value; }
        }

        /// <summary>
        /// This only chooses where the door leads; whether the door option is shown is
        /// OpenDoorOption.
        /// </summary>
        [Description("If true, the door will open to the data world.")]
        [DisplayName("Open To Data World")]
        [Category("Terminal")]
        public bool OpenDoorToData
        {

            get { return doorToDataWorld; }
            set { doorToDataWorld = value; }
        }

        [Category("Terminal")]
        [DisplayName("Switch To Data World")]
        [Description("If true, the switch to data world will be displayed.")]
        public bool SwitchToDataWorldOption
        {

            get { return switchToDataEnabled; }
            set { switchToDataEnabled = value; }
        }

        [Description("If true, the switch to real world option will be displayed.")]
        [DisplayName("Switch to Real World")]
        [Category("Terminal")]
        public bool SwitchToRealWorldOption
        {

            get { return switchToRealEnabled; }
            set { switchToRealEnabled = value; }
        }

        [Description("If true, the toggle lasers option will be displayed.")]
        [DisplayName("Toggle Lasers")]
        [Category("Terminal")]
        public bool ToggleLasersOption
        {

            get { return toggleLasersEnabled; }
            set { toggleLasersEnabled = value; }
        }

        [Category("Terminal")]
        [Description("If true, the can not open door option will be displayed.")]
        [DisplayName("Can Not Open Door")]
        public bool CanNotOpenDoorOption
        {

            get { return canNotOpenDoorEnabled; }
            set { canNotOpenDoorEnabled = value; }
        }

        [Description("If true, the Show Log option will be displayed.")]
        [Category("Terminal")]
        [DisplayName("Show Log")]
        public bool ShowLogOption
        {

            get { return showLogEnabled; }
            set { showLogEnabled = value; }
        }
 

        [Description("File used when switching to the real world.")]
        [Category("Terminal")]
        [DisplayName("Real World File")]
        public string RealWorldFile
        {

            get { return realWorldLevelFile; }
            set { realWorldLevelFile = value; }
        }



        [Description("File used when switching to the data world.")]
        [Category("Terminal")]
        [DisplayName("Data World File")]
        public string DataWorldFile
        {

            get { return dataWorldLevelFile; }
            set { dataWorldLevelFile = value; }
        }



        [DisplayName("Open Door File")]
        [Description("File used when opening the door.")]
        [Category("Terminal")]
        public string OpenDoorFile
        {

            get { return openDoorFile; }
            set { openDoorFile = value; }
        }



        [DisplayName("Loading Screen File for Data World")]
        [Category("Terminal")]
        [Description("File used when loading a Data World Screen")]
        public string LoadingDataWorldFile
        {

            get { return loadingDataScreenFile; }
            set { loadingDataScreenFile = value; }
        }



        [Description("File used when loading a Real World Screen")]
        [DisplayName("Loading Screen File for Real World")]
        [Category("Terminal")]
        public string LoadingRealWorldFile
        {

            get { return loadingRealScreenFile; }
            set { loadingRealScreenFile = value; }
        }



        [Description("File used when showing a Log Screen")]
        [DisplayName("Log Screen File")]
        [Category("Terminal")]
        public string LogScreenFile
        {

            get { return logScreenFile; }
            set { logScreenFile = value; }
        }



        /// <summary>
        /// Constructs a new game component.
        /// </summary>
        public Terminal()
        {
            // The scale shrinks the model to 0.175 on every axis; the model content itself is left
            // to LoadContent, which sets it in game.
            Scale = new Vector3(.175f);
            OverlayName = "Terminal";
        }

        public Terminal(string modelName) : base(modelName)
        {
            Scale = new Vector3(.175f);
        }

        /// <summary>
        /// Copies all flags and file paths after the base copy, so a duplicated terminal keeps its
        /// options; a new setting needs a line here as well.
        /// </summary>
        public Terminal(Terminal terminal)
            : base(terminal)
        {
            this.openDoorEnabled = terminal.openDoorEnabled;
            this.doorToDataWorld = terminal.doorToDataWorld;
            this.switchToDataEnabled = terminal.switchToDataEnabled;
            this.switchToRealEnabled = terminal.switchToRealEnabled;
            this.toggleLasersEnabled = terminal.toggleLasersEnabled;
            this.canNotOpenDoorEnabled = terminal.canNotOpenDoorEnabled;
            this.showLogEnabled = terminal.showLogEnabled;
            this.realWorldLevelFile = terminal.realWorldLevelFile;
            this.dataWorldLevelFile = terminal.dataWorldLevelFile;
            this.openDoorFile = terminal.openDoorFile;
            this.loadingRealScreenFile = terminal.loadingRealScreenFile;
            this.loadingDataScreenFile = terminal.loadingDataScreenFile;
            this.logScreenFile = terminal.logScreenFile;
        }

        #region Implementation of ICharacterInteractable

        public override string GetActionName()
        {
            return "Access";
        }

        public override bool CanPerformAction(PlayerCharacter player)
        {
            // Both conditions must hold: for example, a player 0.8 units away with a detached hand
            // is not offered Access.
            return Vector3.Distance(player.Position, AbsolutePosition) <= 1f
                && !player.IsHandDetached;
        }

        public override void PerformAction(PlayerCharacter player)
        {
            AudioManager.PlayCue("SystemBeep", this);

            // The screen position is the player's position moved one unit along the terminal's
            // backward axis, so it follows the terminal's rotation, not the player's.
            Vector3 terminalScreenPosition = player.Position + Transformation.Backward * 1f;

            // Arguments are passed by position and many neighbours share a type (bool or string),
            // so a swapped pair would still compile and mix up settings.
            NonsentienceGame.ScreenManager.AddScreen(new TerminalScreen(ParentScene,  openDoorEnabled,
                                                                         switchToDataEnabled, dataWorldLevelFile, 
                                                                         switchToRealEnabled, realWorldLevelFile, 
                                                                         toggleLasersEnabled, canNotOpenDoorEnabled,
                                                                         doorToDataWorld, openDoorFile, loadingDataScreenFile, 
                                                                         loadingRealScreenFile, showLogEnabled, logScreenFile, 
                                                                         terminalScreenPosition));
            

            
        }

        #endregion

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            //load the creation model here
            if (IsInGame)
            {
                // Only in game are the content name and meshes replaced from Terminal.xml,
                // deserialized as a ModelX with the game's extra serializable types.
                ContentName = @"Models\Terminal\Terminal";
                // The path is relative to the working directory; a missing file makes OpenRead
                // throw before the meshes are replaced.
                Stream stream = File.OpenRead(@"Content\Models\Terminal\Terminal.xml");
                XmlSerializer serializer = new XmlSerializer(typeof(ModelX), NonsentienceGame.SerializableTypes);
                // The as cast gives null when the root is not a ModelX, and the mesh assignment
                // below then throws.
                ModelX model = serializer.Deserialize(stream) as ModelX;
                stream.Close();


                Meshes = model.Meshes;

                DefaultBoundingBox = model.DefaultBoundingBox;
                // Shifts the model 0.75 units along its own backward axis, using the
                // transformation as it stands before base.LoadContent runs.
                Position = Position + Transformation.Backward * .75f;


            }
            // The base load runs after the swap, so in game it works with the XML meshes and
            // bounding box, and otherwise with whatever the constructor set up.
            base.LoadContent(device, content);
        }

        

    }
}
