/*
 * Assembles the game's scene in code. Load hands Build to Engine.LoadScene as the scene's build
 * action. Build creates the manager object, ground and backdrop, crane, camera and canvas, then
 * fills the managers' public fields with prefabs, clips, colours and numbers. The small factory
 * methods below make each kind of piece, and Box underlies all the meshes: a null parent there
 * makes the result a prefab kept out of the scene for later copying. The three result-panel
 * buttons are also kept in static fields so the console host can press them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace VALRINIA.BlockTower.Example
{
    /// <summary>
    /// Builds the scene as a Unity scene would hold it: managers, UI, crane, camera, environment,
    /// background, and the block, prop and particle prefabs (blank boxes).
    /// </summary>
    static class BlockTowerScene
    {
        /// <summary>
        /// Layer indices, not masks: Build shifts them into masks for GameManager.
        /// </summary>
        public const int BlockLayer = 8;
        public const int GroundLayer = 9;

        /// <summary>
        /// Reassigned on every build, so after Engine reloads the scene these point at the new
        /// panel's buttons rather than the destroyed ones.
        /// </summary>
        public static GameObject ContinueButton, AdButton, PlayAgainButton;

        /// <summary>
        /// The mode is captured by the lambda, so every rebuild of the scene reuses the crane mode
        /// chosen at the first load.
        /// </summary>
        public static void Load(CraneMode mode)
        {
            Engine.LoadScene("BlockTower", () => Build(mode));
        }

        static void Build(CraneMode mode)
        {
            // The music AudioSource must sit on this same object, because AudioManager.Initialize
            // looks it up with GetComponent on its own object.
            GameObject managers = new GameObject("GameManager");
            GameManager gameManager = managers.AddComponent<GameManager>();
            PoolManager poolManager = managers.AddComponent<PoolManager>();
            AudioManager audioManager = managers.AddComponent<AudioManager>();
            managers.AddComponent<SplineAnimator>();
            managers.AddComponent<AudioSource>().clip = Clip("Music");
            new GameObject("EventSystem").AddComponent<EventSystem>();

            GameObject environment = new GameObject("Environment");
            // A 40 by 1 by 40 box centred at y -0.5 puts the ground's top face at y 0, where the
            // tower starts.
            GameObject ground = Box("Ground", new Vector3(40, 1, 40), environment.transform, new Vector3(0, -0.5f, 0));
            // Matches ObstacleMask below: 1 << 9 is 512, which selects only this layer.
            ground.layer = GroundLayer;
            ground.AddComponent<BoxCollider>();
            GameObject background = new GameObject("Background");
            Box("Hills", new Vector3(60, 10, 1), background.transform, new Vector3(0, 2, 30));

            gameManager.CraneMode = mode;
            gameManager.Ground = ground.transform;
            gameManager.Environment = environment.transform;
            gameManager.Background = background.transform;
            // 1 << 8 gives the mask 256, which covers layer 8 alone.
            gameManager.BlockLayer = 1 << BlockLayer;
            gameManager.ObstacleMask = 1 << GroundLayer;
            gameManager.Skybox = new Material(Shader.Find("Skybox/Gradient"));
            // The three ranges run 0 to 10, 10 to 20 and 20 to 30 with no gaps, each pairing a sky
            // colour with a ground colour.
            gameManager.SkyboxTrasition = new[] {
                Sky(0, 10, new Color(0.5f, 0.8f, 1), new Color(0.3f, 0.6f, 0.2f)),
                Sky(10, 20, new Color(1, 0.6f, 0.3f), new Color(0.5f, 0.4f, 0.3f)),
                Sky(20, 30, new Color(0.1f, 0.1f, 0.3f), new Color(0, 0, 0.1f))
            };
            // Arguments are height range, side, forward speed and maximum count. For example, the
            // Bird uses heights 0 to 30, spawns on the left, moves at speed 1 and appears at most
            // 10 times. The Balloon uses heights 15 to 60 and appears once.
            gameManager.Props = new[] {
                Prop("Bird", 0, 30, PropSpawnSide.Left, 1, 10),
                Prop("Cloud", 0, 8, PropSpawnSide.Random, 0, 10),
                Prop("Balloon", 15, 60, PropSpawnSide.Right, 0, 1)
            };
            // Each effect is a separate prefab with a 0.5 second duration.
            gameManager.BlockSpawned = Particles("Block Spawned");
            gameManager.BlockGroundPlaced = Particles("Block Ground Placed");
            gameManager.BlockPerfectPlaced = Particles("Block Perfect Placed");
            gameManager.BlockGoodPlaced = Particles("Block Good Placed");
            gameManager.BlockPlaced = Particles("Block Placed");
            gameManager.BlockMisplaced = Particles("Block Misplaced");

            audioManager.GroundBlockPlacement = Clip("GroundBlockPlacement");
            audioManager.NormalBlockPlacement = Clip("NormalBlockPlacement");
            audioManager.GoodBlockPlacement = Clip("GoodBlockPlacement");
            audioManager.PerfectBlockPlacement = Clip("PerfectBlockPlacement");
            audioManager.BadBlockPlacement = Clip("BadBlockPlacement");

            GameObject crane = new GameObject("Crane");
            crane.transform.position = new Vector3(0, 9, 0);
            BlockCrane blockCrane = crane.AddComponent<BlockCrane>();
            // The slot is parented before its local position is set, so it ends 3 below the crane
            // at world y 6.
            blockCrane.BlockSlot = new GameObject("BlockSlot").transform;
            blockCrane.BlockSlot.SetParent(crane.transform);
            blockCrane.BlockSlot.localPosition = new Vector3(0, -3, 0);
            blockCrane.HeightStart = 3;
            blockCrane.MinBottomBorder = 8;
            blockCrane.MaxTopBorder = 11;
            // Stone, Crystal and Wood are prefabs with FromHeight values of 5, 10 and 0. Only
            // Crystal gets a Rotate3D, at 45 degrees per second about y.
            blockCrane.BlockList = new[] { Block("Stone", 5, null), Block("Crystal", 10, new Vector3(0, 45, 0)), Block("Wood", 0, null) }.ToList();
            poolManager.PreSpawnAmount = 2;
            // The pool gets the same three block prefabs the crane lists.
            poolManager.PrespawnObject = blockCrane.BlockList.ToArray();

            // The position is set before the scene is woken, so CameraShake's Awake records (0, 3,
            // -15) as the rest position it returns to after each shake.
            new GameObject("Main Camera").AddComponent<CameraShake>().transform.position = new Vector3(0, 3, -15);

            GameObject canvas = new GameObject("Canvas");
            UIManager uiManager = canvas.AddComponent<UIManager>();
            uiManager.CashText = Text("Cash", canvas.transform);
            uiManager.ScoreText = Text("Score", canvas.transform);
            uiManager.ResultPanel = new GameObject("Result Panel");
            uiManager.ResultPanel.transform.SetParent(canvas.transform);
            // The panel starts hidden; UIManager.ShowResultScreen activates it later.
            uiManager.ResultPanel.SetActive(false);
            uiManager.ResultText = Text("Result", uiManager.ResultPanel.transform);
            // Continue and Watch Ad call UIManager, while Play Again goes to
            // GameManager.ResetGame.
            ContinueButton = Button("Continue", uiManager.ResultPanel.transform, uiManager.ContinueGame);
            AdButton = Button("Watch Ad", uiManager.ResultPanel.transform, uiManager.WatchAd);
            PlayAgainButton = Button("Play Again", uiManager.ResultPanel.transform, gameManager.ResetGame);
        }

        static GameObject Box(string name, Vector3 size, Transform parent, Vector3 position)
        {
            // A null parent makes a prefab for Instantiate to copy; any other parent makes a live
            // scene object.
            GameObject box = parent == null ? Engine.Prefab(name) : new GameObject(name);
            // The mesh carries only bounds of the given size and no vertices.
            box.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, size) };
            box.transform.SetParent(parent);
            // Set after parenting, so this is a world position.
            box.transform.position = position;
            return box;
        }

        static Transform Block(string name, float fromHeight, Vector3? rotationSpeed)
        {
            // Blocks are 2 wide, 1 high and 2 deep.
            GameObject block = Box(name, new Vector3(2, 1, 2), null, Vector3.zero);
            block.AddComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name, color = Color.white };
            block.AddComponent<BoxCollider>();
            block.AddComponent<Rigidbody>();
            block.AddComponent<Block>().FromHeight = fromHeight;
            if (rotationSpeed != null)
            {
                // The rotator is added disabled, so the prefab and its copies start still.
                Rotate3D rotate = block.AddComponent<Rotate3D>();
                rotate.RotationSpeed = rotationSpeed.Value;
                rotate.enabled = false;
            }
            return block.transform;
        }

        static Prop Prop(string name, float fromHeight, float toHeight, PropSpawnSide side, float moveSpeed, int maxOccurrence)
        {
            Prop prop = Box(name, Vector3.one, null, Vector3.zero).AddComponent<Prop>();
            prop.FromHeight = fromHeight;
            prop.ToHeight = toHeight;
            prop.PropMinDistance = 2;
            prop.PropMaxDistance = 4;
            prop.propSpawnSide = side;
            prop.MinOffsetRange = 4;
            prop.MaxOffsetRange = 10;
            prop.FowardMoveSpeed = moveSpeed;
            // Only props that move get a random direction. Here that means the Bird (speed 1) gets
            // one, while the Cloud and the Balloon (speed 0) do not.
            prop.RandomDirection = moveSpeed > 0;
            prop.MaxOccurrence = maxOccurrence;
            return prop;
        }

        static ParticleSystem Particles(string name)
        {
            ParticleSystem particles = Engine.Prefab(name).AddComponent<ParticleSystem>();
            particles.duration = 0.5f;
            return particles;
        }

        static GameManager.SkyboxTransition Sky(float from, float to, Color sky, Color ground)
        {
            return new GameManager.SkyboxTransition { FromRange = from, ToRange = to, SkyColor = sky, GroundColor = ground };
        }

        static AudioClip Clip(string name)
        {
            // The clip carries only a name, enough for code to tell clips apart.
            return new AudioClip { name = name };
        }

        static Text Text(string name, Transform parent)
        {
            GameObject text = new GameObject(name);
            text.transform.SetParent(parent);
            return text.AddComponent<Text>();
        }

        static GameObject Button(string name, Transform parent, System.Action onClick)
        {
            // A button is a Text object that also carries a Button, so its label and click target
            // are the same object.
            GameObject button = Text(name, parent).gameObject;
            button.AddComponent<Button>().onClick.AddListener(onClick);
            return button;
        }
    }
}
