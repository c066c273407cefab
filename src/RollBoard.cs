/*
 * Holds a square grid of RollTile objects, the balls that roll over it, and the drag, swap, rotate
 * and place logic the player uses to change it. LoadLevel and CreateLevel rebuild the grid from a
 * RollBlockInfo: they recycle the old tiles and balls, fill RollRoadWay's static tables, and put a
 * ball on each home tile of a non-editor board. Swap, PlzRotate and PlzShoveToy apply moves,
 * record history, report tutorial moves through OnMove and raise UI events; PlzUndo replays a
 * record backwards through the same methods. CheckPath traces each ball's route with GetReachLast
 * and starts the balls whose route ends on a destination. FixedUpdate then drives the rolling
 * balls and, once none rolls in PLAY, marks the board COMPLETE and fires the clear callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.NGUI;

public class RollBoard : MonoBehaviour
{
    /// <summary>
    /// Indexed [x, y]: Swap and INTERNAL_LoadLevel write cells at a tile's own x and y. Some scans
    /// read [j, i] instead, which still covers every cell because the board is square.
    /// </summary>
    internal RollTile      [,] mBoard;

    /// <summary>
    /// Zoom factors that INTERNAL_LoadLevel picks by cell size; the 5x5 value is also the fallback
    /// for any size other than 4, 6 or 7.
    /// </summary>
    internal const float SCALE4x4 = 1f;
    internal const float SCALE5x5 = 0.8f;
    internal const float SCALE6x6 = 0.68f;
    internal const float SCALE7X7 = 0.58f;

    /// <summary>
    /// Swap and the move methods set CANCEL when they reject a move, and a successful Swap sets
    /// IDLE; CheckPath does nothing unless this is IDLE.
    /// </summary>
    internal INPUT_STATE mInputState = INPUT_STATE.IDLE;
	internal STATE   mState = STATE.IDLE;
	internal bool    editorBoard = false;
	internal bool    demoBoard   = false;

	/// <summary>
	/// Placeholder shown at a dragged board tile's old cell; CreateIsVacuityTile builds it, and the
	/// drop handling hides it again.
	/// </summary>
	internal RollTile    mVacuityTile = null;
	internal List<RollBall>    mBalls = null;
	internal int mCellSize = 0;
	internal RollPathPlay    mPathPlay = RollPathPlay.NORMAL;
	internal int mGainStars = 0;
	internal int mWalkingCount = 0;
	internal int mInitWalkingCount = 0;
	/// <summary>
	/// Static, so the callbacks are shared by every board. FixedUpdate and the move methods call
	/// OnPathComplete and OnMove without a null check on non-demo, non-editor boards, so both have
	/// to be assigned before such a board is played.
	/// </summary>
	internal static Action                           OnPathComplete;
	internal static Action<bool>                     OnGameClear;
	internal static Action<string>                   OnMove;
	/// <summary>
	/// Index 0 is raised while a tutorial runs and index 1 otherwise, after every accepted swap,
	/// rotate or place.
	/// </summary>
	internal static string[]                       gSwapEvents = new string[] {
		"BLOCKFUN_SWAP_TUTORIAL",
		"BLOCKFUN_SWAP_TILE" 
	};

	/// <summary>
	/// Kept only when a non-null callback is passed in; tutorial loads call it and clear it at
	/// once, while other loads leave it stored.
	/// </summary>
	internal static Action                           OnCompleteCallback;
	/// <summary>
	/// Shared seven-slot buffer for the OnMove text. A swap of (1,2) with (3,0) fills it as "1",
	/// ",", "2", ",", "3", ",", "0" and joins to "1,2,3,0"; rotate and place blank slots 3 to 6,
	/// giving just "1,2".
	/// </summary>
	internal static string[] gConcatMoves = new string[7];
	internal GameObject[] mGain3Star = new GameObject[3];

	public enum INPUT_STATE : byte
	{
		IDLE = 0,
		TOUCH_DOWN = 1,
		TOUCH_DRAG = 2,
		TOUCH_DRAG_INV = 3,
		TOUCH_UP = 4,
		SWAP = 5,
		CANCEL = 6,
	}

	/// <summary>
	/// INIT while a level loads, IDLE once it is built, PLAY after CheckPath starts a ball, and
	/// COMPLETE after FixedUpdate finds every ball still.
	/// </summary>
	public enum STATE : byte
	{
		IDLE = 0,
		PLAY = 1,
		COMPLETE = 2,
		INIT = 3,
	}

	#region Property
	RollTile[,] ToBoard {
		get {
				return mBoard;
		}
	}

	/// <summary>
	/// Every state getter here reports false on an editor board, whatever the state.
	/// </summary>
	public bool GetStateIsComplete {
		get {
			return (mState == STATE.COMPLETE && !editorBoard);
		}
	}
	public bool GetStateIsRolling {
		get{
			return (mState == STATE.PLAY && !editorBoard);
		}
	}
	public bool GetStateIsClear {
		get{
			// clearState is a static flag that CheckPath sets when a route reaches a destination
			// on a non-demo board.
			return (RollPuzzle.clearState && !editorBoard);
		}
	}
	public bool GetStateIsIdle {
		get{
			return (mState == STATE.IDLE && !editorBoard);
		}
	}
	public bool GetInputStateIsIdle {
		get{
			return (mInputState == INPUT_STATE.IDLE && !editorBoard);
		}
	}

	/// <summary>
	/// Reads only the first dimension, which is enough because INTERNAL_LoadLevel always builds an
	/// N by N array.
	/// </summary>
	public int GetBoardSize {
		get {
				return ToBoard.GetLength( 0 );
		}
	}
	#endregion //Property

	/// <summary>
	/// Sets every ball's target speed to SPEED_FASTER; BallExtremeSpeed below does the same with
	/// SPEED_EXTREME.
	/// </summary>
	public void BallMaxSpeed()
	{
		for( int i=0; i<mBalls.Count; ++i )
		{
							{
								mBalls[ i ].SetTargetSpeed (RollBall.SPEED_FASTER, true);
							}
		}
	}
	public void BallExtremeSpeed()
	{
		for( int i=0; i<mBalls.Count; ++i )
		{
							{
								mBalls[ i ].SetTargetSpeed (RollBall.SPEED_EXTREME, true);
							}
		}
	}

	void SetBoard( RollTile[,] mboard )
	{
				mBoard = mboard;
	}
	public void SetBoard( int x, int y, RollTile tile )
	{
				mBoard[ x , y] = tile;
	}

	/// <summary>
	/// On a double-ball home tile the second ball (index 1) is added before the first (index 0), so
	/// it comes earlier in mBalls. This matters to FasterBalls and BallPosVec2, which single out
	/// mBalls[0]. A ball whose RollBall component is not found is not added.
	/// </summary>
	void CreateBall( RollTile t )
	{
		GameObject ballObj = RollBall.Create( t.gameObject );
        if (t.IsDoubleBall)
        {
            // create new
            GameObject secondBallObj = RollBall.Create(t.gameObject);
			RollBall secondBall = GCOptimize.X_GetComponent<RollBall>(secondBallObj);
            if (secondBall != null)
            {
                secondBall.Init(this, t, 1);
                mBalls.Add(secondBall);
            }
        }
		RollBall ball = GCOptimize.X_GetComponent<RollBall>(ballObj);
		if( ball != null )
		{
			ball.Init( this , t , 0 );
			mBalls.Add( ball );
		}
	}
	
	/// <summary>
	/// No bounds check; positions from dragging are checked with IsInRange first.
	/// </summary>
	public RollTile GetAt(int _x, int _y) {
		return mBoard[_x, _y];
	}

	public bool IsInRange(int _x, int _y) {
		var l1 = mBoard.GetLength(0);
		var l2 = mBoard.GetLength(1);
		return (_x >= 0 && _x <l1 && _y >= 0 && _y <l2);
	}

	/// <summary>
	/// Fills the caller's pooled list with tiles that are not visited and are not home, destination
	/// or empty, and returns whether any were found. The list is cleared first, so earlier contents
	/// are lost.
	/// </summary>
	public bool GetNonVisitedTiles( ref SharedList<RollTile> list )
	{
		list.Clear();

		for (int i = 0; i < mBoard.GetLength(0); ++i)
			for (int j = 0; j < mBoard.GetLength(1); ++j)
			{
					var t = mBoard[j, i];
					if(t != null && 
					t.mVisited == false && 
					!t.IsHome && 
					!t.IsDestination && 
					!t.IsEmpty){
						list.Add(t);
					}
			}
		return list.Count > 0;
	}
	/// <summary>
	/// Same scan as above, but it collects visited tiles that can still be moved, meaning they are
	/// neither stirless nor locked.
	/// </summary>
	public bool GetVehicleVisitedTiles( ref SharedList<RollTile> list )
	{
		list.Clear();

		for (int i = 0; i < mBoard.GetLength(0); ++i)
			for (int j = 0; j < mBoard.GetLength(1); ++j)
			{
					var t = mBoard[j, i];
					if(t != null && 
						t.mVisited == true && 
						t.GetIsStirless == false && 
						!t.IsLocked){
						list.Add(t);
					}
			}
		return list.Count > 0;
	}

	/// <summary>
	/// Runs only on an idle, non-editor board. The gate state of every crossing tile is copied into
	/// mInitValveGate first, because the loop below flips mIsValveGate along the routes of started
	/// balls, and ResetTileGateState restores those copies at the end.
	/// </summary>
	public void CheckPath()
	{
			if (mInputState != INPUT_STATE.IDLE) return;
			if (editorBoard) return;

			int boardSize = GetBoardSize;
			for( int i=0; i<boardSize; ++i ){
				for( int j=0; j<boardSize; ++j ){
					RollTile tile = GetAt( i , j );
					if (tile == null) continue;
					if( tile.HaveCrossPath ){ 
						tile.mInitValveGate = tile.mIsValveGate;
					}
				}
			}

			var arrivedBalls = SharedList< RollBall >.GetList( );
			arrivedBalls.Clear( );
			var validBalls = SharedList<RollBall>.GetList( );
			validBalls.Clear( );
			
			// Each pass traces the balls left in mBalls. Arrived balls are taken out and the rest
			// are retried, so a crossing opened by one ball can change another ball's route. With
			// balls A and B: pass 1 finds A arrived, so mBalls becomes [B]; pass 2 finds B still
			// short, valid count equals mBalls count, and the loop stops with mBalls = [A, B].
			while( true ){
				for (int i = 0; i < mBalls.Count; ++i)
				{
					RollTile t = mBalls[i].mTile;
					RollDirInt fromDir = mBalls[i].mDir;
					List<RollTile> reachs = GetReachLast(t, fromDir);
					// An empty route means the ball cannot leave its tile, and it counts as not
					// arrived.
					if ( reachs == null || reachs.Count == 0) {
							validBalls.Add( mBalls[i] );
					} else {
						bool destination = reachs[ reachs.Count - 1 ].IsDestination;
						if ( destination ) {
							arrivedBalls.Add( mBalls[ i ] );
							
							if(!demoBoard) {
								M5UI2DParent.CallOnEvent( "BLOCKFUN_STATE_CLEARED" );
								
								RollPuzzle.clearState = true;
							}
							
							// Only balls that are not already rolling are started, and only here
							// does the board enter PLAY.
							if (mBalls[ i ].GetStateIsRoll == false) {
								mState = STATE.PLAY;
								if (!demoBoard && !editorBoard) {
									
									// On a double-ball tile only the index-1 ball starts now. The
									// index-0 ball is made ready, and ContinueReadyBall starts it
									// later, which FixedUpdate calls once some but not all balls
									// are dead.
									if (!t.IsDoubleBall) {
										mBalls[i].StartRoll(RollBall.SPEED_FASTER, true);
									} else {
										if(mBalls[ i ].mBallIdx == 1){
											mBalls[i].StartRoll(RollBall.SPEED_FASTER, true);
										}else{
											mBalls[i].ReadyToRoll();
										}
									}

									// Flipping the crossings this route passes makes the next ball
									// in the same pass see the gates as this ball will leave them.
									for( int j=0; j<reachs.Count; ++j ){
										RollTile reached = reachs[ j ];
										if( reached.HaveCrossPath ){
											reached.mIsValveGate = !reached.mIsValveGate;
										}
									}
								}
							}
						}else{
							validBalls.Add( mBalls[ i ] );
						}	
					}
				}
	
				// Stops when a pass moved no ball to arrived, or when none is left. Every pass
				// that continues removes at least one ball, so the loop ends.
				if (validBalls.Count == mBalls.Count || validBalls.Count < 1) break;
	
				mBalls.Clear( );
				for (int i = 0; i < validBalls.Count; ++i)
					mBalls.Add( validBalls[i] );
	
				validBalls.Clear();
			}
			
			// Rebuilds mBalls with arrived balls first, in arrival order, then the balls that did
			// not arrive.
			mBalls.Clear();
			for (int i = 0; i < arrivedBalls.Count; ++i) mBalls.Add( arrivedBalls[ i ] );
			for (int i = 0; i < validBalls.Count; ++i) mBalls.Add( validBalls[i] );
	
			SharedList< RollBall >.PutList( arrivedBalls );
			SharedList< RollBall >.PutList( validBalls );
			ResetTileGateState( );
	}

	/// <summary>
	/// Follows connections from t, starting with the exit that t gives for fromDir. Each step takes
	/// the neighbour in the exit direction and enters it from that direction rotated two steps. It
	/// stops when GetConnectTile returns the current tile or the neighbour refuses that side. The
	/// start tile is not included. A destination is added twice before stopping, so the last
	/// element is always it when one is reached.
	/// </summary>
	public List< RollTile > GetReachLast( RollTile t , RollDirInt fromDir )
	{
		HashSet< RollTile > reachSet = new HashSet<RollTile>();
		List<RollTile> reachs = new List<RollTile>();

		RollTile curr = t;
		RollDirInt currFromDir = fromDir;
		RollDirInt currExitDir = curr.GetExitDir(fromDir);

		while (true)
		{
			RollTile target = curr.GetConnectTile(currExitDir);
			RollDirInt fromTargetDir = RollTile.RotateDir(currExitDir, 2);

			if( curr == target || !target.CanEnter( fromTargetDir ) ) break;

			currFromDir = RollTile.RotateDir(currExitDir, 2);
			currExitDir = target.GetExitDir(currFromDir);
			curr  = target;

			// A tile seen before ends the walk and returns the route so far, unless it has two
			// slots, since such tiles can be crossed twice.
			if (!reachSet.Contains(curr))
			{
				reachSet.Add(curr);
			} else if( !curr.IsHave2Slot ){
				return reachs;
			}
			reachs.Add(curr);
			if (curr.IsDestination)
			{
				reachs.Add(curr);
				break;
			}
		}

		return reachs;
	}

	#region Level CreateLoad
	/// <summary>
	/// Same as LoadLevel with no tutorial flag and no callback. Stopping coroutines also ends any
	/// running CoFlashWalkOver.
	/// </summary>
	public void CreateLevel(RollBlockInfo footprint)
	{
		mState = STATE.INIT;
		mInputState = INPUT_STATE.IDLE;
		StopAllCoroutines();

		INTERNAL_LoadLevel(footprint, false);
	}
	
	public void LoadLevel( RollBlockInfo footprint , bool isTuto = false, Action callback = null )
	{
		mState = STATE.INIT;
		mInputState = INPUT_STATE.IDLE;
		StopAllCoroutines();
		INTERNAL_LoadLevel(footprint, isTuto, callback);
	}
	
	/// <summary>
	/// Resets the star and walking counters, then takes the cell size from RollGlobal.GuessSize.
	/// The chosen zoom goes into the static RollTile.zoom, which is shared by all tiles, and into
	/// this board's scale.
	/// </summary>
	void INTERNAL_LoadLevel( RollBlockInfo footprint , bool isTuto, Action onComplete = null )
	{
		if (onComplete != null) {
			OnCompleteCallback = onComplete;
		}

		mGainStars = 0;
		mWalkingCount = 0;

		mCellSize = RollGlobal.GuessSize(footprint);
		mPathPlay = footprint.GuessPlay();
		
		if (mCellSize == 7) {
			RollTile.zoom = SCALE7X7;
		}else if (mCellSize == 6 ) {
			RollTile.zoom = SCALE6x6;
		}else if (mCellSize == 4 ) {
			RollTile.zoom = SCALE4x4;
		}else {
			RollTile.zoom = SCALE5x5;
		}

		transform.localScale = Vector3.one * RollTile.zoom;
		// Old tiles and balls are recycled before the new arrays replace them, so nothing from the
		// previous level stays on screen.
		if (mBoard != null && mBoard.GetLength(0) > 0)
		{
			var len = mBoard.GetLength(0);
			for (int i = 0; i < len; ++i)
				for (int j = 0; j < len; ++j)
				{
						if(mBoard[i, j] != null) { 
							mBoard[i, j].GreenRecycle(); 
						}
				}
		}

		RollTile[,] board = new RollTile[mCellSize, mCellSize];
		if(mBalls!=null && mBalls.Count>0)
		{
			for(int i=0; i<mBalls.Count; ++i)
			{
				if(mBalls[i] != null){
					mBalls[i].GreenRecycle();
				}
			}
		}
		
		
		// Called before the block loop adds to RollRoadWay's star index list, vehicle table,
		// no-solver list and roads.
		RollRoadWay.Restart( );

		mBalls = new List< RollBall >();
		int blocksLen = footprint.mBlocks.Length;
		for (int i = 0; i < blocksLen; ++i)
		{
			int x = footprint.mBlocks[i].x; 
			int y = footprint.mBlocks[i].y;
			// The block read is the one at the flat index x * mCellSize + y, not block i; on a 5x5
			// board x=2, y=3 gives 13. The same idx keys RollRoadWay's tables.
			int idx = x * mCellSize + y;
			RollData.BLOCK block = footprint.mBlocks[idx];


			Vector3 pos = RollTile.GetPos(x , y, mCellSize);
			pos.z = 0;
			GameObject obj = RollTile.Create( gameObject );
			obj.transform.localPosition = new Vector3(pos.x , pos.y, pos.z);

			// Home and destination tiles, and every tile of a tutorial, start at full scale; the
			// rest start at zero scale, and CoShowTiles calls Pop on them.
			if (isTuto || block.isHome || block.isDestination) {
				obj.transform.localScale = Vector3.one;
			} else {
				obj.transform.localScale = Vector3.zero;
			}

			RollTile tile = GCOptimize.X_GetComponent<RollTile>(obj);

			if(!editorBoard){
				if (block.gainStar || block.gainStar2){
					RollRoadWay.mGain3StarIndex.Add( idx );
				}
			}

			if( !editorBoard && block.spaceVehicle > 0 ){
				RollRoadWay.VEHICLES[ idx ] = block.spaceVehicle;
			}

            int order = block.pipeOrientation;

			if(!editorBoard) {
				// Cells with orientation 11 or 0 are listed in mNoSolverIndex, and GetSwapIsEnable
				// then refuses them as drop targets.
				if(order == 11 || order == 0){
					RollRoadWay.mNoSolverIndex.Add( idx );
				}
			}

			if (!editorBoard) {
				if (block.isGateWay) {
					RollRoadWay.AddRoad(block.pipeOrientation, block.isValveGate);
				}
			}

			// Fixed tiles get a full Init from their block. All others start as vacuity tiles that
			// keep only the orientation, and PlzShoveToy later calls Init on them with a block.
			if (editorBoard || block.isStirless || block.isHome || block.isDestination || block.isLocked) {
				tile.Init(this, x, y, block);
			} else {
				tile.InitVacuity(this, x, y, block.pipeOrientation);
			}

			if (block.gainStar || block.gainStar2){
				tile.SuspensionStar( );
			}

			if (tile.IsHome && !editorBoard)
			{

				CreateBall(tile);
			}

			// Only cells named by a block are filled; CoShowTiles reads every cell without a null
			// check, so a non-tutorial footprint has to cover the whole grid.
			board[x, y] = tile;
		}

		mState = STATE.IDLE;
		SetBoard(board);

		if (!demoBoard && !editorBoard) {
			RollDirector.InitHistory();
			if (!isTuto) RollToyBar.instance.SetTuto( this );
		}

		// Tutorial loads fire and clear the stored callback right away; other loads run
		// CoShowTiles, which is an ordinary method and finishes before this returns.
		if (isTuto) {
			if (OnCompleteCallback != null) OnCompleteCallback();
			OnCompleteCallback = null;
		} else {
			CoShowTiles();
		}

	}

	/// <summary>
	/// Home and destination tiles get their rotation reset to zero; every other tile is popped with
	/// Pop(0.2f, 0).
	/// </summary>
	void CoShowTiles()
	{
			var boardSize = mBoard.GetLength( 0 );

			for (int i = 0; i < boardSize; ++i)
			{
				for (int j = 0; j < boardSize; ++j)
				{
					RollTile tile = mBoard[j, i];

					if( tile.IsHome || tile.IsDestination )
					{
						tile.mTrans.localEulerAngles = Vector3.zero;
					}else
					{
						tile.Pop( 0.2f , 0 );
					}
				}
			}
	}
	#endregion

	/// <summary>
	/// Passes the result to OnGameClear, if one is set.
	/// </summary>
	public void OnGameOver( bool clear )
	{
		if( OnGameClear != null) OnGameClear( clear );
	}
	/// <summary>
	/// Does nothing on demo or editor boards. Only mBalls[0] receives sx, sy and the callback, and
	/// the other balls just start at SPEED_FASTER.
	/// </summary>
	public void FasterBalls
	(
		int                     sx,
		int                     sy,
		Action                  callback
	)
	{
		for( int i=0; i<mBalls.Count; ++i )
		{
			if( demoBoard || editorBoard ) continue;
				if (i == 0) {
					mBalls[i].StartRoll( RollBall.SPEED_FASTER , true , sx , sy , callback);
				} else {
					mBalls[i].StartRoll( RollBall.SPEED_FASTER , true);
				}
		}
	}

	/// <summary>
	/// Assumes at least one ball exists.
	/// </summary>
	public Vector2 BallPosVec2()
	{
			return mBalls[ 0 ].mTile.To2Vec();
	}
	/// <summary>
	/// Returns the direction of the first ball that sits on a tile, or NONE. GetTilesHaveBall below
	/// returns that ball's tile, or null.
	/// </summary>
	public RollDirInt GetBallDir()
	{
		for (int i = 0; i < mBalls.Count; ++i)
		{
				if (mBalls[i].mTile != null)
				{
						return mBalls[i].mDir;
				}
		}

		return RollDirInt.NONE;
	}

	public RollTile GetTilesHaveBall()
	{
		for (int i = 0; i < mBalls.Count; ++i)
		{
				if (mBalls[i].mTile != null) {
					return mBalls[i].mTile;
				}
		}
		
		return null;
	}

	public int GetHomeTileCount() {
			var board = mBoard;
			var boardSize = mBoard.GetLength( 0 );

			int count = 0;
			for (int i = 0; i < boardSize; ++i)
				for (int j = 0; j < boardSize; ++j)
				{
						RollTile tile = board[j, i];
						if( tile != null && tile.IsHome ) { ++count; }
				}
			return count;
	}

	public int GetGoalTileCount() {
			var board = mBoard;
			var boardSize = mBoard.GetLength( 0 );

			int count = 0;
			for (int i = 0; i < boardSize; ++i)
				for (int j = 0; j < boardSize; ++j)
				{
						RollTile tile = board[j, i];
						if( tile != null && tile.IsDestination ) { ++count; }
				}
			return count;
	}


	
	/// <summary>
	/// Stops every ball, then stops the ball sound through RollBall's static call.
	/// </summary>
	public void StopBallsAll()
	{
		for( int i=0; i<mBalls.Count; ++i ) mBalls[i].StopRoll( );
		RollBall.StopSoundExternal( );
	}

	/// <summary>
	/// Does nothing without balls or after COMPLETE. The scan collects dead balls but stops at the
	/// first rolling ball, so dead balls after it are not counted. If any ball rolls, every ball is
	/// advanced this step.
	/// </summary>
	void FixedUpdate( )
	{
		if( mBalls != null && mBalls.Count > 0 ){
			if( GetStateIsComplete ) return;

			var readySkip = SharedList< RollBall >.GetList( );

			int ballCount = mBalls.Count;

			bool allStill = true;
			for( int i=0; i<ballCount; ++i ){
				RollBall ball = mBalls[i];
				if( ball.IsDead ){
					readySkip.Add( ball );
				}else if( ball.GetStateIsRoll ){
					allStill = false;
					break;
				}
			}

			if( !allStill ){
				for( int i=0; i<ballCount; ++i ){
					mBalls[i].DORollTheBall( );
				}
			}

			// If all balls are dead the board counts as still. If only some are dead, ready balls
			// are started, and the recheck keeps the board going if any ball now rolls.
			if( readySkip.Count == ballCount ){
				allStill = true;
			}else if( readySkip.Count > 0 ){
				int ballSize = mBalls.Count;
				if( ballSize > 0 ){
					ContinueReadyBall( );
					for( int i=0; i<ballSize; ++i ){
						RollBall ball = mBalls[i];
						if( ball.GetStateIsRoll ){
							allStill = false;
							break;
						}
					}
				}
			}

			SharedList< RollBall >.PutList( readySkip );
			// The board is clear when any ball finished in its complete state. COMPLETE is set
			// before the callbacks, so later steps return at the top.
			if( allStill && GetStateIsRolling )
			{
				
				bool clear = false;
				for( int i=0; i<mBalls.Count; ++i ){
					if( mBalls[ i ].IsCompleteState ) { clear = true; break; }
				}
				mState = STATE.COMPLETE;
				OnGameOver( clear );
				if( !demoBoard && !editorBoard ){        
					OnPathComplete( );
				}
			}
		}
	}

	/// <summary>
	/// Puts each crossing's gate back to the value CheckPath stored in mInitValveGate.
	/// </summary>
	public void ResetTileGateState( )
	{
		int boardSize = GetBoardSize;
		for( int i=0; i<boardSize; ++i ){
			for( int j=0; j<boardSize; ++j ){
				RollTile tile = GetAt( i , j );
				if (tile == null) continue;
				if( tile.HaveCrossPath ){ 
					tile.mIsValveGate = tile.mInitValveGate;
				}
			}
		}
	}

	/// <summary>
	/// Starts every ready ball at SPEED_FASTER; ContinueStillBall below resumes every still ball
	/// instead.
	/// </summary>
	public void ContinueReadyBall( )
	{
		for( int i=0; i<mBalls.Count; ++i ){
			if( mBalls[ i ].GetStateIsReady ){
				mBalls[ i ].StartRoll( RollBall.SPEED_FASTER , true );
			}
		}
	}
	public void ContinueStillBall( )
	{
		for( int i=0; i<mBalls.Count; ++i ){
			if( mBalls[ i ].GetStateIsStill ){
				mBalls[ i ].ContinueRoll( );
			}
		}
	}

	/// <summary>
	/// Needed before dragging for the placeholder to show; without it SetDragCurrentRoot and the
	/// drop handling skip it.
	/// </summary>
	public void CreateIsVacuityTile( )
	{
		mVacuityTile = RollTile.CreateVacuity( gameObject );
		mVacuityTile.InitVacuity( this , 0 , 0 , RollTile.P_VACUITY );
		mVacuityTile.gameObject.SetActive( false );
	}

	/// <summary>
	/// mCurrentRoot is the tile being dragged, and mLastFixedShadowPoint is the last in-range cell
	/// under it, or null when it is off the board. mDashBound and mDashLine are used without null
	/// checks while a drag is live.
	/// </summary>
	internal RollTile mCurrentRoot = null;
	internal RollPoint? mLastFixedShadowPoint = null;
	internal GameObject mDashBound = null;
	internal DashBound mDashLine = null;
	/// <summary>
	/// Toy-bar tiles become the root directly. A board tile becomes the root only if the grid still
	/// holds it at its own x and y; otherwise the root is cleared. A board tile loses its star
	/// outside the editor and gets the placeholder shown at its cell.
	/// </summary>
	public void SetDragCurrentRoot( RollTile dragSource )
	{
		if( dragSource.GetIsHaveToy ){
			mCurrentRoot = dragSource;
			return;
		}

		int x = dragSource.x;
		int y = dragSource.y;
		if( GetAt( x , y ) == dragSource ){
			mCurrentRoot = GetAt( x , y );
			if( !editorBoard ){ mCurrentRoot.HaveStar = false; }
			if( mVacuityTile != null ){
				Vector3 originPos = RollTile.GetPos( x , y, mCellSize );
				mVacuityTile.InitVacuity( this , x , y , RollTile.P_VACUITY );
				mVacuityTile.mTrans.localPosition = originPos;
				mVacuityTile.gameObject.SetActive( true );

				if( mVacuityTile.HaveStar ){
					mVacuityTile.SuspensionStar( );
				}
			}
		}else{
			mCurrentRoot = null;
		}
	}
	/// <summary>
	/// Converts the dragged tile's world position into board space, then into a grid cell. It shows
	/// the dashed outline only when that cell is in range and accepts a drop.
	/// </summary>
	public void CheckCurrentRootValidPosition( )
	{
		if( mCurrentRoot == null ) return;

		Vector3 tileVec = transform.InverseTransformPoint( mCurrentRoot.transform.position );
		tileVec.z = 0;
		RollPoint gridPoint = RollTile.WorldToPuzzle( tileVec , mCellSize );

		if( IsInRange( gridPoint.x , gridPoint.y ) ){
			mLastFixedShadowPoint = gridPoint;

			RollTile ot = GetAt( gridPoint.x , gridPoint.y );
			if( GetSwapIsEnable( ot ) ){
				Vector3 gridToPosition = RollTile.PuzzleToWorld( gridPoint , mCellSize );
				gridToPosition.z = 0;
				float offset = 66;

				Transform bp = mDashBound.transform.parent;
				bp.localScale = new Vector3( RollTile.zoom, RollTile.zoom, 1 );

				mDashBound.SetActive( true );
				mDashBound.transform.localPosition = new Vector3( gridToPosition.x - offset, gridToPosition.y - offset, 0 );
				mDashBound.transform.localScale = Vector3.one;
				mDashLine.SetRect( new Rect( 0 , 0 , 1 , 1 ) );
				mDashLine.AnimateTex( );
			}else{
				mDashBound.SetActive( false );
			}
		}else{
			mLastFixedShadowPoint = null;
			mDashBound.SetActive( false );
		}
	}
	internal const int TileSizeInt = 136;
	/// <summary>
	/// Refuses null tiles, no-solver cells, and locked, home, destination or stirless tiles.
	/// </summary>
	public static bool GetSwapIsEnable( RollTile firstTile )
	{
		if (firstTile == null) return false;
		if( RollRoadWay.NoSolverRoad( firstTile.GetIsIndex ) ) return false;
        if (firstTile.IsLocked || firstTile.IsHome || firstTile.IsDestination || firstTile.GetIsStirless) return false;
		return true;
	}
	/// <summary>
	/// Runs on drop and needs mCurrentRoot set. Off the board, or over a refused cell, a toy goes
	/// back to the toy bar and a board tile snaps back to its cell at full size. Otherwise a toy is
	/// placed with PlzShoveToy, and a board tile is swapped with the target. The outline is hidden
	/// and the root cleared in every case.
	/// </summary>
	public void UpdateCurrentRootValidPosition( )
	{
		Vector3 originPos = Vector3.zero;
		if( !mLastFixedShadowPoint.HasValue ){
			if( mCurrentRoot.GetIsHaveToy ){
				AudioSourceMgr.PlaySound( RollSound.WRONG );
				RollToyBar.instance.Retrieval( mCurrentRoot , false );
			}else{
				AudioSourceMgr.PlaySound( RollSound.WRONG );
				RollPoint sp = new RollPoint( mCurrentRoot.x , mCurrentRoot.y );
				originPos = RollTile.PuzzleToWorld( sp , mCellSize );
				originPos.z = 0;
				mCurrentRoot.transform.localPosition = originPos;
				mCurrentRoot.transform.localScale = Vector3.one;
				mCurrentRoot.SwitchSize( TileSizeInt );
				mCurrentRoot.GainIsHaveStar( );
				mCurrentRoot.GainIsHaveVehicle( );

				if( mVacuityTile != null ){
					mVacuityTile.mTrans.localPosition = Vector3.zero;
					mVacuityTile.gameObject.SetActive( false );
				}
			}
		}else{
			RollPoint snapPoint = mLastFixedShadowPoint.Value;
			RollTile st         = GetAt( snapPoint.x , snapPoint.y );
			if( !GetSwapIsEnable( st ) ){
				if( mCurrentRoot.GetIsHaveToy ){
					AudioSourceMgr.PlaySound( RollSound.WRONG );
					RollToyBar.instance.Retrieval( mCurrentRoot , false );
				}else{
					AudioSourceMgr.PlaySound( RollSound.WRONG );
					originPos = RollTile.GetPos( mCurrentRoot.x , mCurrentRoot.y, mCellSize );
					originPos.z = 0;
					mCurrentRoot.transform.localPosition = originPos;
					mCurrentRoot.transform.localScale = Vector3.one;
					mCurrentRoot.SwitchSize( TileSizeInt );
					mCurrentRoot.GainIsHaveStar( );
					mCurrentRoot.GainIsHaveVehicle( );

					if( mVacuityTile != null ){
						mVacuityTile.mTrans.localPosition = Vector3.zero;
						mVacuityTile.gameObject.SetActive( false );
					}
				}
			}else{
				if( mCurrentRoot.GetIsHaveToy ){
					RollData.BLOCK block = RollToyBar.GetBLOCK( mCurrentRoot );
					PlzShoveToy( st , false , block );

					if( !RollTutorial.IsOnTutorial ){
						RollToyBar.instance.Turn( this , mCurrentRoot );
					}else{
						// In a tutorial the placed toy counts as correct only if the tile's
						// orientation matches the block's.
						int placedOrientation = st.GetOrientation( );
						bool isCorrect = placedOrientation == block.pipeOrientation;
						RollToyBar.instance.Retrieval( mCurrentRoot , isCorrect );
					}
				}else{
					mCurrentRoot.transform.localScale = Vector3.one;
					mCurrentRoot.SwitchSize( TileSizeInt );
					Swap( mCurrentRoot , st , true );

					if( mVacuityTile != null ){
						mVacuityTile.mTrans.localPosition = Vector3.zero;
						mVacuityTile.gameObject.SetActive( false );
					}
				}
			}
		}
		mDashBound.SetActive( false );
		mCurrentRoot = null;
	}

	/// <summary>
	/// In a tutorial a move that differs from the expected one, or one made while the first ball
	/// rolls, is refused. Home and destination tiles are refused, as are a locked first tile, a
	/// locked non-empty second tile, and two empty tiles. An empty first tile sets CANCEL but still
	/// swaps, and IDLE is set at the end.
	/// </summary>
	public bool Swap( RollTile firstTile , RollTile secondTile , bool @record = true )
	{
		if( RollTutorial.IsOnTutorial ){
			bool ballRolling = mBalls != null && mBalls.Count > 0 && mBalls[ 0 ].GetStateIsRoll;
			RollData.History his = new RollData.History( firstTile , secondTile , "DRAGDROP" );
			bool isNotVaildMove = !RollTutorial.IsCorrectMoveLikeTuto( his ) || ballRolling;
			if( isNotVaildMove ){
				mInputState = INPUT_STATE.CANCEL;
				AudioSourceMgr.PlaySound( RollSound.WRONG );
				return false;
			}
		}

		if (firstTile.IsDestination || firstTile.IsHome){
			mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
			return false;
		}
		if (secondTile.IsDestination || secondTile.IsHome){
			mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
			return false;
		}
		if( firstTile.IsLocked || ( secondTile.IsLocked && !secondTile.IsEmpty ) ){
			mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
			return false;
		}

		if (firstTile.IsEmpty && secondTile.IsEmpty) {
			mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
			return false;
		}else if (firstTile.IsEmpty) mInputState = INPUT_STATE.CANCEL;

		if( !demoBoard ){
			if( !firstTile.IsEmpty || !secondTile.IsEmpty ){
				AudioSourceMgr.PlaySound( RollSound.MOVE , false , 1f , -1f , 0f );
			}
		}

		// Cells are exchanged before the coordinates, because they are addressed by the old x and
		// y. With first at (1,2) and second at (3,0), mBoard[1,2] gets second and mBoard[3,0] gets
		// first, then first becomes (3,0) and second (1,2).
		mBoard[firstTile.x, firstTile.y] = secondTile;
		mBoard[secondTile.x, secondTile.y] = firstTile;

		if( record && !demoBoard && !editorBoard )
		{
			RollData.History his = new RollData.History( firstTile , secondTile , "DRAGDROP" );
			RollDirector.AddHistory( his );
		}

		if( !demoBoard && !editorBoard && RollTutorial.IsOnTutorial )
		{
			gConcatMoves[ 0 ] = GCOptimize.X_IntToString( firstTile.x );
			gConcatMoves[ 1 ] = ",";
			gConcatMoves[ 2 ] = GCOptimize.X_IntToString( firstTile.y );
			gConcatMoves[ 3 ] = ",";
			gConcatMoves[ 4 ] = GCOptimize.X_IntToString( secondTile.x );
			gConcatMoves[ 5 ] = ",";
			gConcatMoves[ 6 ] = GCOptimize.X_IntToString( secondTile.y );
			string concat = string.Concat( gConcatMoves );
			OnMove( concat );
		}

		int tmpX = secondTile.x;
		int tmpY = secondTile.y;
		secondTile.x = firstTile.x;
		secondTile.y = firstTile.y;
		firstTile.x = tmpX;
		firstTile.y = tmpY;

		Vector3 spos = RollTile.GetPos( firstTile.x , firstTile.y , mCellSize );
		firstTile.transform.localPosition = spos;
		Vector3 spos2 = RollTile.GetPos( secondTile.x , secondTile.y , mCellSize );
		secondTile.transform.localPosition = spos2;

		if( !demoBoard && !editorBoard )
		{
			firstTile.GainIsHaveStar( );
			firstTile.GainIsHaveVehicle( );

			secondTile.GainIsHaveStar( );
			secondTile.GainIsHaveVehicle( );
		}

		mInputState = INPUT_STATE.IDLE;
		if( !demoBoard && !editorBoard )
		{
			int swapEventIndex = RollTutorial.IsOnTutorial ? 0 : 1;
			M5UI2DParent.CallOnEvent( gSwapEvents[ swapEventIndex ] );
		}
		return true;
	}

	public void SwapExternal(RollTile firstTile, RollTile secondTile, float swapTime)
	{
	}

	IEnumerator CoSwapExternal(RollTile firstTile, RollTile secondTile, float swapTime)
	{
		yield return null;
	}

	/// <summary>
	/// The target comes from ex, ey. A SHOVE record uses the target as the source too, while other
	/// records take the source from sx, sy. Different tiles are swapped back without recording; a
	/// ROT record rotates with inverse; a SHOVE record rebuilds the block from sx and whether sy
	/// equals 1.
	/// </summary>
	public void PlzUndo( RollData.History his , bool inverse=true ){
		RollTile ot                  = null;
		RollTile target = mBoard[ his.ex , his.ey ];
		if( his.dir.CompareTo( "SHOVE" ) == 0 ){
			ot                  = target;
		}else{
			ot = mBoard[ his.sx , his.sy ];
		}

		if( ot != target ){
			Swap( ot , target , false );
        }else if( his.dir == "ROT" ){
            PlzRotate( ot , inverse );
        }else if( his.dir == "SHOVE"){
			RollData.BLOCK block = RollRoadWay.GetIsBLOCK( his.sx , his.sy == 1 );
			PlzShoveToy( ot , inverse , block );
		}else{
			FWDebugUtil.LogNote("PlzUndo cant recogniz history {0}" , his.ToString( ));
		}
	}
	
	/// <summary>
	/// Ignored once the level is clear or while a ball sits on the tile. bs is read at once, so
	/// callers must pass a block despite the null default. Without inv the tile is filled from the
	/// block and recorded; with inv it is reset to a vacuity tile and not recorded.
	/// </summary>
	public void PlzShoveToy( RollTile firstTile , bool inv , RollData.BLOCK bs = null )
	{
		bool ballHasCross = GetTilesHaveBall( ) == firstTile;
		if( RollPuzzle.clearState || ballHasCross ){ return; }

		int gateWay = bs.isValveGate ? 1 : 0;
		int order = bs.pipeOrientation;
		string dir = "SHOVE";
		RollData.History his = new RollData.History( order , gateWay , firstTile , dir );
		bool isCorrect = RollTutorial.IsCorrectMoveLikeTuto( his );
		if( !demoBoard && !editorBoard && RollTutorial.IsOnTutorial && !isCorrect ){
			mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
			return;
		}

		if( !demoBoard ){
			AudioSourceMgr.PlaySound( RollSound.MOVE );
		}
		
		if( !inv && !demoBoard && !editorBoard ){
			RollDirector.AddHistory( his );
		}
		
		if( !demoBoard && !editorBoard && RollTutorial.IsOnTutorial )
		{
			gConcatMoves[ 0 ] = GCOptimize.X_IntToString( firstTile.x );
			gConcatMoves[ 1 ] = ",";
			gConcatMoves[ 2 ] = GCOptimize.X_IntToString( firstTile.y );
			gConcatMoves[ 3 ] = string.Empty;
			gConcatMoves[ 4 ] = string.Empty;
			gConcatMoves[ 5 ] = string.Empty;
			gConcatMoves[ 6 ] = string.Empty;
			string concat = string.Concat( gConcatMoves );
			OnMove( concat );
		}

		if( !inv ){
			firstTile.Init( this , firstTile.x , firstTile.y , bs );
		}else{
			firstTile.InitVacuity( this , firstTile.x , firstTile.y , RollTile.P_VACUITY );
		}

		if( !demoBoard && !editorBoard )
		{
			int swapEventIndex = RollTutorial.IsOnTutorial ? 0 : 1;
			M5UI2DParent.CallOnEvent( gSwapEvents[ swapEventIndex ] );
		}
	}

    /// <summary>
    /// Uses the same guards and reporting as PlzShoveToy. The record is "ROT" with the tile as both
    /// ends, and only a forward rotation is recorded.
    /// </summary>
    public void PlzRotate(RollTile firstTile, bool inv)
    {
        bool ballHasCross = GetTilesHaveBall() == firstTile;
        if (RollPuzzle.clearState || ballHasCross) { return; }
        RollData.History his = new RollData.History(firstTile, firstTile, "ROT");
        bool isCorrect = RollTutorial.IsCorrectMoveLikeTuto(his);
        if (!demoBoard && !editorBoard && RollTutorial.IsOnTutorial && !isCorrect)
        {
            mInputState = INPUT_STATE.CANCEL;
			AudioSourceMgr.PlaySound( RollSound.WRONG );
            return;
        }

        if (!demoBoard)
        {
            AudioSourceMgr.PlaySound( RollSound.MOVE );
        }

        if (!inv && !demoBoard && !editorBoard)
        {

            RollDirector.AddHistory(his);
        }
        if (!demoBoard && !editorBoard && RollTutorial.IsOnTutorial)
        {
            gConcatMoves[0] = GCOptimize.X_IntToString(firstTile.x);
            gConcatMoves[1] = ",";
            gConcatMoves[2] = GCOptimize.X_IntToString(firstTile.y);
            gConcatMoves[3] = string.Empty;
            gConcatMoves[4] = string.Empty;
            gConcatMoves[5] = string.Empty;
            gConcatMoves[6] = string.Empty;
            string concat = string.Concat(gConcatMoves);
            OnMove(concat);
        }
        firstTile.Rotate(inv,demoBoard);
        if (!demoBoard && !editorBoard)
        {
            int swapEventIndex = RollTutorial.IsOnTutorial ? 0 : 1;
            M5UI2DParent.CallOnEvent( gSwapEvents[ swapEventIndex ] );
        }

    }

	#region Flash Walk Over
	/// <summary>
	/// Stops every coroutine on this board, not just an earlier flash, before starting the new one.
	/// </summary>
	public void FlashWalkOver( GameObject flashParent )
	{
		if (flashParent == null) return;
		Color       edgeColor = new Color( 0.0f , 0.8f , 1f , 1f );
		StopAllCoroutines( );
		CoroutineToolX.X_StartBoostCoroutine( this , "CoFlashWalkOver" , CoFlashWalkOver( flashParent , edgeColor ) );
	}

	/// <summary>
	/// For each walked-over cell except home and destination, an overlay using the tile's sprite
	/// file fades in over 0.37 s, with 0.02 s between cells. After 0.5 s every overlay fades out
	/// and is recycled when its fade completes.
	/// </summary>
	IEnumerator CoFlashWalkOver( GameObject parent , Color edgeColor ){
		yield return CoroutineTool.waitForSeconds_0_02;

		var flashList = SharedList<GameObject>.GetList( );
		flashList.Clear( );

		var walkOverList = RollRoadWay.mVec2WalkOver;

		int walkOverCount = walkOverList.Count;
		for( int i=0; i<walkOverCount; ++i ){
			var point = walkOverList[ i ];
			RollTile t = GetAt( point.x , point.y );
			if( t.IsHome || t.IsDestination )
				continue;

			string file = t.mSprite.fileUri;
			GameObject GO = RollRoadWay.CreateWalkOver( parent , file , edgeColor );

			flashList.Add( GO );

			GO.transform.localPosition = RollTile.GetPos( point.x , point.y, mCellSize );
			UIWidget GO_spr = GCOptimize.X_GetComponent<UIWidget>( GO );
			if( GO_spr != null ){
				GO_spr.alpha = 0;
				GO_spr.DOSpriteFade( 1.0f , 0.37f );
			}

			yield return CoroutineTool.waitForSeconds_0_02;
		}

		yield return CoroutineTool.waitForSeconds_0_5;


		for( int i=0; i<flashList.Count; ++i ){
			// GO2 is declared inside the loop, so each fade callback holds its own overlay;
			// returning flashList to the pool afterwards does not affect them.
			GameObject GO2 = flashList[ i ];
			UIWidget c = GCOptimize.X_GetComponent<UIWidget>( GO2 );
			if( c != null ){
				c.alpha = 1;
				c.DOSpriteFade( 0.0f , 0.37f ).OnComplete( ( ) => {
					PrefabPoolExtensions.GreenRecycle( GO2 );
				} );
			}
		}
		SharedList<GameObject>.PutList( flashList );

		yield return null;
	}
	#endregion
}
