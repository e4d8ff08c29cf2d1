/*
 * Runs a play session as a game state while also acting as the controller that steers the player's
 * avatar. Enter builds the HUD and hooks the static CameraControls input handler. Each Update then
 * syncs music, reacts to damage with camera shake, refreshes the log and HUD, and in tactical view
 * handles mouse selection, group hotkeys and move orders. It then advances the scenario and
 * simulation and blends the avatar and tactical cameras into the "default" camera. CameraControls
 * writes static movement flags, a wheel delta and a toggle request, which Update and Control
 * consume later. Two nested helpers draw fading ground markers and per-object selection overlays.
 */
namespace StateManager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using GameLogic;
    using XNAEngine; // For XNAGame and XNA2DObject
    using XNAEngine.XNACameras; // For XNACamera and XNACameraManager
    using XNAEngine.XNAObjects; // For XNAObject, XNAModel, and XNATexturedQuad
    using XNAEngine.XNAScene; // For IXNASceneNode

    internal class PlayState : IXNAGameState, IController
    {
        /// <summary>
        /// Bounds for m_fZoomHeight, the tactical camera's height above the avatar; Update clamps
        /// the height to this range every frame.
        /// </summary>
        public const float MAX_ZOOMHEIGHT = 400f;
        public const float MIN_ZOOMHEIGHT = 50f;

        /// <summary>
        /// The 0x50 alpha in BaseColor is the resting alpha that UpdateLog fades log lines down to;
        /// LogGreen and LogRed start at full alpha and so stand out until they fade.
        /// </summary>
        public static Color BaseColor = new Color(0xFF, 0xFF, 0xFF, 0x50);
        public static Color LogGreen = new Color(0x77, 0xFF, 0x77, 0xFF);
        public static Color LogRed = new Color(0xFF, 0x77, 0x77, 0xFF);
    
        /// <summary>
        /// Assigned in the constructor and read by the static CameraControls and by
        /// SelectionManager.Update, so a PlayState must exist before either runs.
        /// </summary>
        public static PlayState Singleton;

        /// <summary>
        /// Pitch of minus a quarter turn with no yaw or roll; Update assigns it to the tactical
        /// camera every frame so that camera always looks straight down.
        /// </summary>
        private Quaternion QuaternionDown = Quaternion.CreateFromYawPitchRoll(0, -MathHelper.PiOver2, 0);
        /// <summary>
        /// Static, and created only in Update when m_cameraAvatar is null; nothing in this class
        /// sets them back to null, so a later PlayState reuses the cameras made by an earlier one.
        /// </summary>
        private static XNACamera m_cameraAvatar;
        private static XNACamera m_cameraTactical;
        /// <summary>
        /// Cleared and then set again from W, S, A and D on every CameraControls call; Control
        /// reads them to move the avatar, so the keys drive the vehicle rather than the camera.
        /// </summary>
        private static bool m_bForward = false;
        private static bool m_bBackward = false;
        private static bool m_bLeft = false;
        private static bool m_bRight = false;
        /// <summary>
        /// Set when Space is clicked in CameraControls and consumed once in Update, which flips
        /// m_bViewTactical and clears the request.
        /// </summary>
        private static bool m_bToggleActiveCameraRequest = false;
        /// <summary>
        /// Mouse wheel delta divided by 5, so a wheel step of 120 gives 24 units. Update adds it to
        /// the zoom height and then zeroes it, so each delta is applied only once.
        /// </summary>
        private static float m_fWheelMove = 0f;
        /// <summary>
        /// Accumulated from mouse movement at 0.01 per unit of movement, and only while the
        /// tactical view is not fully reached; the pitch has no clamp.
        /// </summary>
        private static float m_fCameraYaw = 0f;
        private static float m_fCameraPitch = 0f;
        /// <summary>
        /// The view the camera is heading toward; m_fCameraSlerp moves toward 1 when this is true
        /// and toward 0 when it is false.
        /// </summary>
        private bool m_bViewTactical = false;
        
        private XNAString m_xnastringViewType;
        private XNAString m_xnastringObjective;
        private XNAString m_xnastringAction;
        private XNAString m_xnastringStatus;
        private XNAString m_xnastringCrystalsText;
        private XNAString m_xnastringCrystals;
        /// <summary>
        /// Starting at NaN makes the first comparison in UpdateStats unequal, because NaN never
        /// equals any value, so the text is written on the first frame.
        /// </summary>
        private float m_fCrystalsDisplayed = float.NaN;
        private XNAString m_xnastringCreditsText;
        private XNAString m_xnastringCredits;
        private float m_fCreditsDisplayed = float.NaN;
        private XNAString m_xnastringArmorText;
        private XNASprite m_spriteCursor;
        private XNASprite m_spriteCrosshairs;
        private XNASprite m_spriteSelectionBox;
        private Cue m_cueUI;
        /// <summary>
        /// Set outside this class. Update pauses or resumes it to follow StartState.MusicEnabled,
        /// and Exit stops it and drops the reference.
        /// </summary>
        public Cue BGM;
        public AudioListener m_audiolistener;
        /// <summary>
        /// The committed selection. The second manager holds only what the current drag box covers
        /// and is merged into this one when mouse button 0 is released.
        /// </summary>
        private SelectionManager m_selectionmanager;
        private SelectionManager m_selectionmanagerSelectionBox;
        /// <summary>
        /// Drag anchor, recorded on the click that starts a box selection and compared with the
        /// current mouse position while the button is held.
        /// </summary>
        private Point m_pMouseLastClick;
        private MarkerManager m_markermanager = new MarkerManager();
        // Camera Shake Memebrs
        private Vector3 m_vCamShake = Vector3.Zero;
        /// <summary>
        /// Update adds m_vCamShake to the blended camera position and multiplies this rotation onto
        /// the blended camera rotation; both are neutral when no shake is active.
        /// </summary>
        private Quaternion m_qCamShake = Quaternion.Identity;
        /// <summary>
        /// Remaining shake steps. AddShake sets it, and UpdateShake uses up one step each time its
        /// timer expires.
        /// </summary>
        private int m_iNumShakes = 0;
        /// <summary>
        /// Seconds until the next shake step; at zero or below, UpdateShake either starts a new
        /// step or resets the shake.
        /// </summary>
        private float m_fTimeToNextShake = 0;
        /// <summary>
        /// Counts the timer down by the simulation step. When it expires with steps left, it draws
        /// a new random delay and offset and uses up one step. After ten steps from AddShake, the
        /// offset and rotation go back to neutral.
        /// </summary>
        private void UpdateShake()
        {
            m_fTimeToNextShake -= Simulation.Singleton.UpdateSeconds;
            if( m_fTimeToNextShake <= 0 )
            {
                if( m_iNumShakes > 0 )
                {
                    // The next step comes after a random delay scaled by 0.1 seconds, so the
                    // jitter changes at an uneven rate.
                    m_fTimeToNextShake = GameLogic.Simulation.Singleton.GetRandom * 0.1f;
                    m_vCamShake = new Vector3( GameLogic.Simulation.Singleton.GetRandom * 1.0f, GameLogic.Simulation.Singleton.GetRandom * 1f, GameLogic.Simulation.Singleton.GetRandom * 1f );

                    m_iNumShakes--;

                    // Offsets of 0.1 or shorter keep their raw value and the previous rotation.
                    // Longer ones are normalized in place, so the position offset becomes unit
                    // length and also serves as the rotation axis, with an angle scaled by 0.3
                    // radians.
                    if( m_vCamShake.Length() > 0.1f )
                    {
                        
                        m_vCamShake.Normalize();

                        Quaternion.CreateFromAxisAngle( ref m_vCamShake, GameLogic.Simulation.Singleton.GetRandom * 0.3f, out m_qCamShake );
                    }
                }
                else
                {
                    // Leaving the timer at zero means every later frame checks the step count
                    // again, so an AddShake call takes effect on the very next UpdateShake.
                    m_vCamShake = Vector3.Zero;
                    m_qCamShake = Quaternion.Identity;

                    m_fTimeToNextShake = 0;
                }
            }
        }
        /// <summary>
        /// Sets the shake count to 10; each hit restarts the count instead of adding to it.
        /// </summary>
        private void AddShake()
        {
            m_iNumShakes = 10;
        }

        /// <summary>
        /// Four HUD lines built by SetupLog; index 0 holds the newest message.
        /// </summary>
        private List<XNAString> m_Log;
        private Vector3 m_vDebugFirst;
        private Vector3 m_vDebugSecond;
        /// <summary>
        /// Starts at 150 and stays between MIN_ZOOMHEIGHT and MAX_ZOOMHEIGHT; mouse wheel deltas
        /// move it.
        /// </summary>
        private float m_fZoomHeight = 150f;
        /// <summary>
        /// Init takes the avatar from this scenario's Init. Update calls its Update every frame,
        /// and Exit calls its Cleanup.
        /// </summary>
        private Scenario m_scenario = new Scenario_1();
        /// <summary>
        /// One list per digit key, slots 0 to 9; Ctrl+digit fills a slot and the digit alone
        /// reselects it. The constructor creates all ten lists, so no slot is ever null.
        /// </summary>
        private ArrayList[] m_Groups = new ArrayList[MaxGroups];
        private const int MaxGroups = 10;
        private Cue m_cueSelect;
        /// <summary>
        /// Longest aim distance used in Control. It is also the starting value of
        /// m_fLastFocusDistance and the terrain search range when the aim ray hits no object.
        /// </summary>
        public const float FocusDistance = 500f;
        public const float MinFocusDistance = 100f;

        /// <summary>
        /// Copies the live objects of the avatar's team from the current selection into group slot
        /// iGroup, which must be 0 to 9. With bClear false the new objects are appended, and an
        /// object already in the group is added again.
        /// </summary>
        public void SetGroup(int iGroup, bool bClear)
        {
            int iCounter = 0;

            // The group is emptied before the selection is checked, so Ctrl+digit with nothing
            // valid selected leaves the group empty and shows only the warning.
            if (bClear == true)
            {
                m_Groups[iGroup].Clear();
            }

            // Objects that are dead or on another team are skipped silently, and only accepted
            // objects count toward the logged number.
            foreach (GameLogic.Object obj in m_selectionmanager.GetSelected())
            {
                if ((obj.Live == true) && (obj.Team == m_avatar.Team))
                {
                    iCounter++;
                    m_Groups[iGroup].Add(obj);
                }
            }

            // Example: three friendly tanks selected give "Group 3 formed (3 units)" plus a click
            // sound, and a single tank uses the singular "unit".
            if (iCounter > 0)
            {
                m_cueSelect = XNASound.Global.Play("ClickShort");

                if (iCounter == 1)
                {
                    Log("Group " + iGroup + " formed (" + iCounter + " unit)", LogGreen);
                }
                else
                {
                    Log("Group " + iGroup + " formed (" + iCounter + " units)", LogGreen);
                }
            }
            else
            {
                Log("Select units first before forming group", Color.Yellow);
            }
        }
        /// <summary>
        /// Rebuilds the selection from group slot iGroup and gives each live member a fresh 20x20
        /// "Selected" overlay sprite. Dead members are skipped but stay in the group list.
        /// </summary>
        public void LoadGroup(int iGroup, bool bClear)
        {
            int iCounter = 0;

            // With bClear false the group is merged into the existing selection.
            // SelectionManager.Add ignores objects already selected, but the counter still counts
            // them.
            if (bClear == true)
            {
                m_selectionmanager.Clear();
            }

            // Each live entry counts once toward the logged number, including an object that
            // appears twice in the list.
            foreach (GameLogic.Object obj in m_Groups[iGroup])
            {
                if (obj.Live == true)
                {
                    XNASprite sprite = new XNASprite("Resources/Selected");
                    sprite.SetRect(new Rectangle(0, 0, 20, 20));

                    m_selectionmanager.Add(obj, sprite);
                    iCounter++;
                }
            }

            if (iCounter > 0)
            {
                m_cueSelect = XNASound.Global.Play("ClickShort");

                if (iCounter == 1)
                {
                    Log("Group " + iGroup + " selected (" + iCounter + " unit)", LogGreen);
                }
                else
                {
                    Log("Group " + iGroup + " selected (" + iCounter + " units)", LogGreen);
                }
            }
            else
            {
                Log("There are no units in Group " + iGroup, Color.Yellow);
            }
        }

        /// <summary>
        /// SelectionManager.Update compares each object's team with this avatar's team to choose
        /// the overlay color.
        /// </summary>
        public ControllableObject GetAvatar()
        {
            return m_avatar;
        }

        public bool IsSelected(GameLogic.Object obj)
        {
            return m_selectionmanager.Contains(obj);
        }

        /// <summary>
        /// Set by Init from the scenario. Most per-frame code dereferences it without a check, so
        /// Init must have run first.
        /// </summary>
        private ControllableObject m_avatar = null;
        /// <summary>
        /// The nearest actionable object, looked up again each frame while the avatar is alive with
        /// hit points; the U key applies its action to the avatar.
        /// </summary>
        private GameLogic.Knowledge.IActionable m_actionable = null;
        private XNASprite m_spriteObjective = new XNASprite( "Resources/Selected" );
        /// <summary>
        /// When true, Update draws a pulsing yellow box over the primary truck depot on screen.
        /// </summary>
        public bool ShowObjectivePosition = false;
    
        /// <summary>
        /// Registers this state's audio listener with the global sound system, so Update can place
        /// 3D sound at the camera by moving the listener.
        /// </summary>
        public PlayState()
        {
            Singleton = this;

            m_audiolistener = new AudioListener();
            XNASound.Global.AudioListener = m_audiolistener;

            // Create m_Groups
            for (int i = 0; i < MaxGroups; ++i)
            {
                // Every group slot gets an empty list here, so SetGroup and LoadGroup can index
                // any slot from 0 to 9 without a null check.
                m_Groups[i] = new ArrayList();
            }
        }

        private void SetupLog()
        {
            m_Log = new List<XNAString>();
            for (int i = 0; i < 4; ++i)
            {
                XNAString xnastring = new XNAString("", "Resources/Fonts/ArialSmall", new Vector2(300f, 50f - (i * 10f)), 0, BaseColor);
                XNAGame.Global.Add(xnastring);
                xnastring.Visible = true;
                m_Log.Add(xnastring);
            }
        }
        /// <summary>
        /// Pushes a message onto the four-line log: each line takes the text and color of the newer
        /// line below it, the oldest is dropped, and the new text goes into index 0. Needs SetupLog
        /// (through Init) to have run first.
        /// </summary>
        public void Log(string s, Color color)
        {
            int i = m_Log.Count - 1;
            while (i > 0)
            {
                m_Log[i].Text = m_Log[i - 1].Text;
                m_Log[i].ForeColor = m_Log[i - 1].ForeColor;
                i--;
            }
            m_Log[0].Text = s;
            m_Log[0].ForeColor = color;

            // The "Alert" sound plays for every color except LogRed, so red messages are logged
            // silently.
            if( color != LogRed )
            {
                m_cueUI = XNASound.Global.Play("Alert");
            }
        }
        /// <summary>
        /// Lowers each line's alpha by one per call until it reaches BaseColor's alpha of 80. A
        /// full-alpha line at 255 needs 175 calls, so the fade is counted in frames, not seconds.
        /// </summary>
        private void UpdateLog()
        {
            foreach (XNAString str in m_Log)
            {
                float alpha = str.ForeColor.A;
                // Lines already at or below the resting alpha are left alone; the floor only
                // matters once a line is exactly one step above it.
                if (alpha > BaseColor.A)
                {
                    alpha--;
                    if (alpha < BaseColor.A)
                    {
                        alpha = BaseColor.A;
                    }
                    str.ForeColor = new Color(str.ForeColor.R, str.ForeColor.G, str.ForeColor.B, (byte)alpha);
                }
            }
        }
        
        /// <summary>
        /// Shows s as the objective text in yellow; the text stays until the next call.
        /// </summary>
        public void SetObjective(string s)
        {
            m_xnastringObjective.SetString(s, Color.Yellow);
        }
        /// <summary>
        /// Update overwrites the action text every frame while the avatar is a live MotorizedObject
        /// with hit points, so text set here lasts only while that does not hold.
        /// </summary>
        public void SetAction(string s)
        {
            m_xnastringAction.SetString(s, Color.YellowGreen);
        }

        /// <summary>
        /// Six outcome texts ordered from worst to best, one for each credit band checked in
        /// GetEndingMessage.
        /// </summary>
        public static string[] EndingMessages = 
        {
        "Since your contract stipulates that you pay\n"
        + "for all losses, you work at\n"
        + "the mining base washing dishes\n"
        + "every day for nearly four years.\n\n"
        + "You manage to save enough to buy\n"
        + "a brand new hovertank.\n\n"
        + "The next day a hyperspatial anomaly\n"
        + "engulfs and disintegrates the entire planet.\n\n\n"
        + "TRY AGAIN",
        "You have no savings, so you work at\n"
        + "the mining base washing dishes\n"
        + "every day for nearly two years.\n\n" 
        + "You manage to save enough to buy\n"
        + "a brand new hovertank.\n\n" 
        + "The next day a hyperspatial anomaly\n"
        + "engulfs and disintegrates the entire planet.\n\n\n"
        + "TRY AGAIN",
        "You have just enough to buy a new hovertank.\n\n"
        + "While delivering your new hovertank\n"
        + "the delivery man accidentally drives it\n"
        + "through the colony antimatter\n"
        + "chambers, vaporizing the entire colony\n\n"
        + "TRY AGAIN",
        "Fortunately, you have saved enough\n"
        + "to open small store on a remote\n"
        + "paradise planet.\n\n"
        + "The next day, you read that\n"
        + "the mining colony was engulfed\n"
        + "by a hyperspace anomaly.\n\n"
        + "You sell special edition souvenir rocks at your shop.\n\n"
        + "NOT BAD",
        "Fortunately, you have saved a small fortune.\n"
        + "You retire.\n\n"
        + "The next day, you suffer a paper cut\n"
        + "while counting your wads of cash.\n"
        + "You die of an infection.\n\n"
        + "The natives build a small statue\n"
        + "in your honor.\n\n"
        + "NOT BAD",
        "You walk away, already rich beyond\n"
        + "your wildest dreams.\n\n"
        + "You suffer a paper cut while counting\n"
        + "your wads of cash.\n\n"
        + "You use a crisp new 1000 Peso bill\n"
        + "as a band aid.\n\n"
        + "Life is good.\n\n"
        + "WELL DONE"
        };

        /// <summary>
        /// Picks an ending from PlayerData.Singleton.Credits by thresholds: below 0, 1000, 2000,
        /// 5000 and 10000, else the last message. Example: 4500 credits falls below 5000 and
        /// returns message 3.
        /// </summary>
        public static string GetEndingMessage(float fCredits)
        {
            if (PlayerData.Singleton.Credits < 0)
            {
                return EndingMessages[0];
            }

            if (PlayerData.Singleton.Credits < 1000)
            {
                return EndingMessages[1];
            }

            if (PlayerData.Singleton.Credits < 2000)
            {
                return EndingMessages[2];
            }

            if (PlayerData.Singleton.Credits < 5000)
            {
                return EndingMessages[3];
            }

            if (PlayerData.Singleton.Credits < 10000)
            {
                return EndingMessages[4];
            }
            
            return EndingMessages[5];
        }
        
        /// <summary>
        /// Adjusted one unit per frame by Alt+I, M, J and K in UpdateDebugCoords and printed to the
        /// console.
        /// </summary>
        public static float DebugX = 0f;
        public static float DebugY = 0f;

        /// <summary>
        /// Builds the per-session objects. These are the selection managers, the HUD strings, the
        /// log, the crosshair and selection-box sprites, and the avatar taken from the scenario
        /// with this state as its controller. Enter calls it first, and the label, credit, crystal
        /// and cursor items made here are added to the 2D layer in Enter, not here.
        /// </summary>
        private void Init()
        {
            m_actionable = null;
            m_selectionmanager = new SelectionManager();
            m_selectionmanagerSelectionBox = new SelectionManager();
            m_xnastringViewType = new XNAString("Hovertank", "Resources/Fonts/Arial", new Vector2(100, 100), 0, Color.Aqua);
            XNAGame.Global.Add(m_xnastringViewType);
            m_xnastringObjective = new XNAString("", "Resources/Fonts/Arial", new Vector2(400, 120), 0, Color.Yellow);
            XNAGame.Global.Add(m_xnastringObjective);
            m_xnastringAction = new XNAString("", "Resources/Fonts/Arial", new Vector2(400, 400), 0, Color.Yellow);
            XNAGame.Global.Add(m_xnastringAction);
            m_xnastringStatus = new XNAString("", "Resources/Fonts/Arial", new Vector2(400, 560), 0, Color.Aqua);
            XNAGame.Global.Add(m_xnastringStatus);
            m_xnastringStatus.Visible = false;
            m_xnastringArmorText = new XNAString("ARMOR", "Resources/Fonts/Arial", new Vector2(48, 527), 0, Color.White);
            m_xnastringArmorText.Visible = true;
            m_xnastringCreditsText = new XNAString("CREDITS", "Resources/Fonts/Arial", new Vector2(53, 497), 0, Color.Yellow);
            m_xnastringCreditsText.Visible = true;
            m_xnastringCredits = new XNAString("", "Resources/Fonts/Arial", new Vector2(148, 497), 0, Color.Yellow);
            m_xnastringCredits.Visible = true;
            m_xnastringCrystalsText = new XNAString("CRYSTALS", "Resources/Fonts/Arial", new Vector2(63, 467), 0, PlayState.LogGreen);
            m_xnastringCrystalsText.Visible = true;
            m_xnastringCrystals = new XNAString("", "Resources/Fonts/Arial", new Vector2(148, 467), 0, PlayState.LogGreen);
            m_xnastringCrystals.Visible = true;
            // The log must exist before anything calls Log, and Init is the only place shown that
            // creates it.
            SetupLog();

            m_spriteCrosshairs = new XNASprite("Resources/Crosshairs");
            XNAGame.Global.Add(m_spriteCrosshairs);
            m_spriteCrosshairs.Visible = false;
            m_spriteCrosshairs.SetColor(new Color(0xFF, 0xFF, 0xFF, 0x77));
            m_spriteSelectionBox = new XNASprite("Resources/SelectionBox");
            XNAGame.Global.Add(m_spriteSelectionBox);
            m_spriteSelectionBox.SetColor(Color.Green);
            m_spriteSelectionBox.Visible = false;

            // SetController(this) makes Control below the code that drives the avatar, until Alt+G
            // switches control to the avatar itself.
            m_avatar = m_scenario.Init();
            m_avatar.SetController(this);
            m_spriteCursor = new XNASprite("Resources/Cursor");
            m_spriteCursor.LayerDepth = 0f;
            m_spriteCursor.Visible = false;
        }

        /// <summary>
        /// Hit points seen on the previous frame; a drop below this value starts a camera shake.
        /// Starting at zero means the first frame cannot trigger a shake.
        /// </summary>
        private float m_fLastHealth = 0;
        /// <summary>
        /// Pulse timer for the objective box, reset to zero once it passes 0.5 seconds.
        /// </summary>
        private float m_fFocusObjective = 0;
        private XNAPartialSprite m_healthbar = new XNAPartialSprite( "Resources/UI/HealthBar" );

        /// <summary>
        /// Transition between the avatar view (0) and the tactical view (1), moving 2 units per
        /// second, so a full switch takes half a second. While it is between the two ends, both
        /// IsInAvatarView and IsInTacticalView return false.
        /// </summary>
        public float m_fCameraSlerp = 0f;

        /// <summary>
        /// Scene nodes of the debug path drawn by DrawPath, kept so the next call can remove them.
        /// </summary>
        private List<IXNASceneNode> m_nodeconnections = new List<IXNASceneNode>();

        /// <summary>
        /// The single debug line from DrawMarker and its scene node; only one such line exists at a
        /// time.
        /// </summary>
        private XNATexturedQuad m_connection = null;
        private IXNASceneNode m_nodeconnection = null;

        /// <summary>
        /// The single debug sphere from DrawDot and its scene node.
        /// </summary>
        private XNAModel m_dot = null;
        private IXNASceneNode m_dotconnection = null;
        /// <summary>
        /// Draws a transparent plasma-shaded strip from vFirst to vSecond. Each end's second vertex
        /// is offset by (1,1,1) to give the strip width.
        /// </summary>
        protected void DrawMarker(Vector3 vFirst, Vector3 vSecond)
        {
            m_connection = new XNATexturedQuad("Resources/Line", vFirst, vFirst + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ, vSecond, vSecond + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ);
            m_connection.Transparent = true;
            m_connection.SetShader( "PlasmaBoltShader" );

            // remove last connection
            if( m_nodeconnection != null )
            {
                // The previous line is removed before the new one is added, so repeated calls
                // replace the marker instead of piling them up.
                Simulation.Singleton.Scene.RemoveObject(m_nodeconnection);
                m_nodeconnection = null;
            }

            m_nodeconnection = Simulation.Singleton.Scene.AddObject(m_connection);
        }
        /// <summary>
        /// Places a transparent sphere of radius vRadius at vPos and removes any sphere drawn
        /// earlier, the same way DrawMarker does.
        /// </summary>
        protected void DrawDot(Vector3 vPos, float vRadius)
        {
            m_dot = new XNAModel( "Resources/Sphere" );
            m_dot.Transparent = true;
            m_dot.SetShader( "PlasmaBoltShader" );
            m_dot.Scaling = new Vector3( vRadius,vRadius,vRadius);
            m_dot.Position = vPos;

            // remove last connection
            if( m_dotconnection != null )
            {
                Simulation.Singleton.Scene.RemoveObject(m_dotconnection);
                m_dotconnection = null;
            }

            m_dotconnection = Simulation.Singleton.Scene.AddObject(m_dot);
        }
        /// <summary>
        /// Clears all earlier path segments, then adds one strip for each pair of neighbouring
        /// points. Four points give three strips, while an empty or one-point list just clears the
        /// old path.
        /// </summary>
        protected void DrawPath(List<Vector3> listpath)
        {
            foreach( IXNASceneNode node in m_nodeconnections )
            {
                Simulation.Singleton.Scene.RemoveObject( node );
            }
            m_nodeconnections.Clear();

            

            // A NaN X marks that no previous point exists yet, so the first point only seeds
            // vPrev.
            Vector3 vPrev = new Vector3( float.NaN );
            foreach( Vector3 v in listpath )
            {
                if (!float.IsNaN(vPrev.X))
                {
                    XNATexturedQuad connection = new XNATexturedQuad("Resources/Line", vPrev, vPrev + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ, v, v + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ);
                    connection.Transparent = true;
                    connection.SetShader( "PlasmaBoltShader" );
                    
                    IXNASceneNode nodeConnection = Simulation.Singleton.Scene.AddObject(connection);
                    m_nodeconnections.Add( nodeConnection );
                }

                vPrev = v;
            }
        }

        /// <summary>
        /// Casts a ray from the mouse position through the active camera and returns the object the
        /// simulation reports hit, or null when nothing is hit.
        /// </summary>
        protected GameLogic.Object Pick()
        {
            Point pMouse = XNAGame.Global.Input.MousePosition;

            Ray ray = XNACameraManager.ActiveCamera.CreateRayFromPos(pMouse.X, pMouse.Y);
            return (GameLogic.Object)Simulation.Singleton.GetIntersectedObject(ray);
        }
        /// <summary>
        /// True only once the transition has fully reached the tactical end.
        /// </summary>
        protected bool IsInTacticalView()
        {
            return this.m_fCameraSlerp >= 1.0f;
        }
        protected bool IsInAvatarView()
        {
            return this.m_fCameraSlerp <= 0f;
        }

        /// <summary>
        /// Casts the mouse ray against the terrain; callers test the result's X for NaN to detect a
        /// miss.
        /// </summary>
        private Vector3 FindMouseTerrain()
        {
            Point pMouse = XNAGame.Global.Input.MousePosition;

            Ray ray = XNACameraManager.ActiveCamera.CreateRayFromPos(pMouse.X, pMouse.Y);
            return Simulation.Terrain.GetIntersection(ray, 1000.0f, 10f);
        }

        /// <summary>
        /// Keys that work in both views. The else-if chain handles at most one of them per frame.
        /// </summary>
        protected void DoUICommands()
        {
            // Update applies the new music setting to BGM on the following frame, because its
            // music check runs before this method.
            if (XNAGame.Global.Input.KeyClicked(Keys.M))
            {
                StartState.MusicEnabled = !StartState.MusicEnabled;
            }
            else if (XNAGame.Global.Input.KeyClicked(Keys.U))
            {
                if (m_actionable != null)
                {
                    m_actionable.DoAction(m_avatar);
                }
            }
            else if (XNAGame.Global.Input.KeyClicked(Keys.P) || XNAGame.Global.Input.KeyClicked(Keys.Escape))
            {
                // Mouse recentering is switched off first so the pointer is free while the pause
                // message is shown.
                XNAInput.RecenterMouse = false;
                XNAGame.Global.PushState(new MessageState("Paused\n\n\nCtrl-M toggles Music On/Off\nCtrl-Q exits to the main menu"));
            }
        }

        /// <summary>
        /// Runs only in the fully tactical view, after selection handling, so hotkeys and move
        /// orders act on the selection as updated this frame.
        /// </summary>
        protected void DoTacticalUICommands()
        {
            List<GameLogic.Object> selected = m_selectionmanager.GetSelected();

            // Do group selections
            bool bInput = !XNAGame.Global.Input.Keys.Contains(Keys.RightShift) && !XNAGame.Global.Input.Keys.Contains(Keys.LeftShift);

            // bInput is false while either Shift is held, which disables every hotkey branch
            // below. The mouse move order is still handled, and Shift then means append.
            if (bInput && (XNAGame.Global.Input.Keys.Contains(Keys.LeftControl) || XNAGame.Global.Input.Keys.Contains(Keys.RightControl)))
            {
                if (XNAGame.Global.Input.KeyClicked(Keys.D1)) SetGroup(1, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D2)) SetGroup(2, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D3)) SetGroup(3, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D4)) SetGroup(4, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D5)) SetGroup(5, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D6)) SetGroup(6, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D7)) SetGroup(7, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D8)) SetGroup(8, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D9)) SetGroup(9, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D0)) SetGroup(0, true);
            }
            else if (bInput && (XNAGame.Global.Input.Keys.Contains(Keys.LeftAlt) || XNAGame.Global.Input.Keys.Contains(Keys.RightAlt)))
            {
                // Alt branch: debug and cheat tools, checked one key per frame in this order.
                if (XNAGame.Global.Input.KeyClicked(Keys.P))
                {
                    Simulation.Singleton.DumpPathNodeConnections();
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.D1))
                {
                    // Alt+1 stores the start point and Alt+2 stores the end point, then asks
                    // Knowledge for a path between them and draws it with DrawPath.
                    m_vDebugFirst = this.m_avatar.GetObject().Position;
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.D2))
                {
                    m_vDebugSecond = this.m_avatar.GetObject().Position;

                    List<Vector3> listpath = GameLogic.Knowledge.Singleton.CreatePath(this.m_vDebugFirst, this.m_vDebugSecond);

                    DrawPath(listpath);
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.N))
                {
                    foreach (GameLogic.Object obj in m_selectionmanager.GetSelected())
                    {
                        Console.WriteLine(obj.Name);
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.O))
                {
                    // Alt+O places a path node where the mouse hits the terrain and prints
                    // matching source text. The coordinates are truncated toward zero by the int
                    // casts, and the node is raised 10 units above the terrain.
                    Point pMouse = XNAGame.Global.Input.MousePosition;
                    Ray ray = XNACameraManager.ActiveCamera.CreateRayFromPos(pMouse.X, pMouse.Y);
                    Vector3 vIntersect = Simulation.Terrain.GetIntersection(ray, 1000.0f, 10f);

                    if (!float.IsNaN(vIntersect.X))
                    {
                        int x = (int)vIntersect.X;
                        int z = (int)vIntersect.Z;

                        Console.WriteLine("PathNodes.Add(new Point(" + x + "," + z + "));");

                        PathNode pathnode = new PathNode();
                        pathnode.GetObject().Position = new Vector3(x, vIntersect.Y + 10, z);

                        Simulation.Singleton.Add(pathnode);
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.G))
                {
                    // Alt+G toggles autopilot. If the avatar does not implement IController, the
                    // flag still flips but control stays with this state.
                    m_bAvatarAuto = !m_bAvatarAuto;

                    if (m_bAvatarAuto == true)
                    {
                        if (m_avatar is IController)
                        {
                            m_avatar.SetController((IController)m_avatar);
                        }
                    }
                    else
                    {
                        m_avatar.SetController(this);
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.T))
                {
                    // Alt+T sends the selection a SendTrucksTo command whose parameter list holds
                    // the secondary truck depot's position followed by 5.
                    ControllableObject.Command command = new ControllableObject.Command();
                    command.CommandType = ControllableObject.Command.Type.SendTrucksTo;
                    ArrayList list = new ArrayList();
                    list.Add(GameLogic.Knowledge.Singleton.SecondaryTruckDepot.GetObject().Position);
                    list.Add(5);
                    command.Parameter = list;
                    m_selectionmanager.EnqueueCommand(command);
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.A))
                {
                    // Alt+A and Alt+B place random buildings of size 50 and 100 at the mouse
                    // terrain point, turned to match the avatar.
                    Vector3 vIntersect = FindMouseTerrain();
                    if (!float.IsNaN(vIntersect.X))
                    {
                        Simulation.Singleton.Add(new GameLogic.RandomBuilding(vIntersect, m_avatar.GetObject().Rotation, 50.0f, "Resources/A"));
                    }

                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.B))
                {
                    Vector3 vIntersect = FindMouseTerrain();

                    if (!float.IsNaN(vIntersect.X))
                    {

                        Simulation.Singleton.Add(new GameLogic.RandomBuilding(vIntersect, m_avatar.GetObject().Rotation, 100.0f, "Resources/B"));
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.F))
                {
                    Vector3 vIntersect = FindMouseTerrain();

                    System.Console.WriteLine("Position is at " + vIntersect.ToString());
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.D))
                {
                    Vector3 vIntersect = FindMouseTerrain();
                    if (!float.IsNaN(vIntersect.X))
                    {
                        Tower tower = new Tower();
                        tower.GetObject().Position = vIntersect;
                        Simulation.Singleton.Add(tower);
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.C))
                {
                    // Alt+C adds 1000 credits and 10 crystals and sets the scenario's m_bOverPower
                    // flag.
                    PlayerData.Singleton.Credits += 1000f;
                    PlayerData.Singleton.Crystals += 10f;
                    Scenario.m_bOverPower = true;
                }
            }
            else if (bInput)
            {
                // Plain O links every ordered pair of selected path nodes, so each pair is linked
                // in both directions; three nodes give six Link calls.
                if (XNAGame.Global.Input.KeyClicked(Keys.O))
                {
                    foreach ( GameLogic.Object obj in selected )
                    {
                        if (obj is GameLogic.PathNode)
                        {
                            foreach (GameLogic.Object objconnect in selected)
                            {
                                if (objconnect is GameLogic.PathNode)
                                {
                                    if (obj != objconnect)
                                    {
                                        PathNode.Link((PathNode)obj, (PathNode)objconnect);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (XNAGame.Global.Input.KeyClicked(Keys.D1)) LoadGroup(1, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D2)) LoadGroup(2, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D3)) LoadGroup(3, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D4)) LoadGroup(4, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D5)) LoadGroup(5, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D6)) LoadGroup(6, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D7)) LoadGroup(7, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D8)) LoadGroup(8, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D9)) LoadGroup(9, true);
                else if (XNAGame.Global.Input.KeyClicked(Keys.D0)) LoadGroup(0, true);
            }

            // Mouse button 2 on the terrain orders the whole selection to move to the clicked
            // point.
            if (XNAGame.Global.Input.MouseClicked(2))
            {
                Vector3 vPosition = FindMouseTerrain();

                if (!float.IsNaN(vPosition.X))
                {
                    ControllableObject.Command command = new ControllableObject.Command();

                    command.CommandType = ControllableObject.Command.Type.MoveTo;
                    command.Parameter = vPosition;

                    // Check For Shift Queuing
                    if( (XNAGame.Global.Input.KeyPressCode(Keys.LeftShift) + XNAGame.Global.Input.KeyPressCode(Keys.RightShift)) == 0 )
                    {
                        // With neither Shift held, the queues are cleared first so the move
                        // replaces earlier orders; with Shift, it is queued after them.
                        m_selectionmanager.RequestClearCommands();
                    }
                    // The same Command instance is handed to every controllable object in the
                    // selection.
                    m_selectionmanager.EnqueueCommand(command);

                    m_cueUI = XNASound.Global.Play("ClickShort");

                    // Move selected to this location
                    MarkerManager.Marker marker = new MarkerManager.Marker(new XNASprite("Resources/Cursor"));
                    // A cursor marker at full alpha, 50 pixels wide and fading at rate 1, so it
                    // vanishes about one second after the order.
                    marker.MarkerAlpha = 1;
                    marker.MarkerFadeRate = 1f;
                    marker.Position = vPosition;
                    marker.Size = 50.0f;
                    m_markermanager.Add(marker);
                }
            }
        }
        /// <summary>
        /// Static handler attached to Input.OnUpdate in Enter and Resume and detached in Pause and
        /// Exit. It only records input and turns the avatar camera; the movement itself happens in
        /// Control and Update.
        /// </summary>
        public static void CameraControls()
        {
            // Overwritten on each call, so if Update runs more than once before the next input
            // update, only the first run sees the wheel delta.
            m_fWheelMove = XNAGame.Global.Input.MouseMoved.Z / 5f;
            if (XNAGame.Global.Input.KeyClicked(Keys.Space))
            {
                m_bToggleActiveCameraRequest = true;
            }

            // Flags are cleared first so a released key stops the avatar on the next Control call.
            m_bForward = false;
            m_bBackward = false;
            m_bLeft = false;
            m_bRight = false;
            // Before Update has created the avatar camera, changes go to whatever camera is
            // active.
            XNACamera cam_actor = m_cameraAvatar;

            if (cam_actor == null)
            {
                cam_actor = XNACameraManager.ActiveCamera;
            }

            Vector3 vMouseMove = XNAGame.Global.Input.MouseMoved;

            // Mouse look is skipped only once the tactical view is fully reached. During the
            // transition, mouse movement still turns the avatar camera.
            if (Singleton.IsInTacticalView() == false)
            {
                m_fCameraPitch += vMouseMove.Y * 0.01f; // y movement tilts the camera
                m_fCameraYaw += vMouseMove.X * 0.01f; // x movement rotates the camera
                cam_actor.Rotation = Quaternion.CreateFromYawPitchRoll(m_fCameraYaw, m_fCameraPitch, 0f);
            }

            if (XNAGame.Global.Input.Keys.Contains(Keys.W))
            {
                m_bForward = true;
            }
            if (XNAGame.Global.Input.Keys.Contains(Keys.S))
            {
                m_bBackward = true;
            }
            if (XNAGame.Global.Input.Keys.Contains(Keys.D))
            {
                m_bRight = true;
            }
            if (XNAGame.Global.Input.Keys.Contains(Keys.A))
            {
                m_bLeft = true;
            }
            // C lowers the camera 0.3 units per call, and Q and E roll it 0.03 radians per call
            // while held.
            if (XNAGame.Global.Input.Keys.Contains(Keys.C))
            {
                cam_actor.Translate(new Vector3(0, -.3f, 0));
            }
            if (XNAGame.Global.Input.Keys.Contains(Keys.Q))
            {
                cam_actor.Rotate(new Vector3(0, 0, 1), 0.03f);
            }
            if (XNAGame.Global.Input.Keys.Contains(Keys.E))
            {
                cam_actor.Rotate(new Vector3(0, 0, 1), -0.03f);
            }
        }

        /// <summary>
        /// Init has to run first, because it creates the HUD objects that the following lines add
        /// to the 2D layer.
        /// </summary>
        public void Enter()
        {
            Init();
            XNAGame.Global.Input.OnUpdate += CameraControls;
            XNAGame.Global.Add(m_spriteObjective);
            XNAGame.Global.Add( m_healthbar );
            XNAGame.Global.Add(m_xnastringArmorText);
            XNAGame.Global.Add(m_xnastringCreditsText);
            XNAGame.Global.Add(m_xnastringCredits);
            XNAGame.Global.Add(m_xnastringCrystalsText);
            XNAGame.Global.Add(m_xnastringCrystals);
            XNAGame.Global.Add(m_spriteCursor);
        }

        /// <summary>
        /// Per-frame step, and the order matters. Input and HUD handling come first, then the
        /// scenario and simulation, then the cameras. The final camera blend uses the shake
        /// computed earlier in this same frame.
        /// </summary>
        public void Update(GameTime gametime)
        {
            // Brings the background music in line with the global music setting each frame.
            if (BGM != null)
            {
                if (BGM.IsPaused == true)
                {
                    if (StartState.MusicEnabled == true)
                    {
                        BGM.Resume();
                    }
                }
                else
                {
                    if (StartState.MusicEnabled == false)
                    {
                        BGM.Pause();
                    }
                }
            }


            // UpdateStats sets IsDone when the avatar dies, so the state pops itself on the next
            // Update and skips the rest of the frame.
            if (IsDone == true)
            {
                XNAGame.Global.PopState();
                return;
            }

            // Projects the depot onto the screen and sizes the box from its bounding radius plus 3
            // over the depth. Example: radius 17, depth 200 and viewport width 800 give 80 pixels,
            // scaled from 1.5 down to 1.0 over each half-second pulse.
            if (ShowObjectivePosition == true)
            {
                GameLogic.ICollider objectivecollider = GameLogic.Knowledge.Singleton.PrimaryTruckDepot;
                XNACamera camera = XNACameraManager.ActiveCamera;
                camera.Update();
                Vector3 vObjective = camera.WorldToScreen(objectivecollider.GetPosition());

                m_fFocusObjective += GameLogic.Simulation.Singleton.UpdateSeconds;
                if (m_fFocusObjective > 0.5f)
                {
                    m_fFocusObjective = 0;
                }
                float fWidth = (objectivecollider.GetBoundingSphere().Radius + 3) / Math.Abs(vObjective.Z) * camera.Viewport.Width;
                fWidth *= (1.5f - m_fFocusObjective);
                m_spriteObjective.SetRect(new Rectangle((int)(vObjective.X - fWidth / 2f), (int)(vObjective.Y - fWidth / 2f), (int)fWidth, (int)fWidth));
                m_spriteObjective.SetColor(Color.Yellow);
                // The box is shown only when the projected Z is negative; otherwise it is hidden
                // for that frame.
                m_spriteObjective.Visible = vObjective.Z < 0;
            }
            else
            {
                m_spriteObjective.Visible = false;
            }
            
            // Any drop in hit points since the last frame restarts the shake, and the current
            // value is then stored for the next comparison.
            if( m_avatar is MotorizedObject )
            {

                if ( ((MotorizedObject) m_avatar).HitPoints < m_fLastHealth)
                {
                    AddShake();
                }

                m_fLastHealth = ((MotorizedObject)m_avatar).HitPoints;
            }

            // Runs before the camera blend at the end of Update, so the new offset is applied in
            // this same frame.
            UpdateShake();

            UpdateDebugCoords();
            UpdateLog();
            m_markermanager.Update();
            DoUICommands();

            // The actionable lookup and the action text are refreshed only while the avatar is a
            // live MotorizedObject with positive hit points.
            if (m_avatar != null)
            {
                if (m_avatar.Live)
                {
                    if ( m_avatar is MotorizedObject)
                    {
                        if ( ((MotorizedObject)m_avatar).HitPoints > 0)
                        {
                            m_actionable = GameLogic.Knowledge.Singleton.GetClosestActionable(m_avatar.GetObject().Position);
                            if (m_actionable != null)
                            {
                                m_xnastringAction.SetString(m_actionable.GetActionString(), Color.YellowGreen);
                            }
                            else
                            {
                                m_xnastringAction.SetString("", Color.YellowGreen);
                            }
                        }
                    }
                }
            }

            // Init hides the status string, but its text is still refreshed every frame.
            m_xnastringStatus.Text = "Trucks Launched = " + GameLogic.Knowledge.Singleton.TrucksLaunched + " Delivered = " + GameLogic.Knowledge.Singleton.TrucksFinished + " Captured = " + GameLogic.Knowledge.Singleton.TrucksCaptured;
            // May set IsDone and push the lost-message state if the avatar has died.
            UpdateStats();

            // Follows the requested view, not the transition, so the mouse is freed as soon as
            // tactical view is requested.
            XNAInput.RecenterMouse = !m_bViewTactical;

            if (IsInAvatarView())
            {
                // A 128-pixel crosshair centered on the viewport, shown only while the view is
                // fully on the avatar.
                float fCrosshairSize = 128;
                Point pCrosshairCenter = new Point(XNACameraManager.ActiveCamera.Viewport.Width / 2, XNACameraManager.ActiveCamera.Viewport.Height / 2);
                m_spriteCrosshairs.SetRect(new Rectangle((int)(pCrosshairCenter.X - fCrosshairSize / 2), (int)(pCrosshairCenter.Y - fCrosshairSize / 2), (int)fCrosshairSize, (int)fCrosshairSize));
                m_spriteCrosshairs.Visible = true;
            }
            else
            {
                m_spriteCrosshairs.Visible = false;
            }

            // Mouse button 0 in tactical view. A click records the drag anchor, and without Shift
            // it also clears the current selection.
            if (IsInTacticalView())
            {
                if (XNAGame.Global.Input.MouseClicked(0))
                {
                    m_pMouseLastClick = XNAGame.Global.Input.MousePosition;

                    // Check for shift deselect
                    if( XNAGame.Global.Input.Keys.Contains( Keys.LeftShift) == false && XNAGame.Global.Input.Keys.Contains( Keys.RightShift) == false )
                    {
                        m_selectionmanager.Clear();
                    }
                }

                // Add Box Selections
                if (XNAGame.Global.Input.MousePressCode(0) == 0)
                {
                    // When button 0 is up, whatever the drag box collected is merged into the
                    // selection, and the count is logged in singular or plural.
                    if (m_selectionmanagerSelectionBox.GetSelected().Count > 0)
                    {
                        m_selectionmanager.Append(m_selectionmanagerSelectionBox);
                        m_selectionmanagerSelectionBox.Clear();

                        int ctr = m_selectionmanager.GetSelected().Count;
                        if (ctr != 1)
                        {
                            Log(ctr + " units selected", LogGreen);
                        }
                        else
                        {
                            Log(ctr + " unit selected", LogGreen);
                        }
                    }
                }

                // The box sprite is hidden by default each frame and shown again only while a real
                // drag is in progress.
                m_spriteSelectionBox.Visible = false;
                if (XNAGame.Global.Input.MousePressCode(0) > 1)
                {
                    Point pMouseDrag = XNAGame.Global.Input.MousePosition;
                    if (m_pMouseLastClick != pMouseDrag)
                    {

                        Point pTopLeft = new Point();
                        pTopLeft.X = Math.Min(m_pMouseLastClick.X, pMouseDrag.X);
                        pTopLeft.Y = Math.Min(m_pMouseLastClick.Y, pMouseDrag.Y);

                        Point pSize = new Point();
                        pSize.X = Math.Abs(pMouseDrag.X - m_pMouseLastClick.X);
                        pSize.Y = Math.Abs(pMouseDrag.Y - m_pMouseLastClick.Y);

                        // Boxes of 4 square pixels or less are ignored, so a slightly shaky click
                        // does not start a box: 2x2 is rejected and 3x2 is accepted.
                        if (pSize.X * pSize.Y > 4)
                        {
                            m_spriteSelectionBox.SetRect(new Rectangle(pTopLeft.X, pTopLeft.Y, pSize.X, pSize.Y));
                            m_spriteSelectionBox.Visible = true;

                            XNACamera camera = XNACameraManager.ActiveCamera;

                            // One ray through each corner of the box: 0 top-left, 1 top-right, 2
                            // bottom-left, 3 bottom-right.
                            Ray ray0 = camera.CreateRayFromPos(pTopLeft.X, pTopLeft.Y);
                            Ray ray1 = camera.CreateRayFromPos(pTopLeft.X + pSize.X, pTopLeft.Y);
                            Ray ray2 = camera.CreateRayFromPos(pTopLeft.X, pTopLeft.Y + pSize.Y);
                            Ray ray3 = camera.CreateRayFromPos(pTopLeft.X + pSize.X, pTopLeft.Y + pSize.Y);

                            List<Plane> planes = new List<Plane>();
                            // Each side plane passes through two points along one corner ray, at
                            // one and two direction lengths, and one point on the next corner ray.
                            // The fifth plane passes through the near points of three corner rays,
                            // closing the box volume at the front.
                            planes.Add(new Plane(ray0.Position + ray0.Direction, ray0.Position + ray0.Direction * 2f, ray1.Position + ray1.Direction));
                            planes.Add(new Plane(ray1.Position + ray1.Direction, ray1.Position + ray1.Direction * 2f, ray3.Position + ray3.Direction));
                            planes.Add(new Plane(ray3.Position + ray3.Direction, ray3.Position + ray3.Direction * 2f, ray2.Position + ray2.Direction));
                            planes.Add(new Plane(ray2.Position + ray2.Direction, ray2.Position + ray2.Direction * 2f, ray0.Position + ray0.Direction));
                            planes.Add(new Plane(ray2.Position + ray2.Direction, ray0.Position + ray0.Direction, ray1.Position + ray1.Direction));

                            // Objects the simulation reports against these planes become the box
                            // candidates for this frame.
                            List<GameLogic.ISelectable> selectables = GameLogic.Simulation.Singleton.GetIntersectedObjects(planes);

                            bool bAddedSomething = false;
                            foreach (GameLogic.ISelectable selectable in selectables)
                            {
                                GameLogic.Object obj = (GameLogic.Object)selectable;

                                // New objects get a fresh overlay and a click sound. Every
                                // candidate is then stamped with the current TotalFrames value.
                                if (m_selectionmanagerSelectionBox.Contains(obj) == false)
                                {
                                    XNASprite sprite = new XNASprite("Resources/Selected");
                                    sprite.SetRect(new Rectangle(0, 0, 20, 20));
                                    m_selectionmanagerSelectionBox.Add(obj, sprite);
                                    bAddedSomething = true;
                                }

                                // Mark that we're still tracking this selection
                                m_selectionmanagerSelectionBox.SetCookie(obj, Simulation.Singleton.TotalFrames);
                            }

                            if (bAddedSomething == true)
                            {
                                m_cueSelect = XNASound.Global.Play("ClickShort");
                            }

                            // Objects still stamped with the previous frame's value were not hit
                            // this frame, so shrinking the box drops them. This relies on
                            // TotalFrames advancing by one between Update calls.
                            m_selectionmanagerSelectionBox.RemoveIfCookieEquals(GameLogic.Simulation.Singleton.TotalFrames - 1);
                        }
                    }
                }

                // The object under the cursor sets the cursor color: green for the avatar's team,
                // red for others, white when nothing is under it.
                GameLogic.Object object_pick = Pick();
                if (object_pick != null)
                {
                    // A press code of 1 is treated here as the first pressed frame, so a single
                    // click adds the object under the cursor once.
                    if (XNAGame.Global.Input.MousePressCode(0) == 1)
                    {
                        XNASprite sprite = new XNASprite("Resources/Selected");
                        sprite.SetRect(new Rectangle(0, 0, 20, 20));
                        m_selectionmanager.Add(object_pick, sprite);
                        m_cueSelect = XNASound.Global.Play("ClickShort");
                    }

                    if (object_pick.Team == m_avatar.Team)
                    {
                        m_spriteCursor.SetColor(Color.Green);
                    }
                    else
                    {
                        m_spriteCursor.SetColor(Color.Red);
                    }
                }
                else
                {
                    m_spriteCursor.SetColor(Color.White);
                }


                // Runs after picking and box selection so hotkeys and move orders use this frame's
                // selection.
                DoTacticalUICommands();

                m_spriteCursor.Visible = true;
                Point pMouse = XNAGame.Global.Input.MousePosition;
                float fCursorSize = 30;
                m_spriteCursor.SetRect(new Rectangle((int)(pMouse.X - fCursorSize / 2), (int)(pMouse.Y - fCursorSize / 2), (int)fCursorSize, (int)fCursorSize));

                // Repositions and recolors the overlays and drops dead objects from both managers.
                m_selectionmanager.Update();
                m_selectionmanagerSelectionBox.Update();
            }
            else
            {
                // Whenever the view is not fully tactical, including mid-transition, both
                // selections are dropped and the cursor and box are hidden.
                m_selectionmanager.Clear();
                m_selectionmanagerSelectionBox.Clear();
                m_spriteSelectionBox.Visible = false;
                m_spriteCursor.Visible = false;
            }
            
            // The scenario updates before the simulation step, and both run after this frame's
            // orders have been queued.
            m_scenario.Update();

            Simulation.Singleton.Update(gametime);

            // The listener follows the active camera as it stands here, before this frame's blend
            // below.
            m_audiolistener.Position = XNACameraManager.ActiveCamera.Position;

            // Both cameras are created on the first Update, using the graphics device viewport,
            // and registered by name. Control later looks up the "Avatar" camera by that name.
            if (m_cameraAvatar == null)
            {
                m_cameraTactical = new XNACamera(XNAGame.Global.Graphics.GraphicsDevice.Viewport);
                XNACameraManager.AddCamera(m_cameraTactical, "Tactical");

                m_cameraAvatar = new XNACamera(XNAGame.Global.Graphics.GraphicsDevice.Viewport);
                XNACameraManager.AddCamera(m_cameraAvatar, "Avatar");
            }

            if (m_avatar != null)
            {
                // The avatar places its own camera each frame, and the blend below reads that
                // camera's position and rotation.
                m_avatar.ControlCamera(m_cameraAvatar);
            }

            if (m_bToggleActiveCameraRequest == true)
            {
                m_bViewTactical = !m_bViewTactical;
               
                m_bToggleActiveCameraRequest = false;
            }

            // Example: a height of 150 plus a wheel delta of 24 becomes 174, and a result of 430
            // would be clamped to 400.
            m_fZoomHeight += m_fWheelMove;
            m_fZoomHeight = Math.Max(m_fZoomHeight, MIN_ZOOMHEIGHT);
            m_fZoomHeight = Math.Min(m_fZoomHeight, MAX_ZOOMHEIGHT);
            m_fWheelMove = 0;


            // The tactical camera sits above the avatar's X and Z at the zoom height and looks
            // straight down.
            m_cameraTactical.Rotation = QuaternionDown;

            if (m_avatar != null)
            {
                Vector3 vPos = m_avatar.GetObject().Position;
                vPos.Y = m_fZoomHeight;
                m_cameraTactical.Position = vPos;
            }

            m_cameraTactical.Update();


            // The view label changes at once, while m_fCameraSlerp moves 2 per second toward the
            // requested end and is clamped to 0 to 1.
            if (m_bViewTactical == true)
            {
                m_xnastringViewType.SetString("Tactical", Color.Red);

                m_fCameraSlerp += Simulation.Singleton.UpdateSeconds * 2.0f;
                if (m_fCameraSlerp > 1.0f)
                {
                    m_fCameraSlerp = 1.0f;
                }
            }
            else
            {
                m_xnastringViewType.SetString("Hovertank", Color.Green);

                m_fCameraSlerp -= Simulation.Singleton.UpdateSeconds * 2.0f;
                if (m_fCameraSlerp < 0f)
                {
                    m_fCameraSlerp = 0f;
                }
            }

            // The shown image always comes from the "default" camera. Its position is a SmoothStep
            // between the two cameras plus the shake offset, and its rotation is a Slerp between
            // them with the shake rotation multiplied on.
            XNACameraManager.SetActiveCamera("default");
            XNACameraManager.ActiveCamera.Position = Vector3.SmoothStep(m_cameraAvatar.Position, m_cameraTactical.Position, m_fCameraSlerp) + m_vCamShake;
            XNACameraManager.ActiveCamera.Rotation = Quaternion.Slerp(m_cameraAvatar.Rotation, m_cameraTactical.Rotation, m_fCameraSlerp) * m_qCamShake;
            XNACameraManager.ActiveCamera.Update();

            // Left Ctrl with Q or X leaves play by popping this state.
            if (XNAGame.Global.Input.KeyPressCode(Keys.LeftControl) > 0)
            {
                if (XNAGame.Global.Input.KeyClicked(Keys.Q) || XNAGame.Global.Input.KeyClicked(Keys.X))
                {
                    XNAGame.Global.PopState();
                }
            }
        }

        /// <summary>
        /// Only the objective, action and cursor elements are removed here, and Resume adds back
        /// the same three. The other HUD items stay in the 2D layer while paused.
        /// </summary>
        public void Pause()
        {
            XNAInput.RecenterMouse = false;
            XNAGame.Global.Input.OnUpdate -= CameraControls;
            XNAGame.Global.Remove(m_xnastringObjective);
            XNAGame.Global.Remove(m_xnastringAction);
            XNAGame.Global.Remove(m_spriteCursor);
        }

        /// <summary>
        /// Hooks input again and restores the three elements removed by Pause.
        /// </summary>
        public void Resume()
        {
            XNAGame.Global.Input.OnUpdate += CameraControls;
            XNAGame.Global.Add(m_xnastringObjective);
            XNAGame.Global.Add(m_xnastringAction);
            XNAGame.Global.Add(m_spriteCursor);
        }

        /// <summary>
        /// Tears the session down. It stops the music, raises the stored best score if this session
        /// beat it, clears markers, resets the simulation and scenario, and removes the HUD.
        /// Removing a handler that Pause has already removed does nothing, so the unhook at the end
        /// is harmless either way.
        /// </summary>
        public void Exit()
        {
            if (BGM != null)
            {
                BGM.Stop(AudioStopOptions.AsAuthored);
                BGM = null;
            }
            // StartState.MaxScore is raised only when this session's credits are higher, never
            // lowered.
            if (PlayerData.Singleton.Credits > StartState.MaxScore)
            {
                StartState.MaxScore = PlayerData.Singleton.Credits;
            }
            XNAInput.RecenterMouse = false;
            m_markermanager.Clear();
            XNAGame.Global.Remove(m_spriteCursor);
            Simulation.Singleton.Reset();
            m_scenario.Cleanup();
            XNAGame.Global.Remove(m_spriteObjective);
            XNAGame.Global.Remove(this.m_healthbar);
            XNAGame.Global.Remove(m_xnastringArmorText);
            XNAGame.Global.Remove(m_xnastringCreditsText);
            XNAGame.Global.Remove(m_xnastringCredits);
            XNAGame.Global.Remove(m_xnastringCrystalsText);
            XNAGame.Global.Remove(m_xnastringCrystals);
            XNAGame.Global.Remove2D();
            XNAGame.Global.Input.OnUpdate -= CameraControls;
        }

        public void UpdateDebugCoords()
        {
            bool bChanged = false;

            if (XNAGame.Global.Input.KeyPressCode(Keys.LeftAlt) > 0)
            {
                if (XNAGame.Global.Input.KeyPressCode(Keys.I) > 0)
                {
                    bChanged = true;
                    DebugY -= 1;
                }
                if (XNAGame.Global.Input.KeyPressCode(Keys.M) > 0)
                {
                    bChanged = true;
                    DebugY += 1;
                }
                if (XNAGame.Global.Input.KeyPressCode(Keys.J) > 0)
                {
                    bChanged = true;
                    DebugX -= 1;
                }
                if (XNAGame.Global.Input.KeyPressCode(Keys.K) > 0)
                {
                    bChanged = true;
                    DebugX += 1;
                }

                if (bChanged == true)
                {
                    Console.WriteLine("Debug coords (" + DebugX + "," + DebugY + ")");
                }
            }
        }

        /// <summary>
        /// Checks for death, then refreshes the armor bar, the credit and crystal texts, and
        /// whether the crystal text is shown.
        /// </summary>
        public void UpdateStats()
        {
            // Setting IsDone lets the next Update pop this state after the lost message, which
            // includes the ending chosen from the current credits, has been pushed.
            if (m_avatar.Live == false)
            {
                IsDone = true;
                LostMessageState myState = new LostMessageState("Your hovertank was destroyed.\n" + GetEndingMessage(PlayerData.Singleton.Credits));
                XNAGame.Global.PushState(myState);
            }

            // Both rectangles start empty, so an avatar that is not a MotorizedObject gets a
            // zero-size bar.
            Rectangle rectBar = new Rectangle();
            Rectangle rectSource = new Rectangle();

            if( m_avatar != null )
            {
                if( m_avatar is MotorizedObject )
                {
                    // Negative hit points are clamped to zero so the bar never gets a negative
                    // width.
                    float HP = System.Math.Max(0, ((MotorizedObject)m_avatar).HitPoints );
                    // HPP is the armor fraction. Example: 30 of 120 hit points gives 0.25, a bar
                    // 25 pixels wide (a full bar is 100) that shows the first 128 of the
                    // texture's 512 pixels.
                    float HPP = HP / ((MotorizedObject)m_avatar).MaxHitPoints;

                    rectBar.X = 107;
                    rectBar.Y = 511;
                    rectBar.Height = 32;
                    rectBar.Width = (int)(100 * HPP);

                    // The source width scales with the armor fraction in the same way as the drawn
                    // width, so the texture is cropped, not squeezed.
                    rectSource = new Rectangle( 0,0,(int)(512f * HPP),32);
                }
            }

            if (rectBar.Height >= 0 )
            {
                m_healthbar.Visible = true;

                m_healthbar.SetRect(rectSource, rectBar);
            }
            else
            {
                m_healthbar.Visible = false;
            }

            // Texts are rewritten only when the stored value changes, which keeps per-frame string
            // building down.
            if (m_fCreditsDisplayed != PlayerData.Singleton.Credits)
            {
                m_fCreditsDisplayed = PlayerData.Singleton.Credits;

                m_xnastringCredits.Text = m_fCreditsDisplayed.ToString();
            }
            if (m_fCrystalsDisplayed != PlayerData.Singleton.Crystals)
            {
                m_fCrystalsDisplayed = PlayerData.Singleton.Crystals;

                m_xnastringCrystals.Text = m_fCrystalsDisplayed.ToString();
            }

            // The crystal label and value are shown only while the player holds more than zero
            // crystals.
            if (m_fCrystalsDisplayed > 0.0f)
            {
                this.m_xnastringCrystalsText.Visible = true;
                this.m_xnastringCrystals.Visible = true;
            }
            else
            {
                this.m_xnastringCrystalsText.Visible = false;
                this.m_xnastringCrystals.Visible = false;
            }            
        }

        /// <summary>
        /// Aim direction held from the last frame, reused while mouse button 1 is down so the aim
        /// stays fixed.
        /// </summary>
        protected Vector3 m_vLastAimDir = Vector3.UnitZ;

        /// <summary>
        /// Toggled by Alt+G; while true the avatar is its own controller, so this class's Control
        /// is not the one driving it.
        /// </summary>
        bool m_bAvatarAuto = false;

        /// <summary>
        /// Set by UpdateStats when the avatar dies and checked at the start of Update.
        /// </summary>
        public bool IsDone = false;

        /// <summary>
        /// Drives the given object from player input. Each call forces team 0, stops the object and
        /// keeps it facing its current direction, then works out a fire point from the "Avatar"
        /// camera. Movement flags from CameraControls then move it, and mouse button 0 fires
        /// outside full tactical view; otherwise it only aims.
        /// </summary>
        public void Control(ControllableObject obj)
        {
            obj.Team = 0;
            obj.SetSpeed(0.00f);
            obj.FaceDir(obj.GetDir());

            XNACamera cam_actor = XNACameraManager.GetCamera("Avatar");
            Vector3 vActorAim;

            // The camera's forward direction is the aim unless mouse button 1 is held, in which
            // case the last aim is kept.
            if (cam_actor != null && XNAGame.Global.Input.MousePressCode(1) == 0)
            {
                vActorAim = cam_actor.GetCameraForward();                
            }
            else
            {
                vActorAim = this.m_vLastAimDir;
            }

            // If the "Avatar" camera does not exist yet, the fire point stays at the origin.
            Vector3 vFire = Vector3.Zero;
            if (cam_actor != null)
            {
                this.m_vLastAimDir = vActorAim;

                // Default fire point: the avatar's position plus the aim direction times the last
                // focus distance.
                vFire = obj.GetObject().Position + vActorAim * m_fLastFocusDistance;

                cam_actor.Update();
                // The hit test uses a ray through the screen center, which is where the crosshair
                // is drawn, not the aim vector above.
                Ray ray = cam_actor.CreateRayFromPos(cam_actor.Viewport.Width / 2, cam_actor.Viewport.Height / 2);
                float fDistance = m_fLastFocusDistance;
                // fDistance goes in as the last focus distance and, on a hit, comes back replaced
                // by the value the simulation returns.
                ISelectable selectableIntersect = GameLogic.Simulation.Singleton.GetIntersectedObject(ray, ref fDistance);


                // A hit on any object other than the avatar itself stores the hit distance, aims
                // at that point and makes the object the avatar's Target.
                if (selectableIntersect is GameLogic.Object && (GameLogic.Object)selectableIntersect != (GameLogic.Object)m_avatar)
                {
                    m_fLastFocusDistance = fDistance;
                    vFire = ray.Position + ray.Direction * m_fLastFocusDistance;
                    if (m_avatar is GameLogic.MotorizedObject)
                    {
                        ((MotorizedObject)m_avatar).Target = (GameLogic.Object)selectableIntersect;
                    }
                }
                else
                {
                    // With no object hit, the ray start moves 50 units forward before the terrain
                    // test, so the fallback point ends up 550 units from the camera.
                    ray.Position = ray.Position + ray.Direction * 50.0f;
                    Vector3 vIntersect = GameLogic.Simulation.Terrain.GetIntersection(ray, FocusDistance, 50.0f);
                    if (!float.IsNaN(vIntersect.X))
                    {
                        vFire = vIntersect;
                    }
                    else
                    {
                        vFire = ray.Position + ray.Direction * FocusDistance;
                    }
                }
            }

            // Each held movement key calls its move once per Control call; opposite keys are both
            // applied.
            if (m_bForward == true)
            {
                obj.GoForward();
            }
            if (m_bBackward == true)
            {
                obj.GoBackward();
            }
            if (m_bRight == true)
            {
                obj.GoRight();
            }
            if (m_bLeft == true)
            {
                obj.GoLeft();
            }
            // Firing needs mouse button 0 and a view that is not fully tactical; otherwise the
            // avatar just aims at the fire point.
            if (XNAGame.Global.Input.MousePressCode(0) > 0 && !this.IsInTacticalView())
            {
                obj.OnMessage(GameLogic.Object.Message.FireAt, vFire);
            }
            else
            {
                obj.OnMessage(GameLogic.Object.Message.AimAt, vFire);
            }
        }

        /// <summary>
        /// Starts at FocusDistance and changes only when the aim ray hits another object.
        /// </summary>
        private float m_fLastFocusDistance = FocusDistance;

        #region MarkerManager Class
        /// <summary>
        /// Keeps fading ground markers in a singly linked list, newest first. Remove only flags a
        /// marker, and the following Update unlinks dead markers and removes their sprites.
        /// </summary>
        public class MarkerManager
        {
            /// <summary>
            /// Head of the list, or null when there are no markers.
            /// </summary>
            private Marker m_Objects = null;
        
            /// <summary>
            /// Adds the marker at the head and registers its sprite with the 2D layer.
            /// </summary>
            public void Add(Marker marker)
            {
                marker.Live = true;
                marker.Next = m_Objects;
                m_Objects = marker;

                marker.OnCreated();
            }
            public void Remove(Marker marker)
            {
                marker.Live = false;
            }
            /// <summary>
            /// Walks the list once. Live markers update and become the new predecessor, while dead
            /// ones are unlinked and have their sprites removed. A marker that fades out during its
            /// own Update is unlinked on the following call.
            /// </summary>
            public void Update()
            {
                Marker pCur = m_Objects;
                Marker pNext = null;
                Marker pPrev = null;

                while (pCur != null)
                {
                    pNext = pCur.Next;
                    if (pCur.Live == true)
                    {
                        pCur.Update();
                        pPrev = pCur;
                    }
                    else
                    {
                        // When the dead marker is the head, the head moves to the next marker.
                        if (pPrev != null)
                        {
                            pPrev.Next = pNext;
                        }
                        else
                        {
                            m_Objects = pNext;
                            pPrev = null;
                        }

                        pCur.OnDestroyed();
                    }

                    pCur = pNext;
                }
            }
            /// <summary>
            /// Marks each live marker dead and removes its sprite, but leaves the list links as
            /// they are.
            /// </summary>
            public void Clear()
            {
                Marker pCur = m_Objects;
                Marker pNext = null;

                while (pCur != null)
                {
                    pNext = pCur.Next;
                    if (pCur.Live == true)
                    {
                        pCur.Live = false;
                        pCur.OnDestroyed();
                    }

                    pCur = pNext;
                }
            }
            /// <summary>
            /// A screen sprite pinned to a world position, fading out at MarkerFadeRate per second
            /// from MarkerAlpha.
            /// </summary>
            public class Marker
            {
                /// <summary>
                /// Link to the next older marker in the list.
                /// </summary>
                public Marker Next = null;

                public bool Live = false;
                public float MarkerAlpha = 1f;
                public float MarkerFadeRate = 1f;
                private XNASprite m_xnasprite;
                public float Size = 10f;
                public Vector3 Position;

                public Marker(XNASprite xnasprite)
                {
                    m_xnasprite = xnasprite;
                }

                public void Update()
                {
                    // At fade rate 1 and alpha 1, a marker fades out over one second. Alpha can go
                    // slightly below zero here, so the byte is taken from no less than zero.
                    MarkerAlpha -= (MarkerFadeRate * Simulation.Singleton.UpdateSeconds);
                    if (MarkerAlpha <= 0f)
                    {
                        Live = false;
                    }

                    m_xnasprite.SetColor(new Color(0xFF, 0xFF, 0xFF, (byte)(255f * Math.Max(MarkerAlpha, 0f))));

                    // Each frame the marker is projected to the screen and centered as a
                    // Size-by-Size pixel square, so it stays on its world spot as the camera
                    // moves.
                    Vector3 vPos = XNACameraManager.ActiveCamera.WorldToScreen(Position);
                    Rectangle rect = new Rectangle((int)(vPos.X - Size/2f), (int)(vPos.Y - Size/2f), (int)Size, (int) Size );
                    m_xnasprite.SetRect(rect);
                }

                /// <summary>
                /// Called by Add; the sprite is added to the 2D layer here and removed in
                /// OnDestroyed.
                /// </summary>
                public void OnCreated()
                {
                    XNAGame.Global.Add(m_xnasprite);
                }
                public void OnDestroyed()
                {
                    XNAGame.Global.Remove(m_xnasprite);
                }
            }
        }
        #endregion
        #region SelectionManger Class
        /// <summary>
        /// Maps each selected object to an overlay record in a Hashtable keyed by the object. Each
        /// overlay sprite is added to the 2D layer when its object is added, and removed when the
        /// object is removed or cleared.
        /// </summary>
        public class SelectionManager
        {
            /// <summary>
            /// Struct value stored in the Hashtable. Changing a field needs a read, a change and a
            /// write-back, as SetCookie does.
            /// </summary>
            private struct ObjectOverlay
            {
                public GameLogic.Object m_object;
                public XNASprite m_sprite;
                public float m_fAddTime;
                public int m_iCookie;
            }
            /// <summary>
            /// Keyed by object, so each object appears at most once.
            /// </summary>
            private Hashtable m_Selected;

            public SelectionManager()
            {
                m_Selected = new Hashtable();
            }

            /// <summary>
            /// Copies each entry of the other manager, keeping its sprite and add time so the flash
            /// continues; objects already present are skipped.
            /// </summary>
            public void Append( SelectionManager selectionmanager )
            {
                foreach (DictionaryEntry entry in selectionmanager.m_Selected)
                {
                    ObjectOverlay objectoverlay = (ObjectOverlay)entry.Value;

                    Add(objectoverlay.m_object, objectoverlay.m_sprite, objectoverlay.m_fAddTime);
                }
            }

            /// <summary>
            /// Ignores an object that is already selected; in that case the passed sprite is not
            /// added to the 2D layer.
            /// </summary>
            public void Add(GameLogic.Object obj, XNASprite sprite, float fAddTime) 
            {
                // Exit if already selected
                if (m_Selected.Contains(obj) == true)
                {
                    return;
                }
                
                ObjectOverlay oov = new ObjectOverlay();
                oov.m_object = obj;
                oov.m_sprite = sprite;
                oov.m_fAddTime = fAddTime;
                XNAGame.Global.Add(sprite);
                m_Selected[obj] = oov;
            }
            /// <summary>
            /// Uses the current game time as the add time, which starts the quarter-second flash in
            /// Update.
            /// </summary>
            public void Add(GameLogic.Object obj, XNASprite sprite)
            {
                Add(obj, sprite, GameLogic.Simulation.Singleton.GameTimeSeconds);
            }
            public bool Contains(GameLogic.Object obj)
            {
                return m_Selected.ContainsKey(obj);
            }
            /// <summary>
            /// Returns a new list each call; its order follows Hashtable enumeration, not the order
            /// of selection.
            /// </summary>
            public List<GameLogic.Object> GetSelected()
            {
                List<GameLogic.Object> list = new List<GameLogic.Object>();

                foreach (DictionaryEntry entry in m_Selected)
                {
                    ObjectOverlay ov = (ObjectOverlay)entry.Value;

                    list.Add(ov.m_object);
                }

                return list;
            }
            /// <summary>
            /// obj must already be present: unboxing a missing entry to the struct throws a
            /// NullReferenceException.
            /// </summary>
            public void SetCookie(GameLogic.Object obj, int iCookie)
            {
                ObjectOverlay ov = (ObjectOverlay)m_Selected[obj];
                ov.m_iCookie = iCookie;
                m_Selected[obj] = ov;
            }
            public void Remove(GameLogic.Object obj)
            {
                if (m_Selected.Contains(obj))
                {
                    ObjectOverlay oov = (ObjectOverlay)m_Selected[obj];
                    XNAGame.Global.Remove(oov.m_sprite);
                    m_Selected.Remove(obj);
                }
            }
            /// <summary>
            /// Matches are gathered first and removed afterwards, because changing a Hashtable
            /// while enumerating it makes the enumerator throw.
            /// </summary>
            public void RemoveIfCookieEquals( int iCookie )
            {
                List<GameLogic.Object> listRemove = new List<GameLogic.Object>();

                foreach (DictionaryEntry entry in m_Selected)
                {     
                    ObjectOverlay objectoverlay = (ObjectOverlay) entry.Value;

                    if (objectoverlay.m_iCookie == iCookie)
                    {
                        listRemove.Add( objectoverlay.m_object );
                    }
                }
                foreach (GameLogic.Object obj in listRemove)
                {
                    Remove(obj);
                }
            }
            /// <summary>
            /// Objects that are not ControllableObject, such as path nodes, are skipped.
            /// </summary>
            public void EnqueueCommand( GameLogic.ControllableObject.Command command )
            {
                foreach (DictionaryEntry entry in m_Selected)
                {
                    ObjectOverlay ov = (ObjectOverlay)entry.Value;

                    if (ov.m_object is ControllableObject)
                    {
                        ((ControllableObject)ov.m_object).EnqueueCommand(command);
                    }
                }
            }
            /// <summary>
            /// Asks each controllable object to clear its queued commands; other objects are
            /// skipped.
            /// </summary>
            public void RequestClearCommands()
            {
                foreach (DictionaryEntry entry in m_Selected)
                {
                    ObjectOverlay ov = (ObjectOverlay)entry.Value;

                    if (ov.m_object is ControllableObject)
                    {
                        ((ControllableObject)ov.m_object).RequestClearCommands();
                    }
                }
            }
            /// <summary>
            /// Removes every overlay sprite from the 2D layer before emptying the table.
            /// </summary>
            public void Clear()
            {
                foreach (DictionaryEntry entry in m_Selected)
                {
                    ObjectOverlay oov = (ObjectOverlay)entry.Value;
                    XNAGame.Global.Remove(oov.m_sprite);
                }
                m_Selected.Clear();
            }
            /// <summary>
            /// Places each live object's overlay around its screen position with a flash and a team
            /// color. Dead objects are collected and removed after the loop.
            /// </summary>
            public void Update()
            {
                XNACamera camera = XNACameraManager.ActiveCamera;
                camera.Update();
                ArrayList listremove = null;

                foreach (DictionaryEntry entry in m_Selected)
                {
                    ObjectOverlay ov = (ObjectOverlay)entry.Value;
                    GameLogic.Object obj = ov.m_object;
                    if (obj.Live == true)
                    {
                        Vector3 vObjPos = camera.WorldToScreen(obj.GetObject().Position);

                        float FLASHTIME = 0.25f;

                        // Seconds left in the flash, floored at zero. Example: 0.1 seconds after
                        // being added, 0.15 remain, giving a scale of 2.2 and an alpha of 0.4, a
                        // byte value of 102.
                        float fTimeRemain = ov.m_fAddTime - GameLogic.Simulation.Singleton.GameTimeSeconds + FLASHTIME;
                        if (fTimeRemain < 0)
                        {
                            fTimeRemain = 0;
                        }

                        // A new overlay starts three times larger and fully transparent, then
                        // shrinks to its normal size as it becomes opaque over 0.25 seconds.
                        float fScale = 1f + fTimeRemain * 8f;
                        float fAlpha = (FLASHTIME - fTimeRemain) / FLASHTIME;

                        // Width is the bounding radius plus 3, divided by depth and scaled by the
                        // viewport width, the same sizing as the objective box.
                        float fWidth = (((GameLogic.ISelectable)obj).GetBoundingSphere().Radius + 3) / Math.Abs(vObjPos.Z) * camera.Viewport.Width;
                        fWidth *= fScale;
                        ov.m_sprite.SetRect(new Rectangle((int)(vObjPos.X - fWidth / 2f), (int)(vObjPos.Y - fWidth / 2f), (int)fWidth, (int)fWidth));

                        // Trucks on the avatar's team are drawn yellow, the team's other objects
                        // green, and all other teams' objects red.
                        if (obj.Team == PlayState.Singleton.GetAvatar().Team)
                        {
                            if (obj is Truck)
                            {
                                ov.m_sprite.SetColor(new Color(0xFF, 0xFF, 0, (byte)(255 * fAlpha)));
                            }
                            else
                            {
                                ov.m_sprite.SetColor(new Color(0, 0xFF, 0, (byte)(255 * fAlpha)));
                            }
                        }
                        else
                        {

                            ov.m_sprite.SetColor(new Color(0xFF, 0, 0, (byte)(255 * fAlpha)));
                        }
                    }
                    else
                    {
                        // Dead objects are removed only after the loop, so the table is not
                        // changed during enumeration.
                        if (listremove == null)
                        {
                            listremove = new ArrayList();
                        }
                        listremove.Add(obj);
                    }
                }

                if (listremove != null)
                {
                    foreach (GameLogic.Object obj in listremove)
                    {
                        Remove(obj);
                    }
                    listremove = null;
                }
            }
        }
        #endregion
    }
}
