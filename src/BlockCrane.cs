/*
 * Runs the crane that holds, drops and replaces tower blocks, and scrolls the scene as the tower
 * grows or collapses. Each frame Update swings or slides the crane, starts a drop on a mouse
 * click, and spawns the next block from the pool once the delay and the busy flags allow it.
 * AddBlockHeight feeds height changes into a queue that the MoveEnvironment coroutine drains,
 * shifting environment and background and despawning whatever passes below the removal horizon.
 * CalculateAvgBlockOffset keeps a signed running misalignment of the top blocks. Crossing its
 * threshold starts DropBlocks, which knocks blocks off with physics and takes back their height,
 * score and offset. Initialize sorts the block list that CreateBlock's index stepping relies on,
 * and sets the world move step from the first block's mesh height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace VALRINIA.BlockTower
{
    public class BlockCrane : MonoBehaviour
    {
        /// <summary>
        /// BlockList is reordered by FromHeight in Initialize, and CreateBlock walks it in that
        /// order.
        /// </summary>
        [Header("Blocks")]
        public List<Transform> BlockList;
        public Transform BlockSlot;
        /// <summary>
        /// ExitSpeed, when positive, replaces the slide speed after a drop until the crane reaches
        /// an edge.
        /// </summary>
        public float ExitSpeed;

        /// <summary>
        /// CreateBlockAtBorder makes each new block wait until the crane has touched an edge.
        /// EdgeBorder is the x limit on both sides.
        /// </summary>
        [Header("(Slide Mode) Horizontal Randomness")]
        public bool CreateBlockAtBorder = true;
        public float EdgeBorder = 8;
        public float StartSlideSpeed = 2;
        public float MaxSlideSpeed = 10;
        public float SpeedIncrementPerBorder = 0.1f;
        public float SpeedIncrementPerBlock = 0.1f;

        /// <summary>
        /// Vertical drift starts once totalHeight reaches HeightStart, and a negative value turns
        /// it off. The two borders are absolute y positions.
        /// </summary>
        [Header("(Slide Mode) Vertical Randomness")]
        public float HeightStart = 0;
        public float MinBottomBorder = 8;
        public float MaxTopBorder = 12;

        [Header("(Swing Mode) Horizontal Randomness")]
        public float SwaySpeed = 0.5f;
        /// <summary>
        /// SwayAvgAngle only builds the left and right direction markers; the drawn tilt uses the
        /// min and max limits.
        /// </summary>
        public float SwayAvgAngle = 30;
        /// <summary>
        /// SwayStartAngleZ is the fixed tilt used until the first drop and again after the tower is
        /// cleared.
        /// </summary>
        public float SwayStartAngleZ = 10;
        public float SwayMinAngleZ = 20;
        public float SwayMaxAngleZ = 40;
        public float SwayAngleXOffset = 5;
        public float SwayAngleYOffset = 10;

        /// <summary>
        /// BobbleSpeed is redrawn on each bob around its starting value.
        /// </summary>
        [Header("(Swing Mode) Vertical Randomness")]
        public float BobbleSpeed = 0.4f;
        public float BobbleSpeedOffset = 0.1f;
        public float BobbleDistanceMin = 0.2f;
        public float BobbleDistanceMax = 0.5f;

        [Header("Time Sensitive")]
        public float BlockLifetime = 2f;
        /// <summary>
        /// Seconds between blocks. The first block after a ground is found skips this wait.
        /// </summary>
        public float BlockCreationDelay = 1;

        public float DropSpeed = 10;
        public float DropAlignSpeed = 2.5f;
        public bool DropConstraintZ = false;

        /// <summary>
        /// WorldMoveOffset is replaced by the first block's mesh height in Initialize.
        /// </summary>
        [Header("World Movement")]

        [Header("Settings")]
        public float WorldMoveOffset = 1;
        public float WorldMoveSpeed = 2;

        [Header("Block Deploy")]
        public float DropMomentumX = 0.5f;
        public float DropMomentumSpeed = 4;

        /// <summary>
        /// These limits are percentages. The running sum over the top blocks starts a collapse at
        /// DropMisallignmentAverage, and MaxMisallignmentPercent with DropPerMisallignmentPercent
        /// sets how many extra blocks fall.
        /// </summary>
        [Header("Misallignment")]
        public float MaxMisallignmentPercent = 50;
        public float DropPerMisallignmentPercent = 20;
        public float DropMisallignmentAverage = 65;
        public int MisallignmentAverageBlocks = 4;

        [Header("Perfect Deployment")]
        [Tooltip("Block will be perfectly alligned automatically if within perfect offset range")]
        public bool PerfectAutoAllign = true;
        public float PerfectOffsetTolerance = 5;
        public float GoodOffsetTolerance = 10;
        /// <summary>
        /// A pure white colour disables that indicator.
        /// </summary>
        public Color PerfectIndicatorColor = Color.yellow;
        public Color GoodIndicatorColor = Color.green;

        [Header("Drop Impact")]
        public float DropExplosionRadius = 10;
        public float DropExplosionImpact = 200;
        public float DropRotationImpact = 100;

        //logic
        float currentTime;
        float heightTime;
        float defaultCraneHeight;
        float defaultBobbleSpeed;
        internal bool addingHeight;

        /// <summary>
        /// -1 means no override; any other value is used once by the next CreateBlock as a
        /// BlockList index.
        /// </summary>
        int overrideBlockIndex = -1;
        /// <summary>
        /// True until the first drop of a tower. It gates the centred start in slide mode and the
        /// switch to the wide swing.
        /// </summary>
        internal bool firstDeploy = true;
        float currentMinSwayAngle;
        float currentMaxSwayAngle;

        //track current block
        int currentBlockIndex;
        Vector3 startHeight;
        Vector3 endHeight;
        Vector3 topHeight;
        Vector3 bottomHeight;
        /// <summary>
        /// currentSway holds either leftSway or rightSway and gives the direction of both swing and
        /// slide.
        /// </summary>
        Quaternion currentSway;
        Quaternion startSway;
        Quaternion endSway;
        Quaternion leftSway;
        Quaternion rightSway;

        internal bool blockFalling;
        internal bool blockFallingMulti;

        //slide mode
        bool reachedBorder;
        float currentSlideSpeed;
        /// <summary>
        /// cacheSlideSpeed holds the normal speed while ExitSpeed is in use.
        /// </summary>
        float cacheSlideSpeed;
        float currentStartVerticalBorder;
        float currentEndVerticalBorder;
        float verticalTime;

        //spawn blocks
        Transform currentBlock;

        /// <summary>
        /// worldMoveDistance is kept relative to WorldMoveOffset, and AddBlockHeight folds it back
        /// after each change.
        /// </summary>
        float worldMoveDistance;
        float currentBlockCreationDelay;

        /// <summary>
        /// True while MoveEnvironment runs; spawning waits on it.
        /// </summary>
        bool environmentMoving;
        /// <summary>
        /// Start and target positions of each environment child for the current shift, resized to
        /// the child count.
        /// </summary>
        List<Vector3> currentEnvironmentPosition = new List<Vector3>();
        List<Vector3> newEnvironmentPosition = new List<Vector3>();
        /// <summary>
        /// Pending world shifts, one per height change, summed by MoveEnvironment.
        /// </summary>
        Queue<float> environmentPositions = new Queue<float>();
        /// <summary>
        /// Objects that went below the horizon, despawned when a shift ends.
        /// </summary>
        Stack<Transform> objectToRemove = new Stack<Transform>();

        /// <summary>
        /// Sum of added minus removed block heights. It drives prefab choice, the skybox and the
        /// slide drift.
        /// </summary>
        internal float totalHeight;

        /// <summary>
        /// Magnitude of the running misalignment sum; its side is held in
        /// currentBlockOffsetDirection.
        /// </summary>
        internal float currentBlockOffset;
        internal Vector3 currentBlockOffsetDirection = Vector3.right;

        /// <summary>
        /// lowestBlock starts the nextBlock chain that MoveEnvironment trims from the bottom.
        /// </summary>
        internal Transform lowestBlock;
        internal Transform highestBlock;

        //colorful
        internal bool usePerfectIndicatorColor = true;
        internal bool useGoodIndicatorColor = true;
        internal List<Material> defaultMaterial;
        internal List<Material> instanceMaterial;

        //effects
        Vector3 ParticleFXOffset = new Vector3(0f, 0.5f, 0f);

        private GameManager gameManager;
        private PoolManager poolManager;
        private UIManager uiManager;

        public static BlockCrane instance;
        private int blockCount = 0;

        private void Awake()
        {
            instance = this;

            // Bobbing in swing mode is centred on this starting height.
            defaultCraneHeight = transform.position.y;
            // Kept because CalculateBobbleHeight overwrites BobbleSpeed with a random value every
            // cycle.
            defaultBobbleSpeed = BobbleSpeed;

            currentBlockCreationDelay = BlockCreationDelay;

            // These two rotations serve as direction tokens compared against currentSway; the
            // actual tilt target is drawn in CalculateSwayAngle.
            leftSway = Quaternion.Euler(new Vector3(0, 0, -SwayAvgAngle));
            rightSway = Quaternion.Euler(new Vector3(0, 0, SwayAvgAngle));

            currentSway = leftSway;
            currentMinSwayAngle = SwayMinAngleZ;
            currentMaxSwayAngle = SwayMaxAngleZ;
        }

        void Start()
        {
            gameManager = GameManager.instance;
            poolManager = PoolManager.instance;
            uiManager = UIManager.instance;

            // With an empty BlockList the crane stays idle, since Update returns early as well.
            if (BlockList.Count == 0)
            {
                return;
            }

            if (gameManager.Ground == null)
            {
                Debug.LogWarning("Ground object required");
            }
            else
            {
                highestBlock = gameManager.Ground;
                // With a ground present, the first block spawns without waiting: Update subtracts
                // deltaTime, so the delay is already below zero on the first frame.
                currentBlockCreationDelay = 0;
            }

            switch (gameManager.CraneMode)
            {
                case CraneMode.Swing:

                    CalculateBobbleHeight();
                    // Puts the swing in its start state, with firstDeploy set and both angle
                    // limits at SwayStartAngleZ.
                    AdjustSwayAngle(false);
                    CalculateSwayAngle();

                    break;
                case CraneMode.Slide:

                    // Counted as at the border so that a block may be created straight away when
                    // CreateBlockAtBorder is on.
                    reachedBorder = true;
                    currentSlideSpeed = StartSlideSpeed;

                    if (HeightStart >= 0)
                    {
                        // Equal borders make the vertical lerp in Slide hold this height until the
                        // first edge draws a real range.
                        currentStartVerticalBorder = currentEndVerticalBorder = transform.position.y;
                    }

                    break;
            }
        }

        public float Initialize()
        {
            // Sorting by ascending FromHeight lets CreateBlock step the index forward one prefab
            // at a time as the tower rises. It also fixes the order the material lists follow, so
            // their indices match Block.indexID.
            BlockList.Sort((x, y) => x.GetComponent<Block>().FromHeight.CompareTo(y.GetComponent<Block>().FromHeight));

            // Material copies are prepared only when at least one indicator colour is on and has a
            // positive tolerance.
            usePerfectIndicatorColor = PerfectIndicatorColor == Color.white ? false : true;
            useGoodIndicatorColor = GoodIndicatorColor == Color.white ? false : true;

            if ((PerfectOffsetTolerance > 0 && usePerfectIndicatorColor) ||
               (GoodOffsetTolerance > 0 && useGoodIndicatorColor))
            {
                defaultMaterial = new List<Material>();
                instanceMaterial = new List<Material>();

                for (int z = 0; z < BlockList.Count; z++)
                {
                    defaultMaterial.Add(BlockList[z].GetComponent<Renderer>().sharedMaterial);
                    instanceMaterial.Add(new Material(BlockList[z].GetComponent<Renderer>().sharedMaterial));
                }
            }

            // A throwaway instance of the lowest block supplies meshHeight and is destroyed at
            // once.
            Block tempBlock = Instantiate(BlockList[0]).GetComponent<Block>();
            float meshHeight = tempBlock.meshHeight;
            Destroy(tempBlock.gameObject);

            // Each world shift step now equals one block height, and worldMoveDistance starts one
            // step up; e.g. mesh height 1 gives an offset of 1 and a distance of 1.
            WorldMoveOffset = meshHeight;
            worldMoveDistance = WorldMoveOffset;

            return meshHeight;
        }

        void Update()
        {

            if (BlockList.Count == 0)
            {
                return;
            }

            switch (gameManager.CraneMode)
            {
                case CraneMode.Swing:

                    Sway();

                    break;
                case CraneMode.Slide:

                    Slide();

                    break;
            }

            if (Input.GetMouseButtonDown(0) && gameManager.gameActive && !gameManager.GetPointerOnUI() && currentBlock != null)
            {
                if (!blockFalling)
                {
                    // Both flags hold off the next spawn, and blockFalling also stops Slide from
                    // moving the crane.
                    blockFalling = true;
                    addingHeight = true;

                    // Unparenting from BlockSlot lets the block fall on its own instead of
                    // following the crane.
                    currentBlock.parent = null;

                    // The third argument is the sine of the swing progress: 0 at either end of a
                    // swing and 1 at its middle, e.g. currentTime 0.5 gives sin(π/2) = 1. In slide
                    // mode Sway never runs, so it stays 0. The last argument is -1 while heading
                    // left and 1 while heading right.
                    StartCoroutine(currentBlock.GetComponent<Block>().DropBlock(DropSpeed, DropAlignSpeed, Mathf.Sin(Mathf.PI * currentTime), currentSway == leftSway ? -1 : 1));

                    if (firstDeploy)
                    {
                        // The first drop widens the swing from the fixed start angle to the full
                        // min–max range.
                        AdjustSwayAngle(true);
                        firstDeploy = false;
                    }

                    currentBlock = null;

                    if (gameManager.CraneMode == CraneMode.Slide)
                    {
                        // The sum is stored first and then capped, e.g. 9.95 + 0.1 with a cap of
                        // 10 leaves 10.
                        currentSlideSpeed = Mathf.Min(MaxSlideSpeed, currentSlideSpeed += SpeedIncrementPerBlock);
                    }
                }
            }

            if (currentBlock == null && gameManager.gameActive)
            {
                // The countdown runs only while the crane is empty and the game is active.
                currentBlockCreationDelay -= Time.deltaTime;

                switch (gameManager.CraneMode)
                {
                    case CraneMode.Swing:

                        // A new block waits for the drop, any world shift and the height update to
                        // finish, and for the delay to go negative. The delay then restarts from
                        // BlockCreationDelay.
                        if (!blockFalling && !environmentMoving && !addingHeight && currentBlockCreationDelay < 0)
                        {
                            currentBlockCreationDelay = BlockCreationDelay;
                            CreateBlock();
                        }
                        break;
                    case CraneMode.Slide:

                        if (!blockFalling)
                        {
                            // With CreateBlockAtBorder on, the next block appears only after the
                            // crane has touched an edge since the last drop.
                            if (!CreateBlockAtBorder || reachedBorder)
                            {
                                if (!environmentMoving && !addingHeight && currentBlockCreationDelay < 0)
                                {
                                    currentBlockCreationDelay = BlockCreationDelay;

                                    CreateBlock();
                                }
                            }
                        }

                        break;
                }
            }

        }

        void CreateBlock()
        {

            // The override set by DropBlocks reuses the type of the last knocked-off block once.
            // Otherwise the index advances by at most one per spawn, when the next prefab's
            // FromHeight has been reached. E.g. FromHeights 0, 10 and 20 with totalHeight 25 move
            // from index 0 to 1 on this spawn and to 2 on the next.
            if (overrideBlockIndex != -1)
            {
                currentBlockIndex = overrideBlockIndex;
                overrideBlockIndex = -1;

            }
            else if (currentBlockIndex + 1 < BlockList.Count && BlockList[currentBlockIndex + 1].GetComponent<Block>().FromHeight <= totalHeight)
            {
                currentBlockIndex += 1;
            }

            Transform blockPrefab = BlockList[currentBlockIndex];
            // The pooled copy is parented to BlockSlot so it rides with the crane's swing or
            // slide.
            currentBlock = poolManager.Spawn(blockPrefab, BlockSlot.position, BlockSlot.rotation, BlockSlot);

            gameManager.PlayParticleFX(gameManager.BlockSpawned, BlockSlot, BlockSlot.position + ParticleFXOffset, default);

            Block block = currentBlock.GetComponent<Block>();
            // IndexOf gives the first matching entry, which the material lists and
            // overrideBlockIndex use as the block's type.
            block.indexID = BlockList.IndexOf(blockPrefab);

            currentBlock.Translate(Vector3.down * block.meshHeight / 2);
            // The running counter keeps each spawned name distinct.
            currentBlock.name = blockPrefab.name + " " + blockCount;
            blockCount++;
        }

        /// <summary>
        /// Takes negative heights when DropBlocks removes blocks. Each change past the first block
        /// height queues a world shift equal to that change. With offset 1 and distance 1, adding a
        /// block at total 2 queues 2 - 1 = 1 and brings the distance back to 1. Removing one at
        /// total 1 queues 0 - 1 = -1, which moves the world up.
        /// </summary>
        public void AddBlockHeight(float blockHeight, Transform newBlock)
        {
            totalHeight += blockHeight;

            if (gameManager.Skybox != null)
            {
                gameManager.SetSkyboxIndex(totalHeight);
            }
            
            if (((totalHeight > WorldMoveOffset) && (blockHeight > 0)) || (totalHeight > (WorldMoveOffset - 1) && blockHeight < 0))
            {
                worldMoveDistance += blockHeight;
                environmentPositions.Enqueue(worldMoveDistance - WorldMoveOffset);

                // Folds the running distance back to one step, so the next entry again measures
                // only the latest change; a distance equal to the offset is left as it is.
                if (worldMoveDistance > WorldMoveOffset)
                {
                    worldMoveDistance -= WorldMoveOffset;
                }
                else if(worldMoveDistance < WorldMoveOffset)
                {
                    worldMoveDistance += WorldMoveOffset;
                }

                // A shift that is already running picks up the new entry in its outer loop, so
                // only one coroutine moves the world at a time.
                if (!environmentMoving)
                {
                    StartCoroutine(MoveEnvironment());
                }
            }

            // For removals this is the block below the one taken off.
            highestBlock = newBlock;
        }

        IEnumerator MoveEnvironment()
        {
            environmentMoving = true;
            // Waiting one frame lets every height change made this frame land in the queue, so
            // they move as one batch.
            yield return null;

            while (environmentPositions.Count > 0)
            {
                int totalChildObject = gameManager.Environment.childCount;
                // The two position caches are grown with zeros or trimmed together so their length
                // matches the current number of environment children.
                if (currentEnvironmentPosition.Count < totalChildObject && newEnvironmentPosition.Count < totalChildObject)
                {
                    while (!(currentEnvironmentPosition.Count == totalChildObject || newEnvironmentPosition.Count == totalChildObject))
                    {
                        currentEnvironmentPosition.Add(Vector3.zero);
                        newEnvironmentPosition.Add(Vector3.zero);
                    }
                }
                else if (currentEnvironmentPosition.Count > totalChildObject && newEnvironmentPosition.Count > totalChildObject)
                {
                    while (!(currentEnvironmentPosition.Count == totalChildObject || newEnvironmentPosition.Count == totalChildObject))
                    {
                        currentEnvironmentPosition.RemoveAt(currentEnvironmentPosition.Count - 1);
                        newEnvironmentPosition.RemoveAt(newEnvironmentPosition.Count - 1);
                    }
                }

                int totalBlocks = environmentPositions.Count;
                float moveAmount = 0;

                // All queued shifts are summed; e.g. entries 1, 1 and -1 give a net move of 1
                // spread over three block steps.
                while (environmentPositions.Count > 0)
                {
                    moveAmount += environmentPositions.Dequeue();
                }

                for (int z = 0; z < totalChildObject; z++)
                {
                    currentEnvironmentPosition[z] = gameManager.Environment.GetChild(z).position;

                    Vector3 tempNewPosition = currentEnvironmentPosition[z];
                    tempNewPosition.y -= moveAmount;

                    newEnvironmentPosition[z] = tempNewPosition;
                }

                float time = 0;
                while (time <= 1 && totalBlocks > 0)
                {
                    // Speed is divided by the batch size, so a shift takes totalBlocks /
                    // WorldMoveSpeed seconds. With speed 2, one block takes 0.5 s and three take
                    // 1.5 s.
                    time += (Time.deltaTime * WorldMoveSpeed) / (totalBlocks);

                    Transform currentObject;

                    for (int z = 0; z < gameManager.Environment.childCount; z++)
                    {
                        currentObject = gameManager.Environment.GetChild(z);
                        currentObject.position = Vector3.Lerp(currentEnvironmentPosition[z], newEnvironmentPosition[z], time);

                        // Environment children below RemoveHorizon are queued for despawn unless
                        // their single-layer mask equals BlockLayer. Blocks are removed through
                        // the lowestBlock chain further down.
                        if (currentObject.position.y < gameManager.RemoveHorizon && (1 << currentObject.gameObject.layer) != gameManager.BlockLayer)
                        {
                            objectToRemove.Push(currentObject);
                        }
                    }

                    for(int z = 0; z < gameManager.Background.childCount; z++)
                    {
                        Vector3 tempNewPosition = gameManager.Background.GetChild(z).position;
                        currentObject = gameManager.Background.GetChild(z);

                        // The background is stepped at the same rate as time rather than lerped.
                        // Each batch therefore moves it about one unit, down for a positive net
                        // move and up otherwise, whatever the block heights.
                        if (moveAmount > 0)
                        {
                            tempNewPosition.y -= (Time.deltaTime * WorldMoveSpeed) / (totalBlocks);
                        }
                        else
                        {
                            tempNewPosition.y += (Time.deltaTime * WorldMoveSpeed) / (totalBlocks);
                        }

                        currentObject.position = tempNewPosition;

                        if (currentObject.position.y < gameManager.RemoveHorizon)
                        {
                            objectToRemove.Push(currentObject);
                        }
                    }

                    yield return null;
                }

            }

            // After the shift, blocks at the bottom of the tower are despawned while they sit
            // below the horizon, following nextBlock upward. The first block still visible loses
            // its link to the despawned block below, unless that link is the ground.
            while (lowestBlock != null)
            {
                Block block = lowestBlock.GetComponent<Block>();
                if (lowestBlock.position.y < gameManager.RemoveHorizon)
                {
                    block.Despawn();
                    lowestBlock = block.nextBlock;
                }
                else
                {
                    if (block.previousBlock != gameManager.Ground)
                    {
                        block.previousBlock = null;
                    }

                    break;
                }
            }

            // Queued objects are despawned only now, after all movement, which returns them to the
            // pool under its transform.
            while (objectToRemove.Count > 0)
            {
                poolManager.Despawn(objectToRemove.Pop());
            }

            // Clearing the flag lets Update spawn again and lets AddBlockHeight start a new shift.
            environmentMoving = false;
        }

        void Slide()
        {
            // When a drop begins at a border, the border flag is cleared so the next block waits
            // for another edge. A positive ExitSpeed replaces the slide speed for the trip there,
            // and the normal speed is saved.
            if (blockFalling && reachedBorder)
            {
                reachedBorder = false;

                if (ExitSpeed > 0)
                {
                    cacheSlideSpeed = currentSlideSpeed;
                    currentSlideSpeed = ExitSpeed;
                }
            }
            
            // The crane stands still while a block falls or the game is inactive.
            if(blockFalling || !gameManager.gameActive)
                return;
            

            Vector3 currentPosition = transform.position;

            // Until the first drop, the crane waits centred at x = 0 and counts as at a border, so
            // a block can spawn.
            if (firstDeploy)
            {
                currentPosition.x = 0;
                reachedBorder = true;
                transform.position = currentPosition;
                currentSlideSpeed = StartSlideSpeed;
                return;
            }

            float moveDirection = (currentSway == leftSway ? -Time.deltaTime : Time.deltaTime) * currentSlideSpeed;
            currentPosition.x += moveDirection;
            currentPosition.x = Mathf.Clamp(currentPosition.x, -EdgeBorder, EdgeBorder);

            if(HeightStart >= 0 && HeightStart <= totalHeight)
            {
                // verticalTime counts the distance travelled, so one full crossing of 2 ×
                // EdgeBorder covers the whole vertical range. With EdgeBorder 8, moving 8 units
                // puts y halfway between the two borders.
                verticalTime += Mathf.Abs(moveDirection);
                currentPosition.y = Mathf.Lerp(currentStartVerticalBorder, currentEndVerticalBorder, verticalTime / (EdgeBorder * 2));
            }

            transform.position = currentPosition;

            // At an edge the direction flips, the saved speed returns after an exit trip, and a
            // new vertical range starts from its beginning.
            if (Mathf.Abs(currentPosition.x) >= EdgeBorder)
            {
                reachedBorder = true;
                currentSway = (currentSway == leftSway ? rightSway : leftSway);

                if (ExitSpeed > 0)
                {
                    currentSlideSpeed = cacheSlideSpeed;
                }

                if (HeightStart >= 0 && HeightStart <= totalHeight)
                {
                    CalculateVerticalHeight();
                    verticalTime = 0;
                }

                // Runs after the ExitSpeed restore, so the increase per edge applies to the saved
                // speed, which then keeps it for the next edge.
                cacheSlideSpeed = currentSlideSpeed = Mathf.Min(MaxSlideSpeed, currentSlideSpeed += SpeedIncrementPerBorder);
            }
        }

        /// <summary>
        /// Picks an absolute start height in [MinBottomBorder, MaxTopBorder]. With even odds, the
        /// end lies between it and the top or between it and the bottom. E.g. borders 8 and 12 with
        /// a start of 10 give an end in 10–12 or in 8–10.
        /// </summary>
        void CalculateVerticalHeight()
        {
            currentStartVerticalBorder = Random.Range(MinBottomBorder, MaxTopBorder);
            if (Random.value > 0.5f)
            {
                currentEndVerticalBorder = Random.Range(currentStartVerticalBorder, MaxTopBorder);
            }
            else
            {
                currentEndVerticalBorder = Random.Range(currentStartVerticalBorder, MinBottomBorder);
            }
        }

        void Sway()
        {
            // currentTime runs from 0 to 1 at SwaySpeed per second, so SwaySpeed 0.5 gives a
            // two-second swing. The smoothstep 3t² − 2t³ starts and ends each swing slowly.
            if (currentTime <= 1)
            {
                currentTime += Time.deltaTime * SwaySpeed;

                float easedTime = currentTime;
                easedTime = easedTime * easedTime * (3f - 2f * easedTime);

                transform.rotation = Quaternion.Lerp(startSway, endSway, easedTime);
            }
            else
            {
                // Past 1, the swing restarts toward the other side with a freshly drawn target.
                currentTime = 0;
                currentSway = (currentSway == leftSway ? rightSway : leftSway);
                CalculateSwayAngle();
            }

            // Bobbing runs on its own clock, so its period is independent of the swing.
            if (heightTime <= 1)
            {
                heightTime += Time.deltaTime * BobbleSpeed;

                float easedTime = heightTime;
                easedTime = easedTime * easedTime * (3f - 2f * easedTime);

                transform.position = Vector3.Lerp(startHeight, endHeight, easedTime);
            }
            else
            {
                heightTime = 0;
                CalculateBobbleHeight();
            }
        }

        /// <summary>
        /// true switches to the full random range after the first drop. false returns the swing to
        /// its start state: both limits at SwayStartAngleZ, the next drop marked as the first, and
        /// lowestBlock cleared, as DropBlocks does once the tower is gone. Either way the swing
        /// restarts from the current rotation.
        /// </summary>
        public void AdjustSwayAngle(bool useMaxAngle)
        {
            if (useMaxAngle)
            {
                currentMinSwayAngle = SwayMinAngleZ;
                currentMaxSwayAngle = SwayMaxAngleZ;
            }
            else
            {
                firstDeploy = true;
                lowestBlock = null;
                currentMinSwayAngle = SwayStartAngleZ;
                currentMaxSwayAngle = SwayStartAngleZ;
            }

            currentTime = 0;
            CalculateSwayAngle();
        }

        /// <summary>
        /// Draws the next target tilt: z between the current limits, negative when heading left,
        /// plus small random x and y tilts. The start is the current rotation, so a new target
        /// never makes the crane jump.
        /// </summary>
        void CalculateSwayAngle()
        {
            Vector3 tempRotation = endSway.eulerAngles;
            tempRotation.z = (currentSway == leftSway ? Random.Range(-currentMinSwayAngle, -currentMaxSwayAngle) : Random.Range(currentMinSwayAngle, currentMaxSwayAngle));
            tempRotation.x = Random.Range(-SwayAngleXOffset, SwayAngleXOffset);
            tempRotation.y = Random.Range(-SwayAngleYOffset, SwayAngleYOffset);
            endSway = Quaternion.Euler(tempRotation);
            startSway = transform.rotation;
        }

        /// <summary>
        /// Alternates the bob between a random point above defaultCraneHeight and one below it.
        /// Both vectors start as zero and so are equal, which makes the first bob go up. E.g.
        /// height 10 with distances 0.2–0.5 gives a top of 10.2–10.5 and a bottom of 9.5–9.8.
        /// </summary>
        void CalculateBobbleHeight()
        {
            startHeight = transform.position;

            if (endHeight == bottomHeight)
            {
                topHeight.y = defaultCraneHeight + Random.Range(BobbleDistanceMin, BobbleDistanceMax);
                endHeight = topHeight;
            }
            else
            {
                bottomHeight.y = defaultCraneHeight - Random.Range(BobbleDistanceMin, BobbleDistanceMax);
                endHeight = bottomHeight;
            }

            // Drawn around the inspector's speed, within ±BobbleSpeedOffset, each cycle.
            BobbleSpeed = Random.Range(defaultBobbleSpeed - BobbleSpeedOffset, defaultBobbleSpeed + BobbleSpeedOffset);
        }

        /// <summary>
        /// Rebuilds the running offset from scratch over the top MisallignmentAverageBlocks -
        /// offset blocks, walking previousBlock links down and stopping at the ground or a cut
        /// link. The first call resets the sum. No placed block is passed, so the threshold is
        /// checked but never acted on; e.g. 4 blocks with offset 0 sum at most four blocks.
        /// </summary>
        public void RecalculateAvgBlockOffset(int offset = 0)
        {
            Block block = highestBlock.GetComponent<Block>();
            // Returns when the top object carries no Block.
            if (block == null)
            {
                return;
            }

            for (int z = 0; z < MisallignmentAverageBlocks - offset; z++)
            {
                if (z == 0)
                {
                    CalculateAvgBlockOffset(block.direction, block.misallignmentPercent, null, false, true);
                }
                else
                {
                    CalculateAvgBlockOffset(block.direction, block.misallignmentPercent, null);
                }
                
                if(block.previousBlock == gameManager.Ground || block.previousBlock == null)
                {
                    break;
                }

                block = block.previousBlock.GetComponent<Block>();
            }
        }

        /// <summary>
        /// Keeps a signed sum of misalignment as a magnitude plus a left or right direction. A
        /// block in the same direction adds; one in the other direction subtracts, and a negative
        /// result turns the direction around, so 30 right then 50 left gives 20 left. Returns false
        /// once the sum reaches DropMisallignmentAverage, and only with a placed block does that
        /// start DropBlocks.
        /// </summary>
        public bool CalculateAvgBlockOffset(Vector3 direction, float percent, Block placedBlock, bool inverse = false, bool reset = false)
        {
            if (reset)
            {
                currentBlockOffset = 0;
            }

            if (!inverse)
            {
                if (direction == currentBlockOffsetDirection)
                {
                    currentBlockOffset += percent;
                }
                else
                {
                    float tempCurrentBlockOffset = currentBlockOffset - percent;
                    if(tempCurrentBlockOffset < 0)
                    {
                        currentBlockOffsetDirection = direction;
                    }

                    currentBlockOffset = Mathf.Abs(tempCurrentBlockOffset);
                }

                if (currentBlockOffset >= DropMisallignmentAverage)
                {
                    if (placedBlock != null)
                    {
                        StartCoroutine(DropBlocks(currentBlockOffset, placedBlock));

                        gameManager.MisplacedBlock(highestBlock);
                    }
                    
                    return false;
                }
            }
            else
            {
                // The inverse branch takes one block's share back out. The same direction
                // subtracts, flipping to the opposite side if the result goes negative, and the
                // other direction adds. This branch never reports the threshold.
                if (direction == currentBlockOffsetDirection)
                {
                    float tempCurrentBlockOffset = (currentBlockOffset - percent);

                    if(tempCurrentBlockOffset < 0)
                    {
                        currentBlockOffsetDirection = (direction == Vector3.left ? Vector3.right : Vector3.left);
                    }

                    currentBlockOffset = Mathf.Abs(tempCurrentBlockOffset);
                }
                else
                {
                    currentBlockOffset += percent;
                }
            }

            return true;
        }

        public IEnumerator DropBlocks(float misallignmentPercent, Block placedBlock)
        {
            if (placedBlock == null)
            {
                yield break;
            }

            // These flags hold off spawning and crane sliding until the collapse is done.
            blockFalling = true;
            blockFallingMulti = true;
            // The excess over MaxMisallignmentPercent pays for extra removals, e.g. 80 with a
            // maximum of 50 leaves 30.
            float extraMisallignment = misallignmentPercent - MaxMisallignmentPercent;

            yield return null;

            Queue<Block> affectedBlocks = new Queue<Block>();
            affectedBlocks.Enqueue(placedBlock);

            // Each pass removes the top block. AddBlockHeight with a negative height moves
            // highestBlock to the block below and queues the world to move back, and the block's
            // points come off the score.
            while (highestBlock != gameManager.Ground)
            {
                Block highestB = highestBlock.GetComponent<Block>();
                affectedBlocks.Enqueue(highestB);
                AddBlockHeight(-highestB.meshHeight, highestB.previousBlock);

                gameManager.currentScore -= highestB.Points;
                uiManager.SetScore(string.Format("{0:0}", gameManager.currentScore));

                // Reaching the ground ends the loop through its condition.
                if (highestB.previousBlock == gameManager.Ground)
                {
                    highestBlock = gameManager.Ground;
                }
                else
                {
                    // While excess is left, the next block also goes if its own misalignment plus
                    // DropPerMisallignmentPercent tops the maximum, at a cost of one step of
                    // excess. With 30 excess, steps of 20 and a maximum of 50, a block at 40 (60)
                    // goes and leaves 10, then a block at 10 (30) stays.
                    if (extraMisallignment > 0)
                    {
                        float futureMisallignment = highestB.previousBlock.GetComponent<Block>().misallignmentPercent + DropPerMisallignmentPercent;
                        if (futureMisallignment > MaxMisallignmentPercent)
                        {
                            extraMisallignment -= DropPerMisallignmentPercent;
                            continue;
                        }
                    }

                    break;
                }
            }

            while (affectedBlocks.Count > 0)
            {
                Block block = affectedBlocks.Dequeue();

                StartCoroutine(block.AutoDestroy());

                Rigidbody rigidbody = block.GetComponent<Rigidbody>();

                if (rigidbody == null)
                {
                    rigidbody = block.gameObject.AddComponent<Rigidbody>();
                }

                Collider collider = block.GetComponent<Collider>();

                if (collider == null)
                {
                    collider = block.gameObject.AddComponent<BoxCollider>();
                }

                // The collider becomes solid so the knocked-off block collides with the scene.
                collider.isTrigger = false;

                if (rigidbody != null && DropExplosionImpact > 0)
                {
                    // The explosion centre sits opposite the block's direction, pushing the block
                    // along that direction; a zero direction picks a side at random. The force is
                    // 0.8–1.25 times DropExplosionImpact and the spin 0.5–2 times
                    // DropRotationImpact, with opposite signs for right and left.
                    Vector3 explosionPos = block.direction;

                    if (explosionPos == Vector3.zero)
                    {
                        explosionPos.x = Random.Range(0, 2) == 0 ? -1 : 1;
                    }

                    rigidbody.AddExplosionForce(Random.Range(DropExplosionImpact / 1.25f, DropExplosionImpact * 1.25f), block.transform.position - explosionPos, 0);
                    rigidbody.AddTorque(new Vector3(0, 0, (explosionPos == Vector3.right ? -1 : 1)) * Random.Range(DropRotationImpact / 2, DropRotationImpact * 2));
                }

                // A block above the ground has its share taken out of the running offset. A block
                // resting on the ground means the tower is gone, so the swing returns to its start
                // state.
                if (block.previousBlock != gameManager.Ground)
                {
                    CalculateAvgBlockOffset(block.direction, block.misallignmentPercent, null, true, false);
                }
                else
                {
                    AdjustSwayAngle(false);
                }

                // Each block overwrites the override, so the next spawn takes the type of the last
                // block dequeued.
                overrideBlockIndex = block.indexID;
            }
            

            blockFalling = false;
            blockFallingMulti = false;

            // The offset is rebuilt from the new top before the game manager is told of the
            // removal.
            RecalculateAvgBlockOffset();
            gameManager.RemoveBlock();
        }
    }
}
