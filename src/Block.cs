/*
 * A stacking block measures its world size in Awake and sets itself up as a kinematic trigger.
 * Start then reads the game, pool and crane singletons and builds its pivot objects, so Start must
 * run before DropBlock. DropBlock moves the block down frame by frame toward the crane's highest
 * block, adding sideways drift and easing its rotation upright. The drop ends in one of three
 * ways: a stack reported through AddBlockHeight and PlaceBlock, a miss reported through
 * MisplacedBlock, or no result. The block shares the crane's blockFalling and addingHeight flags.
 * Despawn resets the block and returns it to the pool for reuse.
 */
using UnityEngine;
using System.Collections;

namespace VALRINIA.BlockTower
{

	public class Block : MonoBehaviour {

		[Header("Settings")]
		public float Points = 0;
		public float FromHeight = 0;
		public float CashReward = 2;

		/// <summary>
		/// Seconds left for the current drop. DropBlock ends as a miss once this goes below zero,
		/// and OnTriggerEnter zeroes it to force that miss.
		/// </summary>
		float currentLifeTime = 0;
		/// <summary>
		/// The crane's highest block, captured when the drop starts. The drop loop runs until
		/// collidedBlock equals it.
		/// </summary>
		Transform topBlock = null;
		Transform collidedBlock = null;
		/// <summary>
		/// Fetched in Start only when a highlight colour is enabled with a positive tolerance.
		/// HighlightBlock swaps its material.
		/// </summary>
		Renderer materialRenderer = null;

		internal int indexID = 0;
		internal float meshHeight = 0;
		internal float meshWidth = 0;
		/// <summary>
		/// Gap between the two touching face centres, as a percent of this block's width.
		/// </summary>
		internal float misallignmentPercent = 0;
		internal Vector3 direction = new Vector3 ();
		internal Transform previousBlock = null;
		internal Transform nextBlock = null;
		internal Transform perfectPositionT = null;
		internal Transform mainPivot = null;

		GameManager gameManager = null;
		PoolManager poolManager = null;
		BlockCrane blockCrane = null;
		RaycastHit hit = new RaycastHit ();

		void Awake ()
		{
			Mesh mesh = GetComponent<MeshFilter> ().sharedMesh;
			Bounds bounds = mesh.bounds;

			// Local mesh bounds times world scale gives world size. For example, bounds 2 tall at
			// lossy scale 0.5 give a meshHeight of 1.
			meshHeight = bounds.size.y * transform.lossyScale.y;
			meshWidth = bounds.size.x * transform.lossyScale.x;

			// When no points are set, a block scores its own height.
			if (Points <= 0)
				Points = meshHeight;

			BoxCollider boxCollider = GetComponent <BoxCollider> ();
			Rigidbody rigidbody = GetComponent <Rigidbody> ();

			// As a trigger the block reports contacts through OnTriggerEnter without physical
			// pushes. Being kinematic, the rigidbody never moves it, so DropBlock alone sets its
			// position.
			if (boxCollider != null)
				boxCollider.isTrigger = true;
			else
				Debug.LogWarning ("Box collider missing on block " + name);

			if (rigidbody != null) {
				rigidbody.useGravity = true;
				rigidbody.isKinematic = true;
			} else
				Debug.LogWarning ("Rigidbody missing on block " + name);
		}

		void Start ()
		{
			gameManager = GameManager.instance;
			poolManager = PoolManager.instance;
			blockCrane = BlockCrane.instance;

			currentLifeTime = blockCrane.BlockLifetime;
			gameObject.layer = gameManager.blockIntLayer;

			// Each block gets its own pivot under Environment, with a child pivot. DropBlock
			// reparents the block onto mainPivot.
			mainPivot = new GameObject ("Block").transform;
			mainPivot.SetParent (gameManager.Environment);
			mainPivot.gameObject.layer = gameObject.layer;

			perfectPositionT = new GameObject ("Block Pivot").transform;
			perfectPositionT.SetParent (mainPivot);

			if ((blockCrane.PerfectOffsetTolerance > 0 && blockCrane.usePerfectIndicatorColor) || (blockCrane.GoodOffsetTolerance > 0 && blockCrane.useGoodIndicatorColor))
				materialRenderer = GetComponentInChildren<Renderer> ();
		}

		public IEnumerator DropBlock (float dropSpeed, float dropAlignSpeed, float blockMomentum, int momentumDirection)
		{
			mainPivot.position = Vector3.zero;
			topBlock = blockCrane.highestBlock;
			transform.SetParent (mainPivot);
			// With DropConstraintZ set, the drop is forced onto the z = 0 plane.
			transform.position = new Vector3 (transform.position.x, transform.position.y, (blockCrane.DropConstraintZ ? 0 : transform.position.z));
			bool stacked = false;

			float allignTime = 0;
			Quaternion blockStartRotation = transform.rotation;

			float momentumTime = 0;
			float momentumAmountStart = transform.position.x;
			// Sideways drift target. For example, x = 2, momentum 1.5, direction -1 and
			// DropMomentumX 2 give an end x of -1.
			float momentumAmountEnd = transform.position.x + (blockMomentum * momentumDirection * blockCrane.DropMomentumX);

			// The first block dropped onto the ground falls straight down.
			if (blockCrane.highestBlock == gameManager.Ground)
				momentumAmountEnd = transform.position.x;

			Vector3 dropPosition = transform.position;

			// Loops until the block touches the block that was on top when the drop began. If the
			// lifetime expires or the ground is hit above height zero, the drop ends as one miss.
			while (topBlock != collidedBlock) {

				currentLifeTime -= Time.deltaTime;

				if (currentLifeTime < 0) {
					SetBlockFalling (false);
					StartCoroutine (LateDespawn ());
					blockCrane.addingHeight = false;
					gameManager.MisplacedBlock (transform);
					yield break;
				}

				// The position is built up in dropPosition and written once per frame at the end,
				// after any snap and drift.
				dropPosition += (dropSpeed * Vector3.down) * Time.deltaTime;

				// A sphere of half the block height plus 0.01 detects the ground. Touching the
				// ground while the tower already has height means the block missed the tower.
				Collider[] collider = Physics.OverlapSphere (transform.position, (meshHeight / 2) + 0.01f, gameManager.ObstacleMask);
				for (int i=0; i < collider.Length; i++) {
					if (collider [i].transform == gameManager.Ground && blockCrane.totalHeight > 0) {
						SetBlockFalling (false);
						StartCoroutine (LateDespawn ());
						blockCrane.addingHeight = false;
						gameManager.MisplacedBlock (transform);
						yield break;
					}
				}

				// Casts straight down; the length of the direction vector does not limit the ray.
				Physics.Raycast (transform.position, -Vector3.up * meshHeight, out hit);
				if (hit.transform == blockCrane.highestBlock) {
					// Once the block reaches half its height above the hit point while the crane
					// still flags a fall, it snaps to rest on the target. Setting collidedBlock to
					// the target normally ends the loop.
					if (dropPosition.y <= (hit.point.y) + (meshHeight / 2) && blockCrane.blockFalling) {
						dropPosition = hit.point + (hit.transform.up * (meshHeight / 2));
						collidedBlock = hit.transform;
						SetBlockFalling (false);

						// A block landing on bare ground counts as stacked at once and becomes the
						// tower's lowest block.
						if (blockCrane.highestBlock == gameManager.Ground) {
							stacked = true;
							gameManager.PlayBlockPlacementSFX (0, transform.position);
							gameManager.PlayParticleFX (gameManager.BlockGroundPlaced, gameManager.Ground, hit.point);
							blockCrane.lowestBlock = transform;
							previousBlock = gameManager.Ground;
							StartCoroutine (CameraShake.instance.ShakeCamera ());
						}
					}
				}

				// Drift progress runs from 0 to just past 1. For example, at DropMomentumSpeed 2
				// the drift finishes in about half a second.
				if (momentumTime <= 1) {
					momentumTime += Time.deltaTime * blockCrane.DropMomentumSpeed;
					dropPosition.x = Mathf.Lerp (momentumAmountStart, momentumAmountEnd, momentumTime);
				}

				transform.position = dropPosition;

				// Rotation eases to upright. For example, a dropAlignSpeed of 4 takes about a
				// quarter second.
				if (allignTime <= 1) {
					allignTime += Time.deltaTime * dropAlignSpeed;
					transform.rotation = Quaternion.Lerp (blockStartRotation, Quaternion.identity, allignTime);
				}

				Rotate3D rotateIt = transform.GetComponent<Rotate3D> ();
				if (rotateIt) {
					rotateIt.enabled = true;
				}

				yield return null;
			}

			// The loop can only exit with collidedBlock null when topBlock was null too, which
			// leaves nothing to place.
			if (collidedBlock == null)
				yield break;

			if (blockCrane.PerfectAutoAllign)
				transform.rotation = collidedBlock.rotation;

			// Ground landings are already stacked and skip grading. Any other landing is graded by
			// CheckBlockPlacement.
			if (!stacked && collidedBlock != null) {
				blockCrane.RecalculateAvgBlockOffset (1);
				stacked = CheckBlockPlacement (collidedBlock);
			}


			if (stacked) {

				blockCrane.AddBlockHeight (meshHeight, transform);
				gameManager.PlaceBlock (this);

			} 

			// Every path that reaches the end, stacked or not, clears the crane's addingHeight
			// flag, as the early miss exits do.
			blockCrane.addingHeight = false;
		}
	

		/// <summary>
		/// Ignored after a contact is already recorded, before a drop has begun, while the crane is
		/// not falling or is in multi-fall, or when the raycast already found the top block
		/// face-up. In that last case the raycast handles the landing. A block-layer contact stops
		/// the fall, and a block other than the top one zeroes the lifetime so DropBlock ends as a
		/// miss next frame. A contact on any other layer is only recorded.
		/// </summary>
		void OnTriggerEnter (Collider other)
		{
			if (collidedBlock != null || topBlock == null || !blockCrane.blockFalling || blockCrane.blockFallingMulti || (hit.transform == blockCrane.highestBlock && hit.normal == hit.transform.up))
				return;

			collidedBlock = other.transform;

			if (collidedBlock.gameObject.layer == gameObject.layer) {
				SetBlockFalling (false);
				if (collidedBlock != topBlock)
					currentLifeTime = 0f;
			}

		}

		/// <summary>
		/// Links this block above the one it landed on. It then measures from the lower block's
		/// top-face centre to this block's bottom-face centre. For example, a distance of 0.3 on a
		/// width of 2 gives 15%. Offsets at or above MaxMisallignmentPercent fail and start the
		/// crane's DropBlocks. Smaller offsets grade as perfect, good or plain. The result is false
		/// whenever the crane's CalculateAvgBlockOffset rejects the placement.
		/// </summary>
		bool CheckBlockPlacement (Transform collidedBlock)
		{
			previousBlock = collidedBlock;
			collidedBlock.GetComponent<Block> ().nextBlock = transform;

			Vector3 parent = collidedBlock.position + (collidedBlock.up * (collidedBlock.GetComponent<Block> ().meshHeight / 2));
			Vector3 child = transform.position - (transform.up * (meshHeight / 2));
			float distance = Vector3.Distance (parent, child);
			misallignmentPercent = (distance / meshWidth) * 100;

			if (blockCrane.PerfectAutoAllign && misallignmentPercent <= blockCrane.PerfectOffsetTolerance)
				misallignmentPercent = 0;
			
			// Equal x values count as left.
			direction = (parent.x < child.x ? Vector3.right : Vector3.left);

			if (blockCrane.CalculateAvgBlockOffset (direction, misallignmentPercent, this)) {
			
				if (misallignmentPercent >= blockCrane.MaxMisallignmentPercent) {
				
					StartCoroutine (blockCrane.DropBlocks (misallignmentPercent, this));

					gameManager.MisplacedBlock (blockCrane.highestBlock);
					return false;
				
				} else if (misallignmentPercent <= blockCrane.PerfectOffsetTolerance) {
				
					if (blockCrane.usePerfectIndicatorColor)
						StartCoroutine (HighlightBlock (blockCrane.PerfectIndicatorColor));
					
					gameManager.PlayBlockPlacementSFX (3, transform.position);
					gameManager.PlayParticleFX (gameManager.BlockPerfectPlaced, transform, hit.point);
				
				} else if (misallignmentPercent <= blockCrane.GoodOffsetTolerance) {
				
					if (blockCrane.useGoodIndicatorColor)
						StartCoroutine (HighlightBlock (blockCrane.GoodIndicatorColor));
					
					gameManager.PlayBlockPlacementSFX (2, transform.position);
					gameManager.PlayParticleFX (gameManager.BlockGoodPlaced, transform, hit.point);
				
				} else {
					// The plain placement effect is turned 180 degrees about y for leftward
					// offsets.
					if (direction == Vector3.right)
						gameManager.PlayParticleFX (gameManager.BlockPlaced, transform, hit.point);
					else
						gameManager.PlayParticleFX (gameManager.BlockPlaced, transform, hit.point, Quaternion.Euler (0, 180, 0));
				}

				// Every successful grade also plays the normal placement sound, on top of any tier
				// sound.
				gameManager.PlayBlockPlacementSFX (1, transform.position);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Clearing the shared flag also removes the rigidbody. Reset adds it back before the block
		/// is reused.
		/// </summary>
		void SetBlockFalling (bool value)
		{
			blockCrane.blockFalling = value;
			if (!value) {
				Destroy (GetComponent<Rigidbody> ());
			}
		}

		/// <summary>
		/// Fades the instance material to the highlight colour and back, each leg taking about a
		/// third of a second at deltaTime × 3. The last step clamps to the original colour, and the
		/// default material is then restored. Materials without _Color are left alone.
		/// </summary>
		public IEnumerator HighlightBlock (Color highlightColor)
		{
			Material material = blockCrane.instanceMaterial [indexID];

			if (material.HasProperty ("_Color")) {
				Color defaultColor = material.color;
				materialRenderer.material = blockCrane.instanceMaterial [indexID];

				float time = 0;
				while (time <= 1) {
					time += Time.deltaTime * 3;

					material.color = Color.Lerp (defaultColor, highlightColor, time);
					yield return null;
				}

				time = 0;
				while (time <= 1) {
					time += Time.deltaTime * 3;

					material.color = Color.Lerp (highlightColor, defaultColor, time);
					yield return null;
				}

				materialRenderer.material = blockCrane.defaultMaterial [indexID];
			}
		}

		#region Despawn

		/// <summary>
		/// Restarts the lifetime countdown and despawns the block once it runs out.
		/// </summary>
		public IEnumerator AutoDestroy ()
		{
			currentLifeTime = blockCrane.BlockLifetime;

			while (currentLifeTime > 0f) {
				currentLifeTime -= Time.deltaTime;
				yield return null;
			}

			StartCoroutine (LateDespawn ());
		}

		/// <summary>
		/// Defers Despawn by one frame.
		/// </summary>
		IEnumerator LateDespawn ()
		{
			yield return null;

			Despawn ();
		}

		public void Despawn ()
		{
			Reset ();
			poolManager.Despawn (transform);
		}

		/// <summary>
		/// Does nothing until Start has set blockCrane, which also covers Unity's editor Reset
		/// call. It restores drop state and re-adds the collider and rigidbody in the same trigger
		/// and kinematic setup as Awake.
		/// </summary>
		public void Reset ()
		{
			if (blockCrane != null) {
				currentLifeTime = blockCrane.BlockLifetime;

				hit = new RaycastHit ();
				direction = Vector3.left;
				misallignmentPercent = 0f;
				topBlock = null;
				collidedBlock = null;

				Collider collider = transform.GetComponent<BoxCollider> ();
				if (collider == null)
					collider = gameObject.AddComponent <BoxCollider> ();

				if (!collider.isTrigger)
					collider.isTrigger = true;
				
				Rigidbody rigidbody = transform.GetComponent<Rigidbody> ();
				if (rigidbody == null)
					rigidbody = gameObject.AddComponent <Rigidbody> ();

				if (!rigidbody.useGravity)
					rigidbody.useGravity = true;

				if (!rigidbody.isKinematic)
					rigidbody.isKinematic = true;
			}
		}
		#endregion
	}
}
