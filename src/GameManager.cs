/*
 * A scene-wide game controller that other objects reach through its static instance. Awake clones
 * the skybox material and turns the block layer mask into a layer index. Start loads saved cash
 * and initialises the crane, spline animator, audio, skybox and props, but stops early if a
 * required object is missing. Blocks report back through PlaceBlock, which updates tilt, props,
 * cash and score, and through MisplacedBlock, which ends the round, saves results and shows the
 * result screen. Update eases skybox colours toward the target that SetSkyboxIndex computes, and
 * props unlock and spawn as the tower rises.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;

namespace VALRINIA.BlockTower
{
	public class GameManager : MonoBehaviour {
		
		public static GameManager instance = null;

		[Header("Game Mode")]
		public CraneMode CraneMode = CraneMode.Simple;

		[Header("Settings")]
		public int VisibleBlocksOnScreen = 8;
		public float StartingCash = 1000;
		public float AdCashRreward = 100;
		public float RetryCashRequired = 1000;
		/// <summary>
		/// Start turns a positive value negative.
		/// </summary>
		[Range(-10,-50)]
		public float RemoveHorizon = -30;

		[Header("Transform Objects")]
		public Transform Ground;
		public Transform Environment;
		public Transform Background;

		[Header("Layer Mask")]
		public LayerMask BlockLayer;
		public LayerMask ObstacleMask;

		[Header("Skybox")]
		public Material Skybox;
		/// <summary>
		/// Height bands in ascending order. Index 0 gives the starting colours.
		/// </summary>
		public SkyboxTransition[] SkyboxTrasition;

		[Header("Prop")]
		public Prop[] Props;
		public float PropSpawnYOffset = 15;

		[Header("Particle FX")]
		public ParticleSystem BlockSpawned;
		public ParticleSystem BlockGroundPlaced;
		public ParticleSystem BlockPerfectPlaced;
		public ParticleSystem BlockGoodPlaced;
		public ParticleSystem BlockPlaced;
		public ParticleSystem BlockMisplaced;

		/// <summary>
		/// Index of the current band. The skybox blends from the band below it to this one.
		/// </summary>
		int skyColorIndex = 0;
		/// <summary>
		/// Blend position from 0 to 1. Update moves it toward targetSkyTime.
		/// </summary>
		float currentSkyTime = 0;
		float targetSkyTime = 0;
		Color currentSkyColor = new Color();
		Color targetSkyColor = new Color();
		/// <summary>
		/// Props whose height range covers the tower. propOccurences counts remaining spawns keyed
		/// by prop name, so two props with the same name would make Add throw.
		/// </summary>
		List<Prop> availableProps = new List<Prop>();
		Dictionary<string, int> propOccurences = new Dictionary<string,int>();
		/// <summary>
		/// First entry of the sorted Props array not yet unlocked.
		/// </summary>
		int propIndex = 0;
		/// <summary>
		/// Tower height at which the next prop spawns.
		/// </summary>
		float nextPropHeight = 0;
		float nextPropDistance = 0;
		Vector3 propSpawnPosition = new Vector3();
		Transform latestProp = null;

		internal int blockIntLayer;
		internal float currentCash = 0;
		internal float currentScore = 0;
		internal bool pointerOnUI = false;
		internal bool gameActive = true;
		static CameraShake cameraShake = null;
		static UIManager uiManager = null;
		static AudioManager audioManager = null;
		static PoolManager poolManager = null;
		static BlockCrane blockCrane = null;
		static SplineAnimator splineAnimator = null;

		void Awake ()
		{
			instance = this;

			// With no transitions the skybox is disabled, which keeps the [0] lookups below from
			// failing.
			if (SkyboxTrasition.Length == 0)
				Skybox = null;

			if (Skybox != null) {
				// A copy, so colour changes do not alter the shared material asset.
				Skybox = new Material (Skybox);
				RenderSettings.skybox = Skybox;
				Skybox.SetColor ("_SkyColor", SkyboxTrasition [0].SkyColor);
				Skybox.SetColor ("_GroundColor", SkyboxTrasition [0].GroundColor);
			}

			// Block Mask to Int
			for (int i=0; i<32; i++) {
				// Only a mask with exactly one bit set matches. For example, mask 256 gives layer
				// 8. Any other mask leaves the index at 0.
				if (1 << i == BlockLayer) {
					blockIntLayer = i;
					break;
				}
			}
		}

		void Start ()
		{
			cameraShake = CameraShake.instance;
			uiManager = UIManager.instance;
			audioManager = AudioManager.instance;
			poolManager = PoolManager.instance;
			blockCrane = BlockCrane.instance;
			splineAnimator = SplineAnimator.instance;

			// Any missing requirement returns before cash, crane and prop setup.
			if (Environment == null) {
				Debug.LogWarning ("Environment object required");
				return;
			}

			if (Background == null) {
				Debug.LogWarning ("Background object required");
				return;
			}

			if (blockCrane.BlockList.Count == 0) {
				Debug.LogWarning ("At least 1 block needed");
				return;
			}

			// Saved cash, with StartingCash on the first run.
			currentCash = PlayerPrefs.GetFloat ("Cash", StartingCash);
			uiManager.SetCash (string.Format ("{0:0}", currentCash));

			gameActive = true;

			float blockIndicatorStart = blockCrane.Initialize ();

			splineAnimator.Initialize (blockIndicatorStart);

			audioManager.Initialize ();

			if (RemoveHorizon > 0)
				RemoveHorizon = -RemoveHorizon;

			if (Skybox != null)
				SetSkyboxIndex (0);
			
			InitializeProps ();
		}

		void Update ()
		{
			if (Skybox != null) {

				// Moves the blend by 1/5 per second, so a full transition takes five seconds. The
				// clamp stops it at the target.
				if (currentSkyTime < targetSkyTime) {
				
					currentSkyTime = Mathf.Clamp (currentSkyTime + (Time.deltaTime / 5f), 0, targetSkyTime);
					SetSkyboxColor (currentSkyTime);
				
				} else if (currentSkyTime > targetSkyTime) {
				
					currentSkyTime = Mathf.Clamp (currentSkyTime - (Time.deltaTime / 5f), targetSkyTime, 1f);
					SetSkyboxColor (currentSkyTime);
				
				}

			}
		}

		public bool GetPointerOnUI ()
		{
			// Pointer id 0 checks the first touch; no id checks the mouse.
			pointerOnUI = EventSystem.current.IsPointerOverGameObject (0) || EventSystem.current.IsPointerOverGameObject ();
			return pointerOnUI;
		}

		/// <summary>
		/// Sorts props by FromHeight so they can unlock in order from propIndex. Props starting at
		/// height 0 are available at once. The first spawn waits until the tower reaches
		/// WorldMoveOffset.
		/// </summary>
		void InitializeProps ()
		{
			nextPropHeight = blockCrane.WorldMoveOffset;
			nextPropDistance = PropSpawnYOffset;
			propSpawnPosition = new Vector3 (0, PropSpawnYOffset, 0);

			Array.Sort (Props, delegate(Prop prop1, Prop prop2) {
				return prop1.FromHeight.CompareTo (prop2.FromHeight);
			});

			for (int i=0; i < Props.Length; i++) {

				if (Props [i].FromHeight == 0) {

					availableProps.Add (Props [i]);
					propOccurences.Add (Props [i].name, Props [i].MaxOccurrence);
					propIndex++;
				
				} else
					break;
				
			}
		}

		/// <summary>
		/// The "{0:0}" format shows whole numbers, so cash of 1002.6 displays as 1003.
		/// </summary>
		public void PlaceBlock (Block block)
		{
			splineAnimator.SetBlock (block);
			splineAnimator.RecalculateTiltAmount (blockCrane.currentBlockOffset, blockCrane.currentBlockOffsetDirection);

			SetPropsAvailable (blockCrane.totalHeight);

			currentCash += block.CashReward;
			uiManager.SetCash (string.Format ("{0:0}", currentCash));

			currentScore += block.Points;
			uiManager.SetScore (string.Format ("{0:0}", currentScore));
		}

		public void RemoveBlock ()
		{
			splineAnimator.SetBlock (null);
			splineAnimator.RecalculateTiltAmount (blockCrane.currentBlockOffset, blockCrane.currentBlockOffsetDirection);
		}

		/// <summary>
		/// Effects play at the given transform, or at the crane's highest block when it is null.
		/// The best score is stored per scene. For example, a score of 12 against a best of 20
		/// reads "Score 12" then "Best 20". A new high drops the Best line.
		/// </summary>
		public void MisplacedBlock (Transform collidedBlock = null)
		{
			bool newHigh = false;
			float highscore = PlayerPrefs.GetFloat ("Score" + SceneManager.GetActiveScene ().name, 0);

			if (collidedBlock != null) {
				audioManager.Play3DSoundFX (audioManager.BadBlockPlacement, collidedBlock.position);
				PlayParticleFX (BlockMisplaced, null, collidedBlock.position, collidedBlock.rotation);
			} else
				audioManager.Play3DSoundFX (audioManager.BadBlockPlacement, blockCrane.highestBlock.position);


			StartCoroutine (cameraShake.ShakeCamera ());

			if (currentScore > highscore) {
				newHigh = true;
				PlayerPrefs.SetFloat ("Score" + SceneManager.GetActiveScene ().name, currentScore);
			}

			PlayerPrefs.SetFloat ("Cash", currentCash);

			gameActive = false;
			StartCoroutine (uiManager.ShowResultScreen ("Continue Playing? \n\n" + (newHigh ? "New Highscore" : "Score") + " " + currentScore + (!newHigh ? "\nBest " + highscore : string.Empty)));
		}

		void SetPropsAvailable (float currentHeight)
		{
			// Removes every prop whose end height is passed, wherever it stands in the list.
			for (int i=0; i < availableProps.Count; i++) {

				if (availableProps [i].ToHeight < currentHeight) {
				
					propOccurences.Remove (availableProps [i].name);
					availableProps.RemoveAt (i);
					i--;
				
				}

			}

			// Props unlock in sorted order, stopping at the first one still above the current
			// height.
			for (int i=propIndex; i < Props.Length; i++) {

				if (Props [i].FromHeight <= currentHeight) {

					propOccurences.Add (Props [i].name, Props [i].MaxOccurrence);
					availableProps.Add (Props [i]);
					propIndex++;

				} else
					break;

			}

			// At most one prop spawns per call. The next height advances by the new gap plus
			// WorldMoveOffset. For example, height 10, next height 3, gap 4 and offset 2 give 9,
			// which is raised to 10 so the next placement spawns again.
			if (availableProps.Count > 0 && nextPropHeight <= currentHeight) {
				nextPropHeight += SpawnProp () + blockCrane.WorldMoveOffset;

				if (nextPropHeight < currentHeight)
					nextPropHeight = currentHeight;
			}

		}

		/// <summary>
		/// The band can step by at most one per call, judged on the crane's total height. Moving up
		/// restarts the blend at 0 and moving down at 1. The target is the fraction through the
		/// band. For example, range 10 to 30 at height 15 gives 0.25. The Max call lifts a ToRange
		/// below 1 to 1.
		/// </summary>
		public void SetSkyboxIndex (float currentHeight)
		{
			if (skyColorIndex + 1 <= SkyboxTrasition.Length - 1 && blockCrane.totalHeight >= SkyboxTrasition [skyColorIndex + 1].FromRange) {

				skyColorIndex++;
				currentSkyTime = 0;

			} else if (skyColorIndex - 1 >= 0 && blockCrane.totalHeight < SkyboxTrasition [skyColorIndex].FromRange) {

				skyColorIndex--;
				currentSkyTime = 1;

			}

			float fromRange = SkyboxTrasition [skyColorIndex].FromRange;
			targetSkyTime = Mathf.Clamp01 ((currentHeight - fromRange) / (Mathf.Max (1, SkyboxTrasition [skyColorIndex].ToRange) - fromRange));
		}

		void SetSkyboxColor (float transitionTime)
		{
			// At band 0 both ends of the blend are the same band, so the colour stays constant.
			int index = Mathf.Clamp (skyColorIndex - 1, 0, SkyboxTrasition.Length - 1);

			currentSkyColor = SkyboxTrasition [index].SkyColor;
			targetSkyColor = SkyboxTrasition [skyColorIndex].SkyColor;
			Skybox.SetColor ("_SkyColor", Color.Lerp (currentSkyColor, targetSkyColor, transitionTime));

			currentSkyColor = SkyboxTrasition [index].GroundColor;
			targetSkyColor = SkyboxTrasition [skyColorIndex].GroundColor;
			Skybox.SetColor ("_GroundColor", Color.Lerp (currentSkyColor, targetSkyColor, transitionTime));
		}

		/// <summary>
		/// Places a random available prop no lower than PropSpawnYOffset and one gap above the
		/// previous prop. Its x is picked between the prop's offsets, mirrored for the left side.
		/// It returns a new random gap, which also becomes nextPropDistance for the next spawn.
		/// </summary>
		float SpawnProp ()
		{
			int propTypeRnd = UnityEngine.Random.Range (0, availableProps.Count);
			Prop currentProp = availableProps [propTypeRnd];
			Transform prop = currentProp.transform;
			Vector3 position = propSpawnPosition;
			position.y = Mathf.Max (PropSpawnYOffset, (latestProp == null ? 0 : latestProp.position.y) + nextPropDistance);

			int direction = 1;
			switch (currentProp.propSpawnSide) {
			case PropSpawnSide.Right:
				direction = 1;
				break;
			case PropSpawnSide.Left:
				direction = -1;
				break;
			default:
				direction = (UnityEngine.Random.Range (0, 2)) == 0 ? -1 : 1;
				break;
			}

			position.x = UnityEngine.Random.Range (currentProp.MinOffsetRange * direction, currentProp.MaxOffsetRange * direction);
			latestProp = poolManager.Spawn (prop, position, prop.rotation, Background);

			// Decrements the count in place. A prop whose count runs out is withdrawn.
			if (--propOccurences [currentProp.name] <= 0) {
				propOccurences.Remove (currentProp.name);
				availableProps.Remove (currentProp);
			}

			if (currentProp.RandomDirection) {
				latestProp.eulerAngles = (UnityEngine.Random.Range(0, 2) == 0) ? (new Vector3 (0, -90, 0)) : (new Vector3 (0, 90, 0));
			}

			if (currentProp.FowardMoveSpeed > 0) {
				StartCoroutine (latestProp.GetComponent<Prop> ().MoveProp (PropSpawnYOffset));
			}

			return nextPropDistance = UnityEngine.Random.Range (currentProp.PropMinDistance, currentProp.PropMaxDistance);
		}

		/// <summary>
		/// The all-zero default quaternion means "use the parent's rotation". Callers passing a
		/// null parent therefore give a rotation, as MisplacedBlock does.
		/// </summary>
		public void PlayParticleFX (ParticleSystem particle, Transform parent, Vector3 position, Quaternion rotation = new Quaternion ())
		{
			if (particle != null) {
				poolManager.Spawn (particle.transform, position, rotation.Equals (new Quaternion ()) ? parent.rotation : rotation, parent, particle.duration);
			}
		}

		public void PlayBlockPlacementSFX (int level, Vector3 position)
		{
			// Levels 0 to 3 map to the ground, normal, good and perfect sounds. Other values play
			// nothing.
			switch (level) {
			case 3:
				audioManager.Play3DSoundFX (audioManager.PerfectBlockPlacement, position);
				break;
			case 2:
				audioManager.Play3DSoundFX (audioManager.GoodBlockPlacement, position);
				break;
			case 1:
				audioManager.Play3DSoundFX (audioManager.NormalBlockPlacement, position);
				break;
			case 0:
				audioManager.Play3DSoundFX (audioManager.GroundBlockPlacement, position);
				break;
			}
		}

		/// <summary>
		/// Saves cash, then reloads the active scene.
		/// </summary>
		public void ResetGame ()
		{
			PlayerPrefs.SetFloat ("Cash", currentCash);
			uiManager.SetCash (string.Format ("{0:0}", currentCash));

			Application.LoadLevel (Application.loadedLevel);
		}

		[Serializable]
		public struct SkyboxTransition
		{
			public float FromRange;
			public float ToRange;
			public Color SkyColor;
			public Color GroundColor;

			/// <summary>
			/// Creates a band of zero width at the given height, with a white sky and black ground.
			/// </summary>
			public SkyboxTransition (int range)
			{
				FromRange = range;
				ToRange = range;
				SkyColor = Color.white;
				GroundColor = Color.black;
			}
		}
	}
}
