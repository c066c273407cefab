/*
 * Moves one ball along the path points of board tiles, one tile at a time. Init places the ball on
 * its start tile and sets up the counter badge for the board's play mode. StartRoll prepares the
 * current tile's path and sets a speed. DORollTheBall then advances the ball each frame and, when
 * a tile's path ends, either finishes on the destination, steps into the connected tile through
 * PlzTileStep, or blocks. Only the ROLL state moves the ball. The current speed and the rolling
 * sound id are static, so all balls share one speed and one tracked sound.
 */
using UnityEngine;


public class RollBall : MonoBehaviour { 
    /// <summary>
    /// Speeds are in tile path units per second and are scaled to local position by
    /// RollTile.PixelSizeF. PlaySound compares the current speed exactly against the first three,
    /// so any other speed plays no rolling sound.
    /// </summary>
    public const float SPEED_DEFAULT = 0.3f;
    public const float SPEED_FASTER = 3f;
    public const float SPEED_COMPLETE = 5f;
    public const float SPEED_EXTREME = 50f;

	/// <summary>
	/// Set once the destination is reached. Together with IsDead it makes DORollTheBall do nothing
	/// until Init clears both.
	/// </summary>
	internal bool IsCompleteState = false;
    internal bool IsDead = false;
	
	internal RollBoard mBoard;
	internal RollTile mTile;
	internal STATE mState = STATE.IDLE;
    internal RollTile mHitTile = null;

	internal RollDirInt mDir = RollDirInt.NONE;
	/// <summary>
	/// Tile coordinates at which OnTargetingRollDone fires. They stay set after the callback runs
	/// but only matter while a callback is pending.
	/// </summary>
	internal int mTargetX = -1;
	internal int mTargetY = -1;
	
    internal UILabel mCountHP;
    internal NGUILazyTexture mPivotSpr;
	/// <summary>
	/// Value shown in the counter badge: 0 in LONGSTOP, and copied from the start tile in RUNOFF.
	/// </summary>
	internal int mHealth = 0;
	
	internal NGUILazyTexture mBallSpr;
	
	internal float mTileTargetSpeed = 0;
	internal float mTargetSpeed = 0;
	/// <summary>
	/// Static, so every ball shares it. An immediate SetTargetSpeed on any ball overwrites it for
	/// all, and each rolling ball's DORollTheBall eases it toward that ball's own target.
	/// </summary>
	public static float mCurrentSpeed = 0;
	
	/// <summary>
	/// Shared handle of the looping rolling sound, so only the most recently started one is tracked
	/// for stopping.
	/// </summary>
	static uint mIdSoundRolling = 0;
	
	internal Transform mTrans;
	
	internal int mBallIdx;
	
	public enum STATE
	{
		IDLE = 0,
		ROLL,
		READY,
		STILL
	}
	
	/// <summary>
	/// Per-tile path cache filled by PlzTileStep. mPathArr holds the tile's points in tile units.
	/// mPathDir and mPathLength hold the unit direction and length of each segment between
	/// consecutive points, so they have one entry fewer. mPathIndex is the current segment and
	/// mPathProgress the distance covered in it.
	/// </summary>
	private Vector3[] mPathArr;
	private Vector3[] mPathDir;
	private float[] mPathLength;
	private float mPathProgress;
	private int mPathIndex = -1;
	
	/// <summary>
	/// Count of tile boundaries crossed since StartRoll last started from a non-rolling state;
	/// DORollTheBall acts on the value 1.
	/// </summary>
	private int mBallOverTile;
	
	internal UISpriteAnimation mPlayAnimation;
	private TweenScale mTweenCounter;
	
	/// <summary>
	/// Offsets in tile units, indexed by (int) direction. They serve as the start offset of ball
	/// index 1 and, once normalized, as the ball's facing at Init.
	/// </summary>
	internal static Vector2[] BallStartPos = new Vector2[] {
		new Vector2(-0.15f, 0),
		new Vector2(0, 0.15f),
		new Vector2(0.15f, 0),
		new Vector2(0, -0.15f)
    };
    /// <summary>
    /// Set by StartRoll and run once when PlzTileStep enters the tile at mTargetX, mTargetY.
    /// </summary>
    private System.Action OnTargetingRollDone;
	/// <summary>
	/// Caches the ball sprite, spark animation and counter badge by child name. Each stays null if
	/// its child is not found.
	/// </summary>
	private void Awake()
	{
        GameObject goBall = M5UIPrefs.GO_FindCall_X(gameObject, "Tile2");
        if (goBall != null)
        {
            mBallSpr = goBall.X_GetComponent<NGUILazyTexture>();
        }

        GameObject goAni = M5UIPrefs.GO_FindCall_X(gameObject, "FX00");
        if (goAni != null)
        {
            mPlayAnimation = goAni.X_GetComponent<UISpriteAnimation>();
        }

        GameObject pivot = M5UIPrefs.GO_FindCall_X(gameObject, "Countlife");
        if (pivot != null)
        {
            mPivotSpr = pivot.X_GetComponent<NGUILazyTexture>();
            mCountHP = M5UIPrefs.FindCall_label(pivot, "TEXT");
            mCountHP.text = string.Empty;
        }
    }
	/// <summary>
	/// Resets the ball onto tile t using the tile's own direction. The IDLE state makes the next
	/// StartRoll rebuild the path.
	/// </summary>
	public void Init(RollBoard board, RollTile t, int ballIdx)
	{
		mState = STATE.IDLE;
		mBoard = board;
		mTile = t;
		mHitTile = null;
		mDir = t.mDirInt;
		mBallIdx = ballIdx;
		mTrans = transform;

        IsCompleteState = false;
        IsDead = false;
		
        // A higher ball index draws lower: ball 0 sits at depth 7 and ball 1 at 6. The badges use
        // 10/11 for ball 0 and 8/9 for ball 1, keeping each badge above its ball.
        mBallSpr.depth = 7 - ballIdx;
		
        mBallSpr.alpha = 1;
		
        if (board.mPathPlay == RollPathPlay.LONGSTOP)
        {
            mHealth = 0; 
            mPivotSpr.fileUri = "png/block-atk";
            mPivotSpr.gameObject.SetActive(true);
            mPivotSpr.depth = 10 - mBallIdx * 2;
            mCountHP.text = mHealth.X_IntToString();
            mCountHP.depth = 11 - mBallIdx * 2;
        }
        else if (board.mPathPlay == RollPathPlay.RUNOFF)
        {
            mHealth = t.mHealth;
            mPivotSpr.fileUri = "png/block-runoff";
            mPivotSpr.depth = 10 - mBallIdx * 2;
            // In RUNOFF the badge shows only while the start tile has health. LONGSTOP always
            // shows it, starting at 0.
            mPivotSpr.gameObject.SetActive(t.mHealth > 0);
            mCountHP.text = mHealth.X_IntToString();
            mCountHP.depth = 11 - mBallIdx * 2;
        }
        else
        {
            mHealth = 0;
            mPivotSpr.gameObject.SetActive(false);
        }

		Vector3[] arr = mTile.GetPathArray(mDir);
		
		mTrans.parent = mTile.transform;
		// Turns the ball's local down axis toward the start offset for its direction. For the
		// entry (0, 0.15), down is turned to point straight up.
		Vector3 startDirVec = BallStartPos[(int)mDir];
		startDirVec.Normalize();
		Quaternion qt = Quaternion.FromToRotation(Vector3.down, startDirVec);
		mTrans.localRotation = qt;
		
		Vector3 offset = Vector2.zero;
		
		// Only ball 1 is shifted, by 0.15 tile units from the first path point; ball 0 sits on the
		// point itself.
		if(mBallIdx == 1)
			offset = BallStartPos[(int)mDir];
		
		Vector2 pos = (offset + arr[0]) * RollTile.PixelSizeF;		
		mTrans.localPosition = new Vector3(pos.x, pos.y);

        mPlayAnimation.ResetToBeginning();
    }
	
	
	/// <summary>
	/// Enters tile t from fromDir. It rebuilds the segment cache for that direction, places the
	/// ball at the first point and faces it along the first segment. For points (0,0), (0,0.5),
	/// (0.5,0.5) it stores two segments of length 0.5, pointing up and then right.
	/// </summary>
	public void PlzTileStep(RollTile t, RollDirInt fromDir)
	{
		mTile = t;
		mDir = fromDir;
		mHitTile = null;

		mPathArr = mTile.GetPathArray(mDir);
		mPathDir = new Vector3[mPathArr.Length - 1];
		mPathLength = new float[mPathArr.Length - 1];
		for(int i=0; i<mPathDir.Length; i++)
		{
			Vector3 dirVec = mPathArr[i + 1] - mPathArr[i];
			
			mPathLength[i] = dirVec.magnitude;
			dirVec.Normalize();
			
			mPathDir[i] = dirVec;
		}
		
		Vector3 pos = Vector3.zero;
		// On the home tile, ball 1 starts at its offset and its first segment is shortened by the
		// offset length. A 0.5 segment becomes 0.35, so the ball covers 0.15 less before switching
		// segments.
		if(mTile.IsHome && mBallIdx == 1)
		{
			Vector3 ofs = BallStartPos[(int)mDir];
			int count = mPathLength.Length;

			if(count > 0)
			{
				float old = mPathLength[0];
				mPathLength[0] = old - ofs.magnitude;
			}
			
			pos = (ofs + mPathArr[0]) * RollTile.PixelSizeF;
			pos.z = 0;
		}
		else
		{
			pos = mPathArr[0] * RollTile.PixelSizeF;
			pos.z = 0;
		}
		transform.parent = mTile.transform;
		transform.localPosition = pos;
		
		// A path with one point has no segments, so the ball gets an unrotated world orientation
		// instead.
		if(mPathDir.Length > 0)
		{
			Vector3 v3dir = mPathDir[0];
			
			Quaternion rotation = Quaternion.FromToRotation(Vector3.down, v3dir);
			
			transform.localRotation = rotation;
		}
		else
		{
			transform.rotation = Quaternion.identity;
		}
		
		mPathIndex = 0;
		mPathProgress = 0;
		
		// If the entered tile is the StartRoll target, the pending callback runs once and is
		// cleared. The ball then drops to IDLE, so the next DORollTheBall does nothing.
		bool IsShootTile = (mTargetX == mTile.x && mTargetY == mTile.y);
		if(OnTargetingRollDone != null && IsShootTile)
		{			
			OnTargetingRollDone();
			OnTargetingRollDone = null;

            StopRoll();
        }
	}

	/// <summary>
	/// Resumes movement without rebuilding the path, unlike StartRoll, so the ball keeps its
	/// current segment and progress.
	/// </summary>
	public void ContinueRoll()
	{
		mState = STATE.ROLL;
	}

    public void ReadyToRoll() {
        mState = STATE.READY;
    }

    public void BlockToRoll() {
        mState = STATE.STILL;
    }

    public void StopRoll()
	{
        mState = STATE.IDLE;
    }

    public bool GetStateIsRoll {
        get {
            return mState == STATE.ROLL;
        }
    }

    public bool GetStateIsIdle {
        get {
            return mState == STATE.IDLE;
        }
    }

    public bool GetStateIsReady {
        get {
            return mState == STATE.READY;
        }
    }

    public bool GetStateIsStill {
        get {
            return mState == STATE.STILL;
        }
    }

    /// <summary>
    /// True in every state except IDLE.
    /// </summary>
    public bool GetStateIsPathing {
        get {
            bool IsPathing = mState == STATE.ROLL
                || mState == STATE.READY
                || mState == STATE.STILL;
            return IsPathing;
        }
    }

	/// <summary>
	/// Sets the speed and puts the ball in ROLL. A non-null callback is stored with the target (sx,
	/// sy); a null one keeps any earlier pending callback. If the ball was not rolling (IDLE, READY
	/// or STILL), the current tile's path restarts from its first point and the crossing count
	/// resets.
	/// </summary>
	public void StartRoll(float speed, bool immediate=true, int sx=-1, int sy=-1, System.Action callback=null)
	{
		// callback
		if(callback != null)
		{
			mTargetX = sx;
			mTargetY = sy;
			
			OnTargetingRollDone = null;
			OnTargetingRollDone = callback;
            
		}
		
		if(mState != STATE.ROLL)
		{
			mBallOverTile = 0;
			PlzTileStep(mTile, mDir);
		}
		SetTargetSpeed(speed, immediate);

        mState = STATE.ROLL;
    }
	
	/// <summary>
	/// Starts the looping sound for the shared speed, passing 1 or 1.5 as the third argument. Any
	/// other speed, including values partway through easing, starts nothing and leaves the old id
	/// in place.
	/// </summary>
	static void PlaySound() {
        if (mCurrentSpeed == SPEED_DEFAULT)
        {
            mIdSoundRolling = AudioSourceMgr.PlaySound(RollSound.ROLLING, true, 1f);
        }
        else if (mCurrentSpeed == SPEED_FASTER)
        {
            mIdSoundRolling = AudioSourceMgr.PlaySound(RollSound.ROLLING, true, 1.5f);
        }
        else if (mCurrentSpeed == SPEED_COMPLETE)
        {
            mIdSoundRolling = AudioSourceMgr.PlaySound(RollSound.ROLLING, true, 1.5f);
        }

    }
	
	public static void StopSoundExternal()
	{
        AudioSourceMgr.StopSound(mIdSoundRolling);
	}
	
	public static void PlaySoundExternal()
	{		
		StopSoundExternal();
		
		PlaySound();
	}
	
	/// <summary>
	/// For a positive speed on a live ball, the sound first restarts at the current shared speed.
	/// With immediate, both speeds jump to spd and the sound restarts at the new value; speed 0 or
	/// a dead ball leaves it stopped. Without immediate, only the target changes and DORollTheBall
	/// eases toward it.
	/// </summary>
	public void SetTargetSpeed(float spd, bool immediate)
	{
        if (spd > 0 && !IsDead)
        {
            PlaySoundExternal();
        }
		if(immediate) {
            mTargetSpeed = spd;
            mCurrentSpeed = spd;

			StopSoundExternal();

            if (spd > 0 && !IsDead) {
                PlaySound();
            }
        }
        else {
            mTargetSpeed = spd;
        }
    }
	
	/// <summary>
	/// Advances the ball by one frame. It returns early unless the ball is rolling, not complete
	/// and not dead.
	/// </summary>
	public void DORollTheBall()
	{
		if(mState != STATE.ROLL)
			return;

		if (IsCompleteState)
			return;
        if (IsDead)return;
        // On a tile's first visit it records the tile in RollRoadWay, switches its road sprite and
        // counts it on the board. The walking and combat text events fire only once the count
        // exceeds the board's initial count.
        if (mTile.mVisited == false) {
            RollRoadWay.AddWalkOver(mTile.x, mTile.y);
            mTile.mVisited = true;
            mTile.ToggleRoadWaySprite();
            int wc = ++mBoard.mWalkingCount;

            if (wc > mBoard.mInitWalkingCount) {
                M5UI2DParent.CallOnEvent("BLOCKFUN_WALKING", new object[] {
                    wc
                });
                M5UI2DParent.CallOnEvent("BLOCKFUN_COMBAT_TEXT", new object[] { gameObject, 1 });
                
            }
        }
        // speed changing
        if (mCurrentSpeed != mTargetSpeed)
        {
            // Eases the shared speed by at most SPEED_DEFAULT per second without overshooting.
            // Going from 0.3 toward 3 with deltaTime 0.02 adds 0.006 per frame, and a smaller
            // remaining gap lands exactly on the target.
            float moving = Mathf.Sign(mTargetSpeed - mCurrentSpeed) * Mathf.Min(SPEED_DEFAULT * Time.deltaTime, Mathf.Abs(mTargetSpeed - mCurrentSpeed));
            mCurrentSpeed += moving;
        }

        float distance = Time.deltaTime * mCurrentSpeed;
		
		Vector3 lp = mTrans.localPosition;
		bool isToFinalPos = false;
		// No segments remain, so the ball skips movement and goes straight to the end-of-tile
		// handling.
		if(mPathIndex == mPathDir.Length)
		{
			// finished!
			isToFinalPos = true;
		}
		else
		{
			// Spends this frame's distance across segments. With 0.5 segments, progress 0.45 and
			// distance 0.1, it uses 0.05 to finish the first segment and 0.05 on the second.
			// Distance left over when the last segment ends is dropped.
			while(distance > 0)
			{
				float usedDist = Mathf.Min(distance, mPathLength[mPathIndex] - mPathProgress);
		
				lp += mPathDir[mPathIndex] * usedDist * RollTile.PixelSizeF;
				
				distance -= usedDist;
				mPathProgress += usedDist;
				
				if(mPathProgress >= mPathLength[mPathIndex])
				{
					mPathIndex++;
					mPathProgress = 0;
					if(mPathIndex == mPathDir.Length)
					{
						isToFinalPos = true;
						break;
					}
				}
			}
			// star gain effect
			bool checkEnabled = !mTile.IsHome && !mTile.IsDestination;
			bool isDestroy20p = mTile.GetIsHealth;
			
			// Integer division: with 3 segments this holds from index 1 on. Each star kind is then
			// gained with the entry direction unless that star's animation flag is already set.
			bool check50p = mPathIndex >= mPathDir.Length / 2;
			
			if(check50p || isToFinalPos)
			{
				if(mTile.HaveStar2 && !mTile.mIsStarAnimation2)
				{
					mTile.GainStar(mDir);
				}
			}
			
			if(check50p || isToFinalPos)
			{
				if(mTile.HaveStar && !mTile.mIsStarAnimation)
				{
					mTile.GainStar(mDir);
				}
			}
		}
		
		// star effect end
		
		Vector3 aimDir = mPathDir[Mathf.Min(mPathIndex, mPathDir.Length - 1)];
		// The clamped index keeps the ball facing the last segment once the path is finished.
		Quaternion qt = Quaternion.FromToRotation(Vector3.down, aimDir);
		
		transform.localRotation = qt;
		transform.localPosition = new Vector3(lp.x, lp.y);
		
		if(!isToFinalPos)
		{
		    // This is the last segment's index. On every frame the ball spends on it after its
		    // first crossing, the board's ContinueReadyBall is called.
		    int LimitPathIdx = Mathf.Max(0, mPathArr.Length-2);
            if (mBallOverTile == 1 && mPathIndex == LimitPathIdx) {
                mBoard.ContinueReadyBall();
            }
        }
        else
        {
            if (isToFinalPos)
            {
                if (mTile.IsDestination)
                {
                    AudioSourceMgr.PlaySound(RollSound.REACHED);
                    IsCompleteState = true;
                    StopRoll();
                }
                else
                {
                    RollDirInt newEnterDir;
                    RollDirInt newExitDir = mTile.GetExitDir(mDir);
                    RollTile connectTile = mTile.GetConnectTile(newExitDir);

                    // The next tile is entered from the exit direction rotated by 2. The ball only
                    // moves on if that neighbour is another tile with a normal path that accepts
                    // the entry side.
                    newEnterDir = RollTile.RotateDir(newExitDir, 2);

                    bool HaveWayExit = connectTile.CanEnter(newEnterDir);
                    if (connectTile != mTile && connectTile.HaveNormalPath
                        && HaveWayExit) // NORMAL PATH
                    {
                        mBallOverTile++;

                        // ValveGate
                        if (mTile.HaveCrossPath)
                        {
                            mTile.mIsValveGate = !mTile.mIsValveGate;
                            mTile.ToggleValveSprite();

                            mBoard.ContinueStillBall(); // continue other
                        }

                        if (IsDead == false) {
                            PlzTileStep(connectTile, newEnterDir);
                        }
                    }
                    else
                    {
                        // In STAR mode a blocked ball waits in STILL, which still counts as
                        // pathing. Other modes stop it, dim it and mark it dead.
                        if (RollGameMode.mGameInt == RollGameType.STAR)
                        {
                            BlockToRoll();
                        }
                        else
                        {
                            StopRoll();

                            // gray blur

                            GrayBlurring();
                            IsDead = true;
                        }
                    }            
                }
            }
        }
	}
	
    public void GreenRecycle()
    {
        gameObject.GreenRecycle();
    }
	public void GrayBlurring()
	{
		mBallSpr.alpha = 0.32f;
	}
	
	/// <summary>
	/// Spawns a ball under parent from the prefab pool. Init must run before StartRoll, since
	/// rolling reads mTile and mDir.
	/// </summary>
	public static GameObject Create(GameObject parent)
	{
        return PrefabPoolExtensions.SpawnGameObject(parent, "addons/rollfun/RollBall");
	}
}
