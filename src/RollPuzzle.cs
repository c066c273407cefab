/*
 * Drives one roll-puzzle level screen and holds the road-piece and walk-over state that the level
 * shares. RollRoadWay keeps static lists of available road blocks, star and no-solver cell
 * indices, vehicles and visited cells; Restart reseeds them before play. RollPuzzle is a singleton
 * MonoBehaviour that wires the board, tutorial and toy bar in Awake, loads levels, and reacts to
 * board callbacks. It draws hint overlays from the level's reach path and fades them in with a
 * DOTween sequence. The TOLUA_ functions, bound by Register, let Lua load levels, undo, ask for
 * hints and query state.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using DG.Tweening;
using DG.Tweening.NGUI;
using System;
using SimpleFramework;

/// <summary>
/// Static, process-wide state: every list here is taken from the SharedList pool once in the static
/// constructor and then cleared in place, never replaced.
/// </summary>
public static class RollRoadWay
{
    /// <summary>
    /// Road blocks currently on offer; after Restart it holds exactly the SINGLEWAYS entries, in
    /// ROADWAYS order, followed by any added through AddRoad.
    /// </summary>
    internal static SharedList<RollData.BLOCK> SOURCES = null;
    internal static SharedList<int> mGain3StarIndex = null;
    internal static SharedList<int> mNoSolverIndex = null;
    internal static SharedList<int> mGainRoadSel = null;
    internal static SharedList<RollPoint> mVec2WalkOver = null;
    /// <summary>
    /// Per-index vehicle values read by GetIsVehicle; Restart zeroes all 50 slots, so indices must
    /// stay within 0..49.
    /// </summary>
    internal static int[] VEHICLES = new int[50];
    
    /// <summary>
    /// Seven orientations seeded into SOURCES on each Restart, so their positions there match their
    /// positions here.
    /// </summary>
    public static int[] ROADWAYS = new int[]{1,2,3,4,5,6,26};
    /// <summary>
    /// Fallback block that GetIsBLOCK returns when nothing matches, so callers receive a block with
    /// orientation 0 instead of null.
    /// </summary>
    static RollData.BLOCK VACUITY = null;
    static List<RollData.BLOCK> SINGLEWAYS = null;
    
    /// <summary>
    /// Builds the shared fallback block, the seven seed blocks and the pooled lists once, before
    /// first use of the class.
    /// </summary>
    static RollRoadWay(){
        int CNTS = ROADWAYS.Length;
        VACUITY = GetBLOCK(0,0,0,false);

        SOURCES = SharedList<RollData.BLOCK>.GetList();

        SINGLEWAYS = new List<RollData.BLOCK>(CNTS);
        for(int i=0;i<CNTS;i++){
            var BLK = GetBLOCK(0,0,ROADWAYS[i],false);
            SINGLEWAYS.Add(BLK);
        }

        mNoSolverIndex = SharedList<int>.GetList();
        mGain3StarIndex = SharedList<int>.GetList();
        mGainRoadSel = SharedList<int>.GetList();
        mVec2WalkOver = SharedList<RollPoint>.GetList();
    }

    /// <summary>
    /// Resets the shared state for a new level; the toy bar restarts first, then the lists are
    /// emptied and SOURCES is reseeded.
    /// </summary>
    public static void Restart(){
        RollToyBar.CoRestart();
        SOURCES.Clear();
        mGain3StarIndex.Clear();
        mNoSolverIndex.Clear();
        mVec2WalkOver.Clear();

        Array.Clear(VEHICLES,0,50);

        int CNT = SINGLEWAYS.Count;
        for(int i=0;i<CNT;i++){
            // The same BLOCK objects from SINGLEWAYS are re-added each time, so a change made
            // through SOURCES also shows in later restarts.
            SOURCES.Add(SINGLEWAYS[i]);
        }
    }
    
    public static bool IsHaveStar(int index2){
        return mGain3StarIndex.Contains(index2);
    }
    
    public static int GetIsVehicle(int index2){
        return VEHICLES[index2];
    }
    
    public static bool NoSolverRoad(int index2){
        return mNoSolverIndex.Contains(index2);
    }
    
    /// <summary>
    /// Returns the position of the first block whose orientation matches, ignoring the gate flag,
    /// or -1; right after Restart, GetIsIndex(26) gives 6.
    /// </summary>
    public static int GetIsIndex(int pipeFinal){
        int CNT = SOURCES.Count;
        for(int i=0;i<CNT;i++){
            var BLK = SOURCES[i];
            if(BLK.pipeOrientation==pipeFinal){
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Adds a block only if no existing one has the same orientation and gate flag, so each pair
    /// appears at most once.
    /// </summary>
    public static void AddRoad(int pipeFinal, bool isGate){
        int CNT = SOURCES.Count;
        for(int i=0;i<CNT;i++){
            var BLK = SOURCES[i];
            if(BLK.pipeOrientation==pipeFinal && BLK.isValveGate==isGate){
                return;
            }
        }
        
        SOURCES.Add(GetBLOCK(0,0,pipeFinal,isGate));
    }
    
    /// <summary>
    /// Same pair match as AddRoad; a miss returns the shared VACUITY block rather than null.
    /// </summary>
    public static RollData.BLOCK GetIsBLOCK(int pipeFinal,bool isGate){
        int CNT = SOURCES.Count;
        for(int i=0;i<CNT;i++){
            var BLK = SOURCES[i];
            if(BLK.pipeOrientation==pipeFinal && BLK.isValveGate==isGate){
                return BLK;
            }
        }
        return VACUITY;
    }
    
    /// <summary>
    /// Builds a block at the given cell whose starting and final orientation are both pipeFinal,
    /// with every other flag cleared and counters at zero.
    /// </summary>
    static RollData.BLOCK GetBLOCK(int xFinal,int yFinal,int pipeFinal,bool isGate)
    {
        var BLK = new RollData.BLOCK
        {
            x = xFinal,
            y = yFinal,
            isHome = false,
            isDestination = false,
            isLocked = false,
            canRotate = false,
            orientationFinal = pipeFinal,
            pipeOrientation = pipeFinal,
            gainStar = false,
            gainStar2 = false,
            isDoubleBall = false,
            isValveGate = isGate,
            spaceVehicle = 0,
            health = 0
        };
        return BLK;
    }
    
    /// <summary>
    /// Picks random distinct SOURCES indices until mGainRoadSel holds five; entries already present
    /// count toward the five, and the loop ends only once five distinct indices exist, so SOURCES
    /// needs at least five blocks.
    /// </summary>
    public static void RandomRoadFill()
    {
        int CNT = SOURCES.Count;
        int selectedCount = mGainRoadSel.Count;
        while(selectedCount<5){
            int pick = UnityEngine.Random.Range(0,CNT);
            if(mGainRoadSel.Contains(pick)==false){
                mGainRoadSel.Add(pick);
                selectedCount = mGainRoadSel.Count;
            }
        }
    }

    /// <summary>
    /// Fills list with the distinct grid indices of the reach path, first path then the optional
    /// second; each cell maps to x*lvSize+y, so on a size-6 board cell (2,3) becomes 15.
    /// </summary>
    public static void CacheWalkIndex(ref SharedList<int> list,int lvSize,RollData.PathXY reachPath)
    {
        // The list is emptied first, so earlier contents never carry over.
        list.Clear();
        
        int gridIndex = 0;
        int CNTp = reachPath.sx.Length;
        for(int i=0;i<CNTp;i++){
            int xF=reachPath.sx[i];
            int yF=reachPath.sy[i];
            gridIndex = xF*lvSize+yF;
            if(list.Contains(gridIndex)==false){
                list.Add(gridIndex);
            }
        }
        
        // Cells shared by both paths were already added in the first loop and are skipped here by
        // the Contains check.
        if(reachPath.HaveSecondPath){
            CNTp = reachPath.zx.Length;
            for(int i=0;i<CNTp;i++){
                int xF=reachPath.zx[i];
                int yF=reachPath.zy[i];
                gridIndex = xF*lvSize+yF;
                if(list.Contains(gridIndex)==false){
                    list.Add(gridIndex);
                }
            }
        }
    }

    /// <summary>
    /// Records a visited cell once; the linear scan keeps duplicates out, and CoGameClear uses the
    /// count to size its delay.
    /// </summary>
    public static void AddWalkOver(int x,int y){
        int CNT = mVec2WalkOver.Count;
        for(int i=0;i<CNT;i++){
            var point = mVec2WalkOver[i];
            if(point.x==x && point.y==y){
                return;
            }
        }
        mVec2WalkOver.Add(new RollPoint(x,y));
    }

    /// <summary>
    /// Takes a walk-over object from the prefab pool under parent, sets its texture source, and if
    /// a glow component exists applies the edge color and reloads the texture so the color takes
    /// effect.
    /// </summary>
    public static GameObject CreateWalkOver(GameObject parent,string file,Color edgeColor)
    {
        var go = PrefabPoolExtensions.SpawnGameObject(parent,"addons/rollfun/RollWalkOver");
        var tex2d = go.X_GetComponent<NGUILazyTexture>();
        if(tex2d!=null){
            tex2d.fileUri = file;
        }
        var tex2dGlow = go.X_GetComponent<NGUIGlowTexture>();
        if(tex2dGlow!=null){
            tex2dGlow.mEdgeColor = edgeColor;
            tex2dGlow.RetryTexture();
        }
        return go;
    }
}

public class RollPuzzle : MonoBehaviour
{
	/// <summary>
	/// Board driven by this screen; Awake takes it from demoBoard, and most methods assume it is
	/// set.
	/// </summary>
	internal RollBoard mBoard;

    public GameObject bottomPosition;
	public GameObject topPosition;

    public GameObject Container;

    public GameObject demoBoard;
	public GameObject pathBoard;
    public GameObject dashBoard;
	public GameObject TutoBoard;
	public GameObject ToyBoard;
	public GameObject TutoStar;
	public GameObject TutoCombat;
    public GameObject TutoScale;
	internal RollToyBar mToyControl;
	internal RollTutorial mTutoControl;

    [NonSerialized]
    private StretchedSticker mSticker;
    [NonSerialized]
    private UIWidget mDragControl;
    [NonSerialized]
    private Transform mTrans = null;

	internal Transform mDashTrans;
	/// <summary>
	/// Set by ClickGameUndo so that the next OnMove call skips the tutorial's move check.
	/// </summary>
	internal bool undoSoon;
	internal bool mIsTutorial;
	
	/// <summary>
	/// Live hint overlay objects; null when none are shown, built only by ApplyCacheToLive(true).
	/// </summary>
	internal List<GameObject> mOverlayPaths;	
	/// <summary>
	/// Reach path for the loaded level, read from RollGlobal in LoadLevel; when null no hint
	/// overlays can be built.
	/// </summary>
	internal RollData.PathXY mReachPathXY = null;
	internal static bool clearState = false;
	
	/// <summary>
	/// Kept with auto-kill off so it can be checked and stopped when overlays are shown again.
	/// </summary>
	internal Sequence mDashSeqs = null;

    public static string libName = "RollPuzzle";

    // ---------------------------------------------------
    public static RollPuzzle main
    {
        get;
        private set;
    }

    /// <summary>
    /// Removes every hint overlay without building new ones.
    /// </summary>
    public static void ClearOverlayPathAll()
    {
        if (main == null)
        {
            return;
        }
        
        main.ApplyCacheToLive(false);
    }

    public static void ClickCheckPath()
    {
        if (main == null)
        {
            return;
        }

        if (main.mBoard != null)
        {
            main.mBoard.CheckPath();
        }
    }
	
	/// <summary>
	/// Undoes the most recent move from RollDirector history, if any, unless the board is already
	/// cleared.
	/// </summary>
	public static void ClickGameUndo()
	{
		var main = RollPuzzle.main;
		if(main==null){
			return;
		}
		
		if(main.mBoard.GetStateIsClear){
			return;
		}
		
		int HisCount = RollDirector.mHistory.Count;
		if(HisCount > 0){
			var hisTyp = RollDirector.mHistory[HisCount-1];
			
			// Set before PlzUndo so that OnMove consumes the flag rather than passing the undone
			// move to the tutorial.
			main.undoSoon = true;
			if(RollTutorial.IsOnTutorial){
				// The tutorial steps back together with the board while a tutorial is running.
				main.mTutoControl.StepBack();
			}
			main.mBoard.PlzUndo(hisTyp,true);
			
			// The history entry is removed only after the board has replayed its undo.
			RollDirector.mHistory.RemoveAt(HisCount-1);
		}
	}

    void Awake()
    {
        // Becomes the shared instance, replacing any earlier one.
        main = this;
		
		mDashTrans = this.dashBoard.transform;
		dashBoard.SetActive(false);
		
        // The board must be found before the toy bar is initialised further down, since InitToy
        // receives it.
        mBoard = demoBoard.X_GetComponent<RollBoard>();

        if (mBoard != null)
        {
			mBoard.editorBoard = false;
			mBoard.demoBoard = false;
			
			// The three star objects under TutoStar are handed to the board by child name.
			mBoard.mGain3Star[0] = M5UIPrefs.GO_FindCall_X(this.TutoStar,"star1");
			mBoard.mGain3Star[1] = M5UIPrefs.GO_FindCall_X(this.TutoStar,"star2");
			mBoard.mGain3Star[2] = M5UIPrefs.GO_FindCall_X(this.TutoStar,"star3");
            mBoard.CreateIsVacuityTile();
            
            mBoard.mDashBound = dashBoard;
            var dashLineGo = M5UIPrefs.GO_FindCall_X(dashBoard,"0");
            if(dashLineGo!=null){
                mBoard.mDashLine = dashLineGo.X_GetComponent<DashBound>();
            }
        }

        mTrans = this.transform;
        mTrans.localPosition = Vector3.zero;

        mDragControl = this.X_GetComponent<UIWidget>();

        mTutoControl = TutoBoard.X_GetComponent<RollTutorial>();
        mTutoControl.ResetTuto();

        mToyControl = ToyBoard.X_GetComponent<RollToyBar>();
        mToyControl.InitToy(mBoard);

        if (this.Container!=null)
        {
            this.mSticker = this.Container.X_GetComponent<StretchedSticker>();
            if (this.mSticker !=null)
            {
                bool runOnce = mSticker.runOnlyOnce;
                // DoSticker runs after the container is stretched, once or on every stretch as the
                // sticker's runOnlyOnce setting decides.
                mSticker.AddOnAfterStretched(new EventDelegate.Callback(DoSticker), runOnce);
            }
        }
    }

    void OnDestroy()
    {
        main = null;
    }
	
	/// <summary>
	/// Resets tutorial and undo state, loads or creates the board for the level, clears old
	/// overlays and fetches the level's reach path before hooking the board callbacks.
	/// </summary>
	public void LoadLevel(string packageName,int levelIndex,int lastWalkCount,bool isTuto=false)
	{
        RollBall.StopSoundExternal();

        clearState = false;
        ResetTuto();

		mIsTutorial = isTuto;
		undoSoon = false;
		
		var rblk = RollGlobal.GetBlockInfo(packageName,levelIndex);
		// A level with a home block loads with a callback that sets up the tutorial; otherwise the
		// board is created without one.
		if(rblk.GetHome()!=null){
			mBoard.LoadLevel(rblk,isTuto,OnCompleteLoadLevel);
		}else{
			mBoard.CreateLevel(rblk);
		}

        mBoard.mInitWalkingCount = lastWalkCount;
		
		mReachPathXY = RollGlobal.GetReachPathCustom(levelIndex);
		// Drops any overlays left from the previous level; passing false never builds new ones.
		ApplyCacheToLive(false);
        var pathTran = pathBoard.transform;
        // The overlay layer is scaled to the tile zoom so overlays line up with the board.
        pathTran.localScale = Vector3.one * RollTile.zoom;

		if(mReachPathXY != null){
            M5UI2DParent.CallOnEvent("BLOCKFUN_WALKING",0);
		}
		
		// These are static on RollBoard, so each load points them at this instance again,
		// replacing earlier handlers.
		RollBoard.OnPathComplete = OnPathComplete;
		RollBoard.OnGameClear = OnGameClear;
		RollBoard.OnMove = OnMove;
	}
	
	void OnCompleteLoadLevel()
	{
		if(mIsTutorial)
		{
			mTutoControl.mBoard = mBoard;
            M5UI2DParent.CallOnEvent("BLOCKFUN_INIT_TUTORIAL");
		}
	}
	
	/// <summary>
	/// Called by the board for each move; a pending undo is consumed here and not reported to the
	/// tutorial.
	/// </summary>
	void OnMove(string hisStr){
		if(undoSoon){
			undoSoon = false;
		}else if(RollTutorial.IsOnTutorial){
			mTutoControl.DetectMove(hisStr);
		}
	}
	
	void ResetTuto(){
		RollTutorial.mHistory = null;
		RollTutorial.force = false;
		mTutoControl.ResetTuto();
	}
	
	void OnPathComplete(){
		ResetTuto();
	}
	
	/// <summary>
	/// Stops all balls and flashes visited cells before telling the UI whether the puzzle was
	/// cleared or failed.
	/// </summary>
	void OnGameClear(bool clear){
		mBoard.StopBallsAll();
		mBoard.FlashWalkOver(pathBoard);

        if (clear){
			M5UI2DParent.CallOnEvent("BLOCKFUN_PUZZLE_CLEARED");
		}else{
			M5UI2DParent.CallOnEvent("BLOCKFUN_PUZZLE_FAILED");
		}
	}
	
	public float ClearAnimation()
	{
		return CoGameClear();
	}
	
	/// <summary>
	/// Breaks away every unvisited tile and returns how long the clear animation lasts, in seconds.
	/// </summary>
	float CoGameClear()
	{
		var list = SharedList<RollTile>.GetList();
		
		mBoard.GetNonVisitedTiles(ref list);

		// With no unvisited tiles and no walk-over cells the delay stays at 0.64.
		float delays = 0.64f;
		int nonVisitedCount = list.Count;
		if(nonVisitedCount > 0)
		{
            delays = 0.38f;

			for(int i=0;i<nonVisitedCount;i++)
			{
                var tile = list[i];
                tile.BreakAway();
                tile.SwitchOverlay(true, 8);
                tile.mDisappear = true;
			}
		}
		
        int walkOverCount = RollRoadWay.mVec2WalkOver.Count;
		if(walkOverCount > 0){
			if(nonVisitedCount > 0){
				// Example: 3 unvisited tiles and 10 walk-over cells give 0.38 + 10*0.02 + 1.2 =
				// 1.78; with no unvisited tiles the same 10 cells give 1.4.
				delays += walkOverCount*0.02f + 1.2f;
			}else{
				delays = walkOverCount*0.02f + 1.2f;
			}
		}
		// The pooled list goes back to the pool only after its count has been read.
		SharedList<RollTile>.PutList(list);
		
		return delays;
	}
	
	/// <summary>
	/// Spawns one overlay per path cell whose orientation value is 10 or less, placed at the cell
	/// position plus an offset for that orientation, and records each in mOverlayPaths.
	/// </summary>
	void ApplyReachToPathOverlay(int BoardSize,SharedList<Vector2> list)
	{
        // One orientation per list entry, read by the same index i below.
        int[] orientation = RollPathOverlay.GetOrientationArray(list);

        int count = list.Count;
        for (int i = 0; i < count; i++)
        {
            int x = (int)list[i].x;
            int y = (int)list[i].y;
            int ori = orientation[i];
            if (ori <= 10)
            {
                var reachOffset = (Vector2)RollTile.GetOverReachPos(ori);
                var pos = RollTile.GetPos(x, y, BoardSize);
                var posNgui = new Vector3(pos.x + reachOffset.x, pos.y + reachOffset.y, 0.0F);

                var go = RollPathOverlay.Create(this.pathBoard);
                go.transform.localScale = Vector3.one * 0.7f;
                go.transform.localPosition = posNgui;
                var rpo = go.X_GetComponent<RollPathOverlay>();
                rpo.Init(x, y, BoardSize, ori);

                // mOverlayPaths must already exist; ApplyCacheToLive(true) creates it before
                // calling here.
                this.mOverlayPaths.Add(go);
            }//end if
        }
	}
	
	public bool GetIsOverlayPaths(){
		return mOverlayPaths!=null && mOverlayPaths.Count>0;
	}
	
	/// <summary>
	/// Always recycles current overlays and nulls the list; with final true and a reach path
	/// present it rebuilds overlays from both paths and starts their animation.
	/// </summary>
	void ApplyCacheToLive(bool final)
	{
        if (mOverlayPaths != null && mOverlayPaths.Count > 0)
        {
            int CNT = mOverlayPaths.Count;
            for (int i = 0; i < CNT; i++)
            {
                var go = mOverlayPaths[i].gameObject;
                go.GreenRecycle();
            }
            mOverlayPaths.Clear();
            mOverlayPaths = null;
        }

        if (mReachPathXY == null)
        {
            return;
        }
        
        // Passing false stops here, so clearing never builds overlays.
        if (final)
        {
            int BoardSize = mBoard.mCellSize;

            mOverlayPaths = new List<GameObject>();

            var list = SharedList<Vector2>.GetList();
            Vector2Int vec2 = Vector2Int.zero;

            list.Clear();
            int count = mReachPathXY.sx.Length;
            for (int i = 0; i < count; i++)
            {
                vec2.x = mReachPathXY.sx[i];
                vec2.y = mReachPathXY.sy[i];
                list.Add(new Vector2(vec2.x, vec2.y));
            }

            ApplyReachToPathOverlay(BoardSize, list);

            //second path
            if (mReachPathXY.HaveSecondPath)
            {
                list.Clear();
                count = mReachPathXY.zx.Length;
                for (int i = 0; i < count; i++)
                {
                    vec2.x = mReachPathXY.zx[i];
                    vec2.y = mReachPathXY.zy[i];
                    list.Add(new Vector2(vec2.x, vec2.y));
                }

                // Second-path overlays go into the same list, after the first path's, so they
                // animate afterwards.
                ApplyReachToPathOverlay(BoardSize, list);
            }

            SharedList<Vector2>.PutList(list);

            if (mOverlayPaths != null && mOverlayPaths.Count > 0)
            {
                CoShowOverlayPaths();
            }
        }
	}
	
	/// <summary>
	/// Fades the overlays one after another, in list order, after a 0.28-second delay.
	/// </summary>
	void CoShowOverlayPaths()
	{
		// A sequence still running from an earlier hint is completed and killed, so two sequences
		// never drive the same sprites.
		if(mDashSeqs != null && mDashSeqs.IsActive()){
			DOTween.Complete(pathBoard);
			mDashSeqs.Kill();
			mDashSeqs = null;
		}

		mDashSeqs = DOTween.Sequence().SetTarget(pathBoard);
        
		mDashSeqs.SetAutoKill(false).SetDelay(0.28f);

		int count = mOverlayPaths.Count;
		for(int i=0;i<count;i++)
		{
			var item = mOverlayPaths[i];
            var ro = item.X_GetComponent<RollPathOverlay>();
            // Each fade is appended, so it starts when the previous one ends; with 10 overlays the
            // fades take 10 * 0.12 = 1.2 seconds after the delay.
            mDashSeqs.Append(ro.mPathSpr.DOSpriteFade(0.42f,0.12f));
		}
        
        mDashSeqs.PlayForward();
	}
	
	/// <summary>
	/// Shows a floating number at a tile: positive values in white, zero or negative in red, rising
	/// 188 units over 2 seconds while fading out.
	/// </summary>
	public static void GenCombatText(GameObject GO_TILE,int value){
		if(RollPuzzle.main==null){
			return;
		}
		
		var puzzle = RollPuzzle.main;
		var GO = PrefabPoolExtensions.SpawnGameObject(puzzle.TutoCombat,"addons/rollfun/CombatText");
		var label = GO.X_GetComponent<UILabel>();
		
		if(label!=null){
			label.alpha = 1f;
			if(value>0){
				label.text = value.X_IntToString();
				label.color = Color.white;
			}else{
				label.text = value.X_IntToString();
				label.color = Color.red;
			}
			var vecItem = GO_TILE.transform.position;
			var item = puzzle.TutoCombat.transform;
			// The tile's world position is converted into TutoCombat's local space, since the
			// label is parented there.
			var vecLocal = item.InverseTransformPoint(vecItem);
			GO.transform.localPosition = vecLocal;
			
			var tpos = GO.X_GetComponent<TweenPosition>();
			if(tpos!=null){
				tpos.to = vecLocal + new Vector3(0,188,0);
				tpos.duration = 2f;
				tpos.from = vecLocal;
                tpos.method = UITweener.Method.EaseInOut;
				tpos.ResetToBeginning();
				tpos.PlayForward();
			}
			
			var alpha = GO.X_GetComponent<TweenAlpha>();
			if(alpha!=null){
				alpha.to = 0;
				alpha.duration = 0.87f;
				alpha.from = 1;
				alpha.delay = 0.18f;
				alpha.ResetToBeginning();
				alpha.PlayForward();
				// The label returns to the pool when the alpha tween finishes, at 0.18 + 0.87 =
				// 1.05 seconds, before the position tween ends.
				alpha.SetOnFinished(()=>{
					PrefabPoolExtensions.GreenRecycle(GO);
				});
			}
		}
	}

    void Start()
    {
    }

    void Update()
    {
    }
    
    /// <summary>
    /// Places the puzzle after the container is stretched, centring it between the top and bottom
    /// markers and scaling the tutorial layers by the footer zoom.
    /// </summary>
    void DoSticker()
    {
        if (mSticker == null)
        {
            mSticker = this.Container == null ? 
                null : Container.X_GetComponent<StretchedSticker>();        
        }

        int topYMargin = 2;
        if (Container != null && mSticker != null)
        {
            var tran = Container.transform;
            var scale = tran.localScale;

            float rawWidth = mSticker.rawWidth;
            topYMargin = 8 + Mathf.RoundToInt(rawWidth * scale.x);
        }else{
            // Without both a container and its sticker there is nothing to measure, so layout is
            // skipped.
            return;
        }

        // re-calc mTrans
        if (mDragControl != null)
        {
            float zoomScale = BlocksFooter.zoom;
            
            // Reset to zero first so the markers are measured in an unshifted local space.
            mTrans.localPosition = Vector3.zero;
            
            var pos0 = mTrans.InverseTransformPoint(this.topPosition.transform.position);
            var posBot = mTrans.InverseTransformPoint(this.bottomPosition.transform.position);
            // Height between the markers, rounded up.
            int heighty = Mathf.CeilToInt(pos0.y-posBot.y);//目前高度
            int picTop = Mathf.CeilToInt(pos0.y) - heighty/2;//原本板面最上到像素距離(像素單位)
            // An odd top value is raised by one; example: top 301.2 and bottom -200 give height
            // 502 and picTop 302 - 251 = 51, which becomes 52.
            if((picTop & 1)==1){
                picTop++;
            }
            
            var tutoScaleTrans = TutoScale.transform;
            tutoScaleTrans.localScale = new Vector3(zoomScale,zoomScale,1f);
            
            mTrans.localPosition = new Vector3(pos0.x,picTop,0);
            
            var tutoTrans = TutoBoard.transform;
            tutoTrans.localScale = new Vector3(zoomScale,zoomScale,1f);
            
            // The markers are hidden once they have been used for measurement.
            topPosition.gameObject.SetActive(false);
            bottomPosition.gameObject.SetActive(false);
        }

    }
    
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_LoadLevel(IntPtr L)
    {
        if (main == null)
        {
            return 0;
        }

        int index = LuaRgsHelper.Get<int>(1);
        int lastWalk = LuaRgsHelper.Get<int>(2);
        bool isTuto = false;

        if (LuaRgsHelper.IsType(3, typeof(bool))){
            isTuto = LuaRgsHelper.Get<bool>(3);
        }
        int gameType = 0;
        if (LuaRgsHelper.IsType(4, typeof(int))){
            gameType = LuaRgsHelper.Get<int>(4);
        }
        // The game type is narrowed to a byte before the cast, so only its low 8 bits are kept;
        // 257 becomes 1.
        RollGameMode.mGameInt = (RollGameType)(byte)gameType;

        main.LoadLevel(RollGlobal.mPackageName, index, lastWalk, isTuto);

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClickGameUndo(IntPtr L)
    {
        RollPuzzle.ClickGameUndo();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClearAnimation(IntPtr L)
    {
        float ret = RollPuzzle.main.ClearAnimation();
        LuaRgsHelper.Put<float>(ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClickUseHint(IntPtr L)
    {
        if (RollTutorial.IsOnTutorial)
        {
            LuaRgsHelper.Put(0);
            return 1;
        }

        if (RollPuzzle.main == null)
        {
            LuaRgsHelper.Put(0);
            return 1;
        }

        if (RollPuzzle.main.mBoard.GetStateIsClear)
        {
            LuaRgsHelper.Put(0);
            return 1;
        }

        // A second hint is refused until ClearOverlayPath removes the current overlays.
        if (RollPuzzle.main.GetIsOverlayPaths())
        {
            LuaRgsHelper.Put(0);
            return 1;//外界給屏蔽
        }

        RollPuzzle.main.ApplyCacheToLive(true);
        LuaRgsHelper.Put(1);

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClearOverlayPath(IntPtr L)
    {
        RollPuzzle.ClearOverlayPathAll();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClickCheckPath(IntPtr L)
    {
        RollPuzzle.ClickCheckPath();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_GetHistoryCount(IntPtr L)
    {
        int ret = RollDirector.HistoryCount();
        LuaRgsHelper.Put(ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_GetIsTutoLevel(IntPtr L)
    {
        string packageName = LuaRgsHelper.Get<string>(1);
        int index = LuaRgsHelper.Get<int>(2);
        var tutoSteps = RollTutorial.GetLevelTutos(packageName,index);
        if (tutoSteps != null) {
            LuaRgsHelper.Put(tutoSteps.Count > 0);
        }else{
            LuaRgsHelper.Put(false);
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_StartTuto(IntPtr L)
    {
        if (RollPuzzle.main == null)
        {
            return 0;
        }

        var main = RollPuzzle.main;
        if (main.mIsTutorial)
        {
            int index = LuaRgsHelper.Get<int>(1);
            string packageName = RollGlobal.mPackageName;
            main.mTutoControl.InitTuto(packageName, index, false);
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClickSwitchBatch(IntPtr L)
    {
        var toyBar = RollToyBar.instance;
        if (toyBar == null)
        {
            return 0;
        }

        toyBar.SetTuto(toyBar.mToyHint.mBoard);

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_GetBookFont(IntPtr L)
    {
        string text = LuaRgsHelper.Get<string>(1);
        if (text.CompareTo("WORDART-1001") == 0){
            LuaRgsHelper.Put(GameResident.WORDART1001);
        }else if (text.CompareTo("WORDART-1004") == 0)
        {
            LuaRgsHelper.Put(GameResident.WORDART1004);
        }else{
            LuaRgsHelper.PutNil();
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_ClickCombatText(IntPtr L)
    {
        var GO_TILE = LuaRgsHelper.GetGameObject(1);
        if (GO_TILE != null) {
            int combat = LuaRgsHelper.Get<int>(2);
            RollPuzzle.GenCombatText(GO_TILE, combat);
        }
        
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TOLUA_GetIsStateClear(IntPtr L)
    {
        if (RollPuzzle.main == null)
        {
            LuaRgsHelper.Put(false);
            return 1;
        }

        var main = RollPuzzle.main;
        LuaRgsHelper.Put(main.mBoard.GetStateIsClear);

        return 1;
    }

    /// <summary>
    /// Binds each TOLUA_ function under the library name; the string keys are the names Lua calls.
    /// </summary>
    public static void Register(IntPtr L)
    {
        using (var rgs = LuaRgsHelper.RgsM(libName))
        {
            //method
            LuaRgsHelper.FunctionX("ClearAnimation", TOLUA_ClearAnimation);
            //基本功能
            LuaRgsHelper.FunctionX("LoadLevel", TOLUA_LoadLevel);
            LuaRgsHelper.FunctionX("ClickUseHint", TOLUA_ClickUseHint);
            LuaRgsHelper.FunctionX("ClearOverlayPath", TOLUA_ClearOverlayPath);
            LuaRgsHelper.FunctionX("ClickCheckPath", TOLUA_ClickCheckPath);
            LuaRgsHelper.FunctionX("ClickGameUndo", TOLUA_ClickGameUndo);
            LuaRgsHelper.FunctionX("ClickSwitchBatch", TOLUA_ClickSwitchBatch);
            LuaRgsHelper.FunctionX("ClickCombatText", TOLUA_ClickCombatText);
            //基本功能
            LuaRgsHelper.FunctionX("StartTutorial", TOLUA_StartTuto);
            LuaRgsHelper.FunctionX("GetHistoryCount", TOLUA_GetHistoryCount);
            LuaRgsHelper.FunctionX("GetIsTutoLevel", TOLUA_GetIsTutoLevel);
            //功能
            LuaRgsHelper.FunctionX("GetBookFont", TOLUA_GetBookFont);
            LuaRgsHelper.FunctionX("GetIsStateClear", TOLUA_GetIsStateClear);
        }
    }
}
