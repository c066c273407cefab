/*
 * Holds one cell of a puzzle board in which a ball rolls through pipe pieces. Each tile stores its
 * grid position, its pipe shape (Path) and facing (mDirInt), a bit set of home, destination,
 * rotate and lock flags, and extras such as stars, a vehicle number, health and valve state. Awake
 * caches the child sprites. Init, InitVacuity or InitToy then start from ResetInternal and fill
 * state from a RollData.BLOCK or from RollRoadWay, and ApplySprite turns that state into sprite
 * file names and child visibility. CanEnter, GetExitDir and GetPathArray each turn the entry side
 * into the shape's canonical frame through GetReachDirInt before testing it. NGUI press, drag and
 * click events carry the tile under DragDropRoot or ask the board to rotate it, and GetBLOCK
 * writes state back in the numeric codes Init reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameMod;


public class RollTile : MonoBehaviour
{
	/// <summary>
	/// Shape of the pipe on the cell. These byte values are what GetPathInt returns and what
	/// Interchange and SetExternalShape cast back; they are not the 0–26 orientation codes that
	/// Init's switch reads.
	/// </summary>
	public enum Path : byte
	{
		NONE = 0,
		STRAIGHT = 1,
		BEND = 2,
		HALF = 3,
		CROSS = 4,
		DUALBEND = 5,
		BLANK = 6,
		BEND2 = 7,
		BEND3 = 8,
		CROSSROAD = 9,
		VACUITY = 99,
	}
	
	/// <summary>
	/// Bit flags packed into mProp, and a tile can carry several at once; a home tile set up by
	/// Init holds P_BEGIN | P_FIXED = 1 + 8 = 9.
	/// </summary>
	internal const int P_BEGIN   = (1 << 0);
	internal const int P_END     = (1 << 1);
	internal const int P_ROTATE  = (1 << 2);
	internal const int P_FIXED   = (1 << 3);  // lock
	internal const int P_DOUBLE  = (1 << 4);  // two ball
	/// <summary>
	/// Equals the VACUITY path value 99, so unlike the constants above it is not a single bit.
	/// </summary>
	internal const int P_VACUITY = (byte)Path.VACUITY;

	// Cache;
	internal static List<RollTile> draggedItems = new List<RollTile>();
	/// <summary>
	/// Overlay texture paths; index 2 is read for vacuity cells, 3 for stirless and 4 for gateway.
	/// </summary>
	internal static string[] EditorSpr = new string[]{
		"png/block-ball",
		"png/block-stirless-pink",
		"png/block-stirless",
		"png/block-stirless-red",
		"png/block-stirless-blue"
	};
	/// <summary>
	/// ToggleVehicleSprite indexes this directly by the vehicle number, so HaveVehicle values must
	/// stay within 0 to 8.
	/// </summary>
	internal static string[] VehicleUri = new string[]{
		"png/block-0",
		"png/block-g-vehicle-1",
		"png/block-g-vehicle-2",
		"png/block-g-vehicle-3",
		"png/block-0",		// reserve.
		"png/block-0",
		"png/block-0",
		"png/block-0",
		"png/block-0"
	};
	/// <summary>
	/// ToggleValveSprite uses index 0 for locked tiles and index 1 for all others.
	/// </summary>
	internal static string[] VALVEUri = new string[]{
		"valve-g-vertical",
		"valve-y-vertical"
	};
	internal static float zoom = 1f;

	// Puzzle;
	internal int x;
	/// <summary>
	/// Grid column (x) and row (y). GetIsIndex folds them into one number, Top and Down step y by
	/// -1 and +1, and GetPos draws larger y lower on screen.
	/// </summary>
	internal int y;
	/// <summary>
	/// -1 means no toy slot; GetIsHaveToy needs mHaveToy and an index of 0 or more.
	/// </summary>
	internal int mToyIndex   = -1;
	internal int mRoadIndex  = -1;
	
	// Path Info;
	int mProp;
	/// <summary>
	/// Base depth of the tile sprite, captured in ResetInternal; SwitchOverlay raises the sprite
	/// above it and later restores it.
	/// </summary>
	int mBoxDepth;
	/// <summary>
	/// Together with mDirInt this is the whole pipe layout; most queries below test mPath first and
	/// then branch on mDirInt.
	/// </summary>
	Path mPath;
	int mStarToggle;

	/// <summary>
	/// Flags behind HaveStar and HaveStar2, whose setters also show or hide the matching sprite.
	/// </summary>
	bool mHavestar;
	bool mHavestar2;
	/// <summary>
	/// ResetInternal does not clear this, so it keeps the value from the last InitToy or
	/// InitVacuity; Init reads it to decide where stars and vehicles come from.
	/// </summary>
	internal bool mHaveToy;
	internal bool mIsStirless;
	internal bool mIsGateWay;
	internal bool mIsDoubleBall;
	/// <summary>
	/// Facing of the shape; RotateDir steps it through four integer values modulo 4.
	/// </summary>
	internal RollDirInt mDirInt;
	internal bool mInitValveGate;
	internal bool mIsValveGate;
	internal bool mIsStarAnimation;
	internal bool mIsStarAnimation2;
	/// <summary>
	/// Four slots indexed by a facing's integer value; SuspensionStar marks one for BEND tiles and
	/// GainStar clears all four.
	/// </summary>
	internal bool[] mHaveStarPos;
	internal bool mVisited;
	internal RollBoard mBoard;
	internal int mInitHealth;
	internal int mHealth;
	/// <summary>
	/// Vehicle number, also the index into VehicleUri; assign it through HaveVehicle so the sprite
	/// follows.
	/// </summary>
	internal int mIsVehicle;
    /// <summary>
    /// Update adds this much to mRollAngle per second while the tile falls away.
    /// </summary>
    internal const float ROT_SPEED = 10f;
	internal bool mBarrelThrow;
	/// <summary>
	/// While true, Update animates the tile falling and spinning until it passes below -700 and is
	/// recycled.
	/// </summary>
	internal bool mDisappear;
	internal float mRollAngle;

	/// <summary>
	/// Set by StartDragging and cleared by StopDragging or OnPress; OnDisable uses it to end a drag
	/// that is still active.
	/// </summary>
	[NonSerialized] protected bool mIsDragging = false;
	[NonSerialized] protected bool mPressed = false;     // If the object is currently being pressed.
	
	internal Transform mValveTrans;
	internal UISprite mValveSpr;
	/// <summary>
	/// Main pipe texture from the "Tile2" child; ResetInternal, ApplySprite and SwitchSize use it
	/// without a null check.
	/// </summary>
	internal NGUILazyTexture mSprite;
	/// <summary>
	/// Overlay for the stirless, gateway and vacuity states, drawn with the EditorSpr textures.
	/// </summary>
	internal NGUILazyTexture mStillSpr;
	internal NGUILazyTexture mVehicleSpr;
	internal Transform mRotateTrans;
	internal UISprite mRotateSpr;
	internal UISprite mStarSpr;
	internal Transform mStarTrans;
	internal UISprite mStarSpr2;
	internal Transform mStar2Trans;
	internal GameObject mBallset;
	/// <summary>
	/// Tile edge in pixels. It converts the unit-square offsets of GetPos, GetCounterPos and
	/// GetOverReachPos, so 0.268 of a tile becomes 0.268 * 132 = 35.376 pixels.
	/// </summary>
	internal const float PixelSizeF = 132f;
	/// <summary>
	/// Fall velocity used by Update; ResetInternal seeds it with a random sideways part.
	/// </summary>
	internal Vector3 mVelocity = Vector3.zero;
	/// <summary>
	/// Last scale tween started by Pop, kept so a new Pop or GreenRecycle can stop it first.
	/// </summary>
	internal TweenScale mPopTween;
	internal Transform mTrans;

	/// <summary>
	/// Returns a pooled tile to a neutral state before each Init variant: it clears flags, stars,
	/// health and path, hides every optional child, and resets colours and scales. It uses the
	/// references cached in Awake without null checks. It leaves x, y, mBoard, mHaveToy,
	/// mIsGateWay, mIsVehicle and the toy and road indexes as they were.
	/// </summary>
	void ResetInternal()
	{
        this.mDirInt = RollDirInt.NONE;
		this.mProp = 0;
        this.mHaveStarPos = new bool[4];
        this.mHavestar = false;
        this.mHavestar2 = false;
        this.mPath = Path.NONE;
		this.mSprite.color = Color.white;
		// Captures the current sprite depth as the base, so a depth that SwitchOverlay left raised
		// becomes the new base.
		this.mBoxDepth = this.mSprite.depth;
        this.mSprite.gameObject.SetActive(false);

        this.mRotateSpr.color = Color.white;
        this.mRotateSpr.gameObject.SetActive(false);

		this.mStarSpr.color = Color.white;
        this.mStarSpr.gameObject.SetActive(false);
        this.mStarTrans.localScale = Vector3.one;

		this.mStarSpr2.color = Color.white;
        this.mStarSpr2.gameObject.SetActive(false);
        this.mStar2Trans.localScale = Vector3.one;

		this.mValveTrans.localScale = Vector3.one;
        this.mValveTrans.gameObject.SetActive(false);

        this.mBallset.gameObject.SetActive(false);
		this.mStillSpr.gameObject.SetActive( false );
		this.mVehicleSpr.gameObject.SetActive( false );
		
		this.mVisited = false;
        this.mIsStarAnimation = false;
		this.mIsStarAnimation2 = false;
		this.mIsDoubleBall = false;
        this.mIsValveGate = false;
		this.mInitValveGate = false;
		this.mIsStirless = false;
		this.mInitHealth = 0;
		this.mHealth = 0;
		this.mRollAngle = 0;
		this.mBarrelThrow = false;
		this.mDisappear = false;
		// Seeds the fall used by Update: a random sideways speed between -1.5 and 1.5 tiles and 4
		// tiles upward, scaled by 132. A roll of 0.5 gives (99, 528, 0).
		float x = UnityEngine.Random.Range(-1f, 1f) * 1.5f;
		this.mVelocity = new Vector3(x, 4f, 0) * PixelSizeF;
	}

	/// <summary>
	/// Sets the tile up as a toy piece with no grid position. Because mHaveToy is true, a later
	/// Init takes stars and vehicles from the block data.
	/// </summary>
	public void InitToy( RollBoard board )
	{
		this.ResetInternal();
		this.mBoard = board;
		this.x = 0;
		this.y = 0;
        this.mProp = 0;
		this.mHaveToy = true;
	}

	/// <summary>
	/// Sets up a cell that has no normal pipe. Codes 11 and 0 leave the path NONE; any other code
	/// shows the vacuity overlay, marks the path VACUITY and reads the star from RollRoadWay. The
	/// vehicle comes from RollRoadWay in both cases, keyed by GetIsIndex, so mBoard, x and y must
	/// be assigned first, as they are here.
	/// </summary>
	public void InitVacuity( RollBoard board, int _x, int _y, int pipeFinal )
	{
		this.ResetInternal();
		this.mBoard = board;
		this.x = _x;
		this.y = _y;
        this.mProp = 0;
		this.mHaveToy = false;

		int idx = this.GetIsIndex;
		if ((pipeFinal != 11) && (pipeFinal != (int)RollTile.Path.NONE))
		{
			this.ToggleVacuitySprite();
			this.HaveStar = RollRoadWay.IsHaveStar(idx);
			this.mPath = RollTile.Path.VACUITY;
		}
		else
		{
			this.mPath = RollTile.Path.NONE;
		}
		this.HaveVehicle = RollRoadWay.GetIsVehicle(idx);
	}
	
	/// <summary>
	/// Loads one block: it sets flags, health and markers, maps bs.pipeOrientation through the
	/// switch to a Path and a facing, then draws the result. GetOrientation is the inverse mapping,
	/// so code 19 gives BEND2 facing RIGHT, and GetOrientation turns that back into 19.
	/// </summary>
	public void Init( RollBoard board, int _x, int _y, RollData.BLOCK bs )
	{
		this.ResetInternal();
		this.mBoard = board;
		this.x = _x;
		this.y = _y;
        this.mProp = 0;

		// Home and destination tiles are fixed here. Home also keeps its double-ball flag, which
		// IsDoubleBall reports only while P_BEGIN is set.
		if (bs.isHome) {
			this.mProp |= P_FIXED | P_BEGIN; //x1001
			this.mIsDoubleBall = bs.isDoubleBall;
		}
		else if (bs.isDestination) {
			this.mProp |= P_END | P_FIXED; //x1010
		}
		// bs.canRotate and bs.isLocked take effect only when the cell has a pipe (code not 0).
		if (bs.canRotate && bs.pipeOrientation != (int)RollTile.Path.NONE) {
			this.mProp |= P_ROTATE;
		}
		if (bs.isLocked && bs.pipeOrientation != (int)RollTile.Path.NONE) {
			this.mProp |= P_FIXED;
		}

		this.mIsValveGate = bs.isValveGate;

		this.mInitHealth = bs.health;
		this.mHealth = bs.health;

		this.mIsStirless = bs.isStirless;
		this.mIsGateWay  = bs.isGateWay;

		// On a play board, stars and vehicles come from RollRoadWay keyed by the cell index (x 2,
		// y 3 with mCellSize 5 gives 13). The editor board and toy pieces take them from the block
		// data instead.
		if (!mBoard.editorBoard && !mHaveToy) {
			this.HaveVehicle = RollRoadWay.GetIsVehicle( GetIsIndex );
			this.HaveStar = RollRoadWay.IsHaveStar( GetIsIndex );
		}
		else {
			this.HaveVehicle = bs.spaceVehicle;
			this.HaveStar = bs.gainStar;
		}
		// An unknown code matches no case and leaves mPath as NONE from ResetInternal, so the cell
		// is drawn empty.
		switch (bs.pipeOrientation)
		{
			case 0: // Path.NONE;
				this.mPath = RollTile.Path.NONE;
				break;
			case 1: // Path.VERTICAL;
				this.mPath = RollTile.Path.STRAIGHT;
				this.mDirInt = RollDirInt.TOP;
				break;
			case 2: // Path.HORIZENTAL;
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.STRAIGHT;
				break;
			case 3: // Path.TOP_LEFT
                this.mDirInt = RollDirInt.RIGHT;
				this.mPath = RollTile.Path.BEND;
				break;
			case 4: // Path.LEFT_BOTTOM:
				this.mDirInt = RollDirInt.DOWN;
				this.mPath = RollTile.Path.BEND;
				break;
			case 5: // Path.RIGHT_BOTTOM:
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.BEND;
				break;
			case 6: // Path.RIGHT_UPPER:
                this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.BEND;
				break;
			case 7: // Path.HALF_UPPER:
				this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.HALF;
				break;
			case 8: // Path.HALF_RIGHT:
                this.mDirInt = RollDirInt.RIGHT;
				this.mPath = RollTile.Path.HALF;
				break;
			case 9: // Path.HALF_BOTTOM:
                this.mDirInt = RollDirInt.DOWN;
				this.mPath = RollTile.Path.HALF;
				break;
			case 10: // Path.HALF_LEFT:
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.HALF;
				break;
			case 11: // Path.BLANK:
				this.mPath = RollTile.Path.BLANK;
				break;
			case 12: // Path.DUALBEND:
				// Code 12 stores the direction two quarter steps on from LEFT, through RotateDir.
				// GetOrientation writes 12 back for a DUALBEND facing LEFT or RIGHT.
				this.mDirInt = RotateDir(RollDirInt.LEFT, 2); // DUALBEND-0
				this.mPath = RollTile.Path.DUALBEND;
				break;
			case 13: // Path.DUALBEND_2;
                this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.DUALBEND;
				break;
			case 14: // Path.CROSS_UP:
				this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.CROSS;
				break;
			case 15: // Path.CROSS_RIGHT:
				this.mDirInt = RollDirInt.RIGHT;
				this.mPath = RollTile.Path.CROSS;
				break;
			case 16: // Path.CROSS_DOWN:
                this.mDirInt = RollDirInt.DOWN;
				this.mPath = RollTile.Path.CROSS;
				break;
			case 17: // Path.CROSS_LEFT:
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.CROSS;
				break;
			case 18: // Path.BEND2_UP:
                this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.BEND2;
				break;
			case 19: // Path.BEND2_RIGHT:
                this.mDirInt = RollDirInt.RIGHT;
				this.mPath = RollTile.Path.BEND2;
				break;
			case 20: // Path.BEND2_DOWN:
                this.mDirInt = RollDirInt.DOWN;
				this.mPath = RollTile.Path.BEND2;
				break;
			case 21: // Path.BEND2_LEFT:
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.BEND2;
				break;
			case 22: // Path.BEND3_UP:
                this.mDirInt = RollDirInt.TOP;
				this.mPath = RollTile.Path.BEND3;
				break;
			case 23: // Path.BEND3_RIGHT:
                this.mDirInt = RollDirInt.RIGHT;
				this.mPath = RollTile.Path.BEND3;
				break;
			case 24: // Path.BEND3_DOWN:
                this.mDirInt = RollDirInt.DOWN;
				this.mPath = RollTile.Path.BEND3;
				break;
			case 25: // Path.BEND3_LEFT:
                this.mDirInt = RollDirInt.LEFT;
				this.mPath = RollTile.Path.BEND3;
				break;
			case 26: // Path.CROSSROAD:
				this.mPath = RollTile.Path.CROSSROAD;
				break;
		}
		// Drawn last so the sprite reflects the final flags, path and facing; ApplySprite does
		// nothing while the GameObject is inactive.
		this.ApplySprite();
	}
	
	/// <summary>
	/// Returns the neighbour on the given side. At the board edge it returns this tile itself, and
	/// NONE or any other value gives null.
	/// </summary>
	public RollTile GetConnectTile( RollDirInt dir )
	{
		switch (dir) {
			case RollDirInt.LEFT: return this.Left;
			case RollDirInt.TOP: return this.Top;
			case RollDirInt.RIGHT: return this.Right;
			case RollDirInt.DOWN: return this.Down;
			default: return null;
		}
	}

	public Vector2 To2Vec()
	{
		return new Vector2( x, y );
	}
	
	/// <summary>
	/// Gives the side of the ball on which this tile lies, checking x before y and returning NONE
	/// when both match. Rows grow downward, so a tile at y 2 with the ball at y 4 gives TOP, and a
	/// tile at x 5 with the ball at x 3 gives RIGHT whatever the rows.
	/// </summary>
	public RollDirInt CompareDir( Vector2 ballPos )
	{
		RollDirInt ret = RollDirInt.NONE;
		
		if (this.x > ballPos.x) {
			ret = RollDirInt.RIGHT;
		}
		else if (this.x < ballPos.x) {
			ret = RollDirInt.LEFT;
		}
		else if (this.y < ballPos.y) {
			ret = RollDirInt.TOP;
		}
		else if (this.y > ballPos.y) {
			ret = RollDirInt.DOWN;
		}
		
		return ret;
	}

	/// <summary>
	/// False only for BLANK and NONE; VACUITY counts as a path here.
	/// </summary>
	public bool HaveNormalPath
	{
		get { return mPath != Path.BLANK && mPath != Path.NONE; }
	}

	public bool CanRotate
	{
		get { return (this.mProp & P_ROTATE) == P_ROTATE; }
	}
	public bool IsDoubleBall
	{
		get { return this.IsHome && mIsDoubleBall; }
	}

	/// <summary>
	/// Shapes that hold two separate routes through the cell.
	/// </summary>
	public bool IsHave2Slot
	{
		get {
			bool ret = mPath == RollTile.Path.CROSS || mPath == RollTile.Path.DUALBEND || mPath == RollTile.Path.CROSSROAD || mPath == RollTile.Path.BEND2 || mPath == RollTile.Path.BEND3;
			return ret;
		}
	}

	public bool IsHaveStar
	{
		get { return mHavestar || mHavestar2; }
	}

	public bool IsEmpty
	{
		get { return mPath == Path.NONE; }
	}

	public bool GetIsVacuity
	{
		get { return mPath == Path.VACUITY; }
	}

	public bool IsLocked
	{
		get { return (this.mProp & P_FIXED) == P_FIXED; }
	}

	public bool IsHome
	{
		get { return (this.mProp & P_BEGIN) == P_BEGIN; }
	}

	public bool IsDestination
	{
		get { return (this.mProp & P_END) == P_END; }
	}

	public bool IsDualBend
	{
		get { return mPath == Path.DUALBEND; }
	}

	public bool IsCross
	{
		get { return mPath == Path.CROSS; }
	}

	/// <summary>
	/// The three shapes that carry a valve. ApplySprite shows the valve only for these, and
	/// GetIsValveGate requires one of them.
	/// </summary>
	public bool HaveCrossPath
	{
		get {
			bool ret = mPath == Path.CROSS || mPath == Path.BEND2 || mPath == Path.BEND3;
			return ret;
		}
	}

	/// <summary>
	/// The single-channel shapes; only these can report health through GetIsHealth.
	/// </summary>
	public bool HaveSinglePath
	{
		get {
			bool ret = mPath == Path.STRAIGHT || mPath == Path.BEND || mPath == Path.HALF;
			return ret;
		}
	}
	public bool GetIsHealth
	{
		get { return this.HaveSinglePath && mHealth > 0; }
	}

	/// <summary>
	/// The setter redraws the vehicle sprite immediately, so assigning 0 during a drag hides it on
	/// a play board.
	/// </summary>
	public int HaveVehicle
	{
		get { return mIsVehicle; }
		set
		{
			mIsVehicle = value;
			this.ToggleVehicleSprite( value );
		}
	}

	public bool GetIsValveGate
	{
		get { return this.HaveCrossPath && mIsValveGate; }
	}

	public bool GetIsStirless
	{
		get { return mIsStirless; }
	}

	public bool GetIsGateWay
	{
		get { return mIsGateWay; }
	}

	/// <summary>
	/// Flattened cell index x * mCellSize + y; for x 2 and y 3 on a board with mCellSize 5 this is
	/// 13. mBoard must be set first.
	/// </summary>
	public int GetIsIndex
	{
		get { return (x * mBoard.mCellSize) + y; }
	}

	public bool GetIsHaveToy
	{
		get { return mHaveToy && mToyIndex > -1; }
	}

	/// <summary>
	/// Neighbours clamp at the edge by returning this tile, so code that walks the grid must
	/// compare the result with the tile itself to find the border. Inside the board the result is
	/// whatever mBoard.GetAt holds for that cell.
	/// </summary>
	public RollTile Left
	{
		get { if (!mBoard.IsInRange(x - 1, y)) { return this; } else { return mBoard.GetAt(x - 1, y); } }
	}

	public RollTile Right
	{
		get { if (!mBoard.IsInRange(x + 1, y)) { return this; } else { return mBoard.GetAt(x + 1, y); } }
	}

	/// <summary>
	/// Top is y - 1 and Down is y + 1, because rows count downward.
	/// </summary>
	public RollTile Top
	{
	    get { if (!mBoard.IsInRange(x, y - 1)) { return this; } else { return mBoard.GetAt(x, y - 1); } }
	}

	public RollTile Down
	{
		get { if (!mBoard.IsInRange(x, y + 1)) { return this; } else { return mBoard.GetAt(x, y + 1); } }
	}

	/// <summary>
	/// Both branches set the same sprite name, so only the visibility follows the flag. The sprite
	/// is touched only when Awake found the "Star2" child.
	/// </summary>
	public bool HaveStar2
	{
		get { return mHavestar2; }
		set {
			mHavestar2 = value;
			if (mStarSpr2 != null)
			{
				if (value)
				{
					this.mStarSpr2.gameObject.SetActive(true);
					this.mStarSpr2.spriteName = "star-01";
				}
				else
				{
					this.mStarSpr2.gameObject.SetActive(false);
					this.mStarSpr2.spriteName = "star-01";
				}
			}
		}
	}
	
	/// <summary>
	/// Same pattern as HaveStar2, applied to the first star sprite.
	/// </summary>
	public bool HaveStar
	{
		get { return mHavestar; }
		set {
			mHavestar = value;
			if (mStarSpr != null)
			{
				if (value)
				{
					this.mStarSpr.gameObject.SetActive(true);
					this.mStarSpr.spriteName = "star-01";
				}
				else
				{
					this.mStarSpr.gameObject.SetActive(false);
					this.mStarSpr.spriteName = "star-01";
				}
			}
		}
	}	

	/// <summary>
	/// Returns the enum's byte value (CROSS is 4, VACUITY 99), not the orientation code.
	/// </summary>
	public int GetPathInt()
	{
		return (byte)mPath;
	}

	/// <summary>
	/// Snapshots the tile in the form Init reads. Both orientation fields get the GetOrientation
	/// code, so passing the result to Init rebuilds the same path and facing. isDoubleBall is set
	/// only for home tiles, and isValveGate only for CROSS, BEND2 and BEND3.
	/// </summary>
	public RollData.BLOCK GetBLOCK()
	{
		RollData.BLOCK ret = new RollData.BLOCK();
        ret.x = x;
		ret.y = y;
		ret.isHome = this.IsHome;
		ret.health = mHealth;
		ret.spaceVehicle = mIsVehicle;
		ret.isDestination = this.IsDestination;
		ret.isLocked = this.IsLocked;
		ret.canRotate = this.CanRotate;
		ret.isDoubleBall = this.IsDoubleBall;
		ret.isValveGate = this.GetIsValveGate;
		ret.isStirless = this.GetIsStirless;
		ret.isGateWay = this.GetIsGateWay;

		int finalOrientation = this.GetOrientation();
		ret.orientationFinal = finalOrientation;
		ret.pipeOrientation = finalOrientation;

		ret.gainStar = mHavestar;
		ret.gainStar2 = mHavestar2;
		return ret;
	}
	
	/// <summary>
	/// Adds _rot quarter steps to the direction's integer value and wraps the sum into 0–3. C#'s %
	/// keeps the sign of the dividend, so negatives need the fix-up: value 0 with _rot -1 gives -1,
	/// then 3, and value 2 with _rot 3 gives 5 % 4 = 1.
	/// </summary>
	public static RollDirInt RotateDir( RollDirInt dir, int _rot )
	{
		int s = 4;
		int v = ((int)dir + (_rot));
		v = (v % s);
		if (v < 0) { v += 4; }
		return (RollDirInt)v;
	}
	
	/// <summary>
	/// Remainder of dir's integer value divided by fromDir's; ApplySprite calls it with RIGHT to
	/// choose between the two rotate-marker angles.
	/// </summary>
	public static RollDirInt MOD( RollDirInt dir, RollDirInt fromDir )
	{
		int divisor =(int)fromDir;
		int value = (int)dir;
		return (RollDirInt)(value % divisor);
	}

	/// <summary>
	/// NonIO runs first, so a tile is never home and destination at once. Unlike Init, this does
	/// not add P_FIXED; SetDestination below works the same way.
	/// </summary>
	public void SetHome()
	{
		NonIO();
		this.mProp |= P_BEGIN;
	}
	
	public void SetDestination()
	{
		NonIO();
		this.mProp |= P_END;
	}
	
	public void NonIO()
	{
		this.mProp &= ~P_END;
		this.mProp &= ~P_BEGIN;
	}
	
	/// <summary>
	/// Each flag setter from here on redraws through ApplySprite, so colour, rotate marker and
	/// valve sprite follow the change.
	/// </summary>
	public void SetLock()
	{
		this.mProp |= P_FIXED;
        this.ApplySprite();
	}
	
	public void SetUnLock()
	{
		this.mProp &= ~P_FIXED;
        this.ApplySprite();
	}

	public void SetDoubleBall()
	{
		mIsDoubleBall = true;
        this.ApplySprite();
	}
	
	public void SetSingleBall()
	{
		mIsDoubleBall = false;
        this.ApplySprite();
	}
	
	public void SetRotate()
	{
		this.mProp |= P_ROTATE;
        this.ApplySprite();
	}
	
	public void SetUnRotate()
	{
		this.mProp &= ~P_ROTATE;
        this.ApplySprite();
	}


	/// <summary>
	/// Only the overlay is refreshed, since the road texture from GetRoadSpriteName does not depend
	/// on the gateway flag.
	/// </summary>
	public void SetUnGateWay()
	{
		mIsGateWay = false;
		this.ToggleStillSprite();
	}

	/// <summary>
	/// Replaces the shape by its Path byte value and keeps the facing. By default it then turns the
	/// tile one step forward through Rotate, which animates unless the board is a demo board.
	/// </summary>
	public void Interchange( int idx, bool rotate = true )
	{
		this.mPath = (RollTile.Path)(byte)idx;
        this.ApplySprite();
		if (rotate) {
			this.Rotate();
		}
	}

	/// <summary>
	/// Runs when the rotation tween ends. ApplySprite resets the GameObject rotation to identity
	/// and loads the texture for the new facing, so the tweened turn is replaced by a correctly
	/// oriented sprite.
	/// </summary>
	void TweenStarRotationCompleteCallback()
	{
		ApplySprite();
		if (this.IsHaveStar) {
			this.SuspensionStar();
		}
	}
	
	/// <summary>
	/// Updates mDirInt at once. Off demo boards it then tweens the whole tile a quarter turn (0.1 s
	/// to -90 degrees forward, 0.3 s to 90 degrees back) and redraws in the finish callback; demo
	/// boards redraw immediately. Nothing happens while RollPuzzle.clearState is set.
	/// </summary>
	public void Rotate( bool inv = false, bool demo = false )
	{
		if (mBoard.demoBoard) {
			demo = true;
		}

		if (RollPuzzle.clearState) {
			return;
		}

		// An inverse step is three forward steps, that is one step back modulo 4.
		if (inv) {
			mDirInt = RotateDir(this.mDirInt, 3);
			// A DUALBEND that lands on DOWN or LEFT gets a further half turn before it is drawn;
			// the forward branch below applies the same rule.
			if (this.IsDualBend) {
				if (mDirInt == RollDirInt.DOWN || mDirInt == RollDirInt.LEFT) {
					mDirInt = RotateDir(this.mDirInt, 2);
				}
			}
		} else {
			mDirInt = RotateDir(this.mDirInt, 1);
			if (this.IsDualBend) {
				if (this.mDirInt == RollDirInt.DOWN || this.mDirInt == RollDirInt.LEFT) {
					this.mDirInt = RotateDir(this.mDirInt, 2);
				}
			}
		}
		
		if (!inv) {
			if (!demo) {
				// rotation
				TweenRotation tw1 = TweenRotation.Begin(mGo, 0.1f, Quaternion.Euler(0.0f, 0.0f, -90f));
				tw1.quaternionLerp = true;
				tw1.ResetToBeginning();
				tw1.SetOnFinished(TweenStarRotationCompleteCallback);
				tw1.PlayForward();
			} else {
				this.ApplySprite();
				if (IsHaveStar) {
					this.SuspensionStar();
				}
			}
		} else {
			if (!demo) {
				// rotation
				TweenRotation tw2 = TweenRotation.Begin(mGo, 0.3f, Quaternion.Euler(0.0f, 0.0f, 90f));
				tw2.quaternionLerp = true;
				tw2.ResetToBeginning();
				tw2.SetOnFinished(TweenStarRotationCompleteCallback);
				tw2.PlayForward();
			} else {
				this.ApplySprite();
				if (IsHaveStar) {
					this.SuspensionStar();
				}
			}
		}
	}

	/// <summary>
	/// Flips the first star. Turning it on also recentres the star through SuspensionStar.
	/// </summary>
	public void StarToggle()
	{
		if (!this.HaveStar) {
			this.HaveStar = true;
			this.SuspensionStar();
		} else {
			this.HaveStar = false;
		}
	}

	/// <summary>
	/// Clears all four star slots and then runs the first-star collection.
	/// </summary>
	public void GainStar( RollDirInt fromDir )
	{
		mHaveStarPos[0] = mHaveStarPos[1] = false;
		mHaveStarPos[2] = mHaveStarPos[3] = false;
		GainStarInner( true );
	}

	/// <summary>
	/// Counts a collected star and animates it. The board's count is capped at 3 (0 becomes 1, 3
	/// stays 3); that number goes out with the event and selects the target mBoard.mGain3Star[count
	/// - 1]. The star pops to double scale and fades out over 0.2 s, while a spawned effect flies
	/// to the target and is recycled when it arrives.
	/// </summary>
	void GainStarInner(bool star1 = true)
	{
		int goalStarIndex = Mathf.Min(3, mBoard.mGainStars + 1);
		AudioSourceMgr.PlaySound(RollSound.STAR);
		M5UI2DParent.CallOnEvent( "BLOCKFUN_GAINSTAR", goalStarIndex );
		mBoard.mGainStars = goalStarIndex;

		if (star1)
		{
			this.mIsStarAnimation = true;
			GameObject tp = this.mStarTrans.gameObject;
			TweenScale t1 = TweenScale.Begin(tp, 0.08f, Vector3.one * 2);
			t1.ResetToBeginning();
			t1.PlayForward();

			mStarSpr.alpha = 1f;
			// Fades from the current alpha to 0; the finish callback clears mIsStarAnimation and
			// hides the star through HaveStar.
			TweenAlpha t2 = TweenAlpha.Begin(tp, 0.2f, 0f, 0f);
			t2.SetStartToCurrentValue();
			t2.ResetToBeginning();
			t2.PlayForward();
			t2.SetOnFinished(()=>
			{
				this.mIsStarAnimation = false;
				this.HaveStar = false;
			});

			// The effect carries the star number in a GameIndexComponent, so the completion
			// callback can send the matching flash event.
			GameObject starFX = CreateStarFX(null);
			GameIndexComponent goalStars = starFX.X_GetComponent<GameIndexComponent>();
			if (goalStars != null)
			{
				goalStars.gameId = goalStarIndex;
			}
			starFX.transform.position = this.mStarTrans.position;
			starFX.transform.localScale = Vector3.one;
			Vector3 goalPosition = mBoard.mGain3Star[goalStarIndex - 1].transform.position;
			
			// SetSpeedBased makes DOTween read 1f as units per second rather than a duration, so a
			// farther target takes longer; SetAutoKill frees the tween when it finishes.
			var sequence = starFX.transform.DOMove(goalPosition, 1f).OnComplete(()=>
			{
				// active package star flash for line.
				goalStars = starFX.X_GetComponent<GameIndexComponent>();
				if (goalStars != null)
				{
					M5UI2DParent.CallOnEvent("BLOCKFUN_GAINSTAR_FLASH", goalStars.gameId);
				}
				starFX.GreenRecycle();
			});
			sequence.SetEase(Ease.OutBack);
			sequence.SetAutoKill(true);
			sequence.SetSpeedBased(true);
			sequence.PlayForward();
		}
		else
		{
			this.mIsStarAnimation2 = true;
			GameObject tp = this.mStar2Trans.gameObject;
			TweenScale t1 = TweenScale.Begin(tp, 0.08f, Vector3.one * 2);
			t1.ResetToBeginning();
			t1.PlayForward();

			mStarSpr.alpha = 1f;
			TweenAlpha t2 = TweenAlpha.Begin(tp, 0.2f, 0f, 0f);
			t2.SetStartToCurrentValue();
			t2.ResetToBeginning();
			t2.PlayForward();
			t2.SetOnFinished(()=>
			{
				this.mIsStarAnimation2 = false;
				this.HaveStar2 = false;
			});

			GameObject starFX = CreateStarFX(null);
			GameIndexComponent goalStars = starFX.X_GetComponent<GameIndexComponent>();
			if (goalStars != null)
			{
				goalStars.gameId = goalStarIndex;
			}
			starFX.transform.position = this.mStarTrans.position;
			starFX.transform.localScale = Vector3.one;
			Vector3 goalPosition = mBoard.mGain3Star[goalStarIndex - 1].transform.position;
			
			var sequence = starFX.transform.DOMove(goalPosition, 1f).OnComplete(()=>
			{
				// active package star flash for line.
				goalStars = starFX.X_GetComponent<GameIndexComponent>();
				if (goalStars != null)
				{
					M5UI2DParent.CallOnEvent("BLOCKFUN_GAINSTAR_FLASH", goalStars.gameId);
				}
				starFX.GreenRecycle();
			});
			sequence.SetEase(Ease.OutBack);
			sequence.SetAutoKill(true);
			sequence.SetSpeedBased(true);
			sequence.PlayForward();
		}
	}
	
	/// <summary>
	/// Drives the throw-away animation while mDisappear is set. Each frame mRollAngle grows by 10
	/// per second and the tile spins to 60 * mRollAngle degrees. It moves by twice its velocity
	/// times deltaTime, and gravity cuts the vertical speed by 30 * 132 = 3960 per second. Columns
	/// from 2 upward spin one way and columns below 2 the other.
	/// </summary>
	void Update()
	{
		if (mDisappear)
		{
			float deltaTime = Time.deltaTime * 1f;
			float sign = (x - 2 >= 0) ? 1f : -1f;

			mRollAngle += Time.deltaTime * RollTile.ROT_SPEED;
            int angle = 60;
			this.mTrans.localEulerAngles = new Vector3(0, 0, angle * sign * mRollAngle);
			this.mTrans.localPosition += this.mVelocity * deltaTime * 2f;
			
			Vector3 pos = this.mTrans.localPosition;
			// Zeroes z so the falling tile stays in the UI plane.
			this.mTrans.localPosition = new Vector3(pos.x, pos.y, 0);
			mVelocity.y += -30f * deltaTime * PixelSizeF;
			
			// Starting at 528 upward, the tile first rises and then falls. Once its local y passes
			// -700 it restores its base sprite depth (SwitchOverlay with false ignores the 8) and
			// returns to the pool.
			if (Mathf.FloorToInt(pos.y) < -700)
			{
				this.mDisappear = false;
				this.mRollAngle = 0f;
				this.SwitchOverlay( false, 8 );
				GreenRecycle();
			}
		}
	}
	
	/// <summary>
	/// Raises the combat-text event for this tile and empties its board cell; the tile object is
	/// not recycled here.
	/// </summary>
	public void BreakAway()
	{
		M5UI2DParent.CallOnEvent( "BLOCKFUN_COMBAT_TEXT", this.gameObject, -1 );
		mBoard.SetBoard( x, y, null );
	}

	/// <summary>
	/// Stops any running pop tween first so the old one does not keep scaling alongside the new
	/// one. The new tween scales back to one after delay seconds.
	/// </summary>
	public void Pop( float dur, float delay )
	{
		if (mPopTween != null && mPopTween.enabled) {
			mPopTween.enabled = false;
			mPopTween = null;
		}

		mPopTween = TweenScale.Begin( mGo, dur, Vector3.one );
		mPopTween.delay = delay;
		mPopTween.PlayForward();
	}

	/// <summary>
	/// Raises the tile sprite d above its base depth (base 10 with d 8 gives 18). Passing false
	/// restores the base and ignores d, and the method does nothing when the sprite was never
	/// found.
	/// </summary>
	public void SwitchOverlay( bool isOverlay, int d )
	{
		if (mSprite == null) {
			return;
		}

		if (isOverlay) {
			this.mSprite.depth = mBoxDepth + d;
		} else {
			this.mSprite.depth = mBoxDepth;
		}
	}

	/// <summary>
	/// Enables the 3D collider when isCrash is true; a tile with only a 2D collider is unaffected,
	/// because interactable ignores mCollider2D.
	/// </summary>
	public void SwitchCrash( bool isCrash )
	{
        this.interactable = isCrash;
	}

	public void SwitchSize( int size )
	{
		mSprite.SetDimensions( size, size );
	}
	
	/// <summary>
	/// Stops a pending pop tween before the GameObject goes back to the pool, so the tween cannot
	/// keep scaling the reused tile.
	/// </summary>
	public void GreenRecycle()
	{
		if (mPopTween != null && mPopTween.enabled) {
			mPopTween.enabled = false;
			mPopTween = null;
		}

		this.gameObject.GreenRecycle();
	}

	/// <summary>
	/// Spawns the tile prefab from its resource path under parent.
	/// </summary>
	public static GameObject Create( GameObject parent )
	{
		return parent.SpawnGameObject( "addons/rollfun/RollTile" );
	}

	public static RollTile CreateVacuity( GameObject parent )
	{
		RollTile ret = parent.Spawn<RollTile>( "addons/rollfun/RollTileVacuity", Vector3.zero );
		return ret;
	}

	/// <summary>
	/// Adds a GameIndexComponent when the spawned effect lacks one, so GainStarInner can store the
	/// star number on it.
	/// </summary>
	public static GameObject CreateStarFX( GameObject parent )
	{
		GameObject starFX = parent.SpawnGameObject( "addons/rollfun/NovaMover" );
		GameIndexComponent goalStars = starFX.X_GetComponent<GameIndexComponent>();
		if (goalStars == null) {
			starFX.AddComponent<GameIndexComponent>(  );
		}
		return starFX;
	}

	/// <summary>
	/// Caches child objects by name, and a missing child leaves its field null. ResetInternal and
	/// ApplySprite use most of these without checks, while the star setters and SwitchOverlay test
	/// for null.
	/// </summary>
	void Awake()
	{
		mGo = this.gameObject;
		mTrans = this.transform;

		this.mBallset = M5UIPrefs.GO_FindCall_X( mGo, "POSXI" );
		
		GameObject tileGo = M5UIPrefs.GO_FindCall_X( mGo, "Tile2" );
		if (tileGo != null) {
			this.mSprite = tileGo.X_GetComponent<NGUILazyTexture>();
		}

		GameObject stillGo = M5UIPrefs.GO_FindCall_X( mGo, "XSpr" );
		if (stillGo != null) {
			this.mStillSpr = stillGo.X_GetComponent<NGUILazyTexture>();
		}
		
		GameObject rotateGo = M5UIPrefs.GO_FindCall_X( mGo, "RotSpr" );
		if (rotateGo != null) {
			this.mRotateSpr = rotateGo.X_GetComponent<UISprite>();
			this.mRotateTrans = rotateGo.transform;
		}

		GameObject starGo = M5UIPrefs.GO_FindCall_X( mGo, "Star" );
		if (starGo != null) {
			this.mStarSpr = starGo.X_GetComponent<UISprite>();
			this.mStarTrans = starGo.transform;
		}

		GameObject star2Go = M5UIPrefs.GO_FindCall_X( mGo, "Star2" );
		if (star2Go != null) {
			this.mStarSpr2 = star2Go.X_GetComponent<UISprite>();
			this.mStar2Trans = star2Go.transform;
		}

		GameObject valvePoleGo = M5UIPrefs.GO_FindCall_X( mGo, "Valve/POLE" );
		if (valvePoleGo != null) {
			this.mValveSpr = valvePoleGo.X_GetComponent<UISprite>();
		}
		// The valve root starts with identity rotation; ToggleValveSprite later moves it and turns
		// only the pole sprite.
		GameObject valveGo = M5UIPrefs.GO_FindCall_X( mGo, "Valve" );
		if (valveGo != null) {
			this.mValveTrans = valveGo.transform;
			this.mValveTrans.rotation = Quaternion.identity;
		}

		GameObject vehicleGo = M5UIPrefs.GO_FindCall_X( mGo, "VehicleSpr" );
		if (vehicleGo != null) {
			this.mVehicleSpr = vehicleGo.X_GetComponent<NGUILazyTexture>();
		}

		mCollider = this.gameObject.X_GetComponent<Collider>();
		mCollider2D = this.gameObject.X_GetComponent<Collider2D>();
	}

	/// <summary>
	/// True while the tile is parented directly under DragDropRoot.root, which is where OnPress
	/// puts it during a pick-up.
	/// </summary>
	public bool isStaying
	{
		get { return DragDropRoot.root == this.mTrans.parent; }
	}

	[System.NonSerialized] protected GameObject mGo;                    // Cached value for 'gameObject'.
	[System.NonSerialized] protected Collider mCollider;                // Required for use in 3D physics.
	[System.NonSerialized] protected Collider2D mCollider2D;            // Required for use in 2D physics.
	
	/// <summary>
	/// Reads and writes only the 3D collider: without one, the getter returns false and the setter
	/// does nothing.
	/// </summary>
	public bool interactable
	{
		get 
		{ 
			if (mCollider != null) {
				return mCollider.enabled;
			} else {
				return false;
			}
		}
		set 
		{ 
			if (mCollider != null) {
				mCollider.enabled = value; 
			}
		}
	}
	
	/// <summary>
	/// Re-caches the same references as Awake and clears the press state.
	/// </summary>
	void Start()
	{
		mGo = this.gameObject;
		mTrans = this.transform;

		mIsDragging = false;
		mPressed = false;
	}

	protected virtual void OnEnable() { }

	/// <summary>
	/// A disabled tile ends any drag it owns, which re-enables its collider and sets the board
	/// input back to IDLE; it also gives up its touch id.
	/// </summary>
	protected virtual void OnDisable() { if (mIsDragging) StopDragging( UICamera.hoveredObject ); mPressed = false; mDragID = -100; }

	/// <summary>
	/// Only free, movable pipes can be picked up. Null, locked, stirless, home, destination, empty
	/// and vacuity tiles are refused.
	/// </summary>
	static bool GetIsDragable( RollTile t )
	{
		if (t == null) {
			return false;
		}
		
		if (t.IsLocked || t.GetIsStirless || t.IsDestination || t.IsHome || t.IsEmpty || t.GetIsVacuity) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// -100 means no touch owns the drag. StartDragging records the first touch id, and OnDrag and
	/// OnDragEnd ignore every other touch.
	/// </summary>
	int mDragID = -100;
	/// <summary>
	/// When true, the drag ray is offset by the movement the touch made before OnDragStart, so the
	/// tile does not jump by that distance.
	/// </summary>
	public bool smoothDragStart = true;
	Transform mRootParent;
	/// <summary>
	/// Plane through the first hit point, facing along the tile's back axis; OnDrag projects each
	/// touch ray onto it.
	/// </summary>
	Plane mPlane;
	Vector2 mDragStartOffset;
	Vector3 mLastPos;
	
	/// <summary>
	/// A press down begins a pick-up and a release finishes it. It ignores touch ids -2 and -3
	/// (NGUI's right and middle mouse buttons), presses after the board is cleared or complete, and
	/// tiles that GetIsDragable refuses.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) { return; }
		if (mBoard.GetStateIsClear || mBoard.GetStateIsComplete) { return; }
		if (!GetIsDragable( this )) { return; }

		if (isPressed)
		{
			if (!mPressed) {
				mPressed = true;
				mLastPos = UICamera.lastHit.point;
				mPlane = new Plane( mTrans.rotation * Vector3.back, mLastPos );

				mBoard.mLastFixedShadowPoint = null;
				// The board decides which tile is carried; if it picks none, the press is
				// abandoned before the input state changes.
				mBoard.SetDragCurrentRoot( this );
				if (mBoard.mCurrentRoot == null) { mPressed = false; mRootParent = null; return; }
				mBoard.mInputState = RollBoard.INPUT_STATE.TOUCH_DOWN;

				// Taking the tile out clears its vehicle on play boards; the editor keeps it.
				RollToyBar.DragOut( mBoard.mCurrentRoot );
				if (!mBoard.editorBoard) {
					mBoard.mCurrentRoot.HaveVehicle = 0;
				}
				
				// First press only: the tile moves under DragDropRoot and is shifted so it is
				// centred horizontally on the touch, with its lower edge GameDefine.tapOffset
				// above it. OnDrag repeats the same offset each step.
				if (!isStaying)
				{
					mRootParent = mTrans.parent;
					if (DragDropRoot.root != null) mTrans.parent = DragDropRoot.root;
					mTrans.localScale = Vector3.one;

					var lp = mTrans.InverseTransformPoint(mLastPos);

					var b = NGUIMath.CalculateRelativeWidgetBounds(mTrans);
					var offset = (b.center - lp);
					offset.y = (b.min.y - lp.y - GameDefine.tapOffset);

					var p = mTrans.localPosition;
					mTrans.localPosition = p - offset;
					NGUITools.MarkParentAsChanged(gameObject);
				}
			}
		}
		else if (mPressed)
		{
			// Finalize dragging
			mBoard.mInputState = RollBoard.INPUT_STATE.IDLE;
			// Clears the overlay paths shown during the press and releases the touch id; the drop
			// itself is completed by OnDragEnd through StopDragging.
			RollPuzzle.ClearOverlayPathAll();
			mPressed = false;
			mDragID = -100;
		}

		// Reached after both press and release unless the press was abandoned, so a drag counts
		// only once OnDragStart has run after the press.
		mIsDragging = false;
	}
	
	/// <summary>
	/// Starts a drag only for a tile that OnPress accepted (mPressed) and only while the board is
	/// still in play.
	/// </summary>
	protected virtual void OnDragStart()
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) { return; }
		if (!enabled || !mPressed) return;
		if (mBoard.GetStateIsClear || mBoard.GetStateIsComplete) { return; }

		StartDragging();
	}
	
	/// <summary>
	/// Call this method to initiate a drag on this game object.
	/// </summary>
	
	public virtual void StartDragging( )
	{
		// Remembers how far the touch moved so far, so OnDrag can subtract it from later
		// positions.
		if (smoothDragStart) {
			mDragStartOffset = UICamera.currentTouch.totalDelta;
		}
		// Only the first touch claims the drag; later calls keep the original id.
		if (mDragID == -100) {
			mDragID = UICamera.currentTouchID;
		}
		if (!mIsDragging)
		{
			mIsDragging = true;
			OnDragDropStart();
		}
	}
	
	/// <summary>
	/// Moves the tile only for the touch that owns the drag. It cancels NGUI's click for this touch
	/// and projects the screen point, offset if smoothDragStart is on, onto mPlane. When the point
	/// has moved, it repeats OnPress's centring and tapOffset lift and lets the board re-check the
	/// drop position.
	/// </summary>
	void OnDrag( Vector2 delta )
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) { return; }
		if (!enabled || mDragID != UICamera.currentTouchID) return;

		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		if (mIsDragging)
		{
			Vector2 pos = UICamera.currentTouch.pos;
			Ray ray = smoothDragStart ? UICamera.currentCamera.ScreenPointToRay(pos - mDragStartOffset) : UICamera.currentCamera.ScreenPointToRay(pos);
			// RollToyBar.DragOut and the vehicle reset run on every drag step, not only at
			// pick-up.
			if (mBoard.mCurrentRoot != null) {
				RollToyBar.DragOut( mBoard.mCurrentRoot );
				if (!mBoard.editorBoard) {
					mBoard.mCurrentRoot.HaveVehicle = 0;
				}
			}

			float d = 0f;
			if (mPlane.Raycast(ray, out d))
			{
				Vector3 currentPos = ray.GetPoint(d);
				Vector3 offset = currentPos - mLastPos;
				mLastPos = currentPos;
				// Skips the layout work when the projected point has not moved.
				bool b = (offset.x != 0.0f || offset.y != 0.0f);
				if (mTrans != null && b)
				{
					mTrans.localScale = Vector3.one;

					Vector3 lp = mTrans.InverseTransformPoint(mLastPos);

					Bounds bo = NGUIMath.CalculateRelativeWidgetBounds(mTrans);
					Vector3 offset2 = (bo.center - lp);
					offset2.y = (bo.min.y - lp.y - GameDefine.tapOffset);

					Vector3 p = mTrans.localPosition;
					mTrans.localPosition = p - offset2;
					
					if (mBoard.mCurrentRoot != null) {
						mBoard.CheckCurrentRootValidPosition();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Ends the drag only for the touch that owns it, passing the object under the pointer along.
	/// </summary>
	protected virtual void OnDragEnd()
	{
		if (!enabled || mDragID != UICamera.currentTouchID) return;
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>
	/// Registers the tile in draggedItems once and disables its collider (3D first, otherwise 2D)
	/// so it does not catch raycasts while carried. It then switches the board to TOUCH_DRAG.
	/// </summary>
	void OnDragDropStart()
	{
		if (!draggedItems.Contains(this)) draggedItems.Add(this);
		if (mCollider != null)
		{
            mCollider.enabled = false;
		}
		else if (mCollider2D != null)
		{
			mCollider2D.enabled = false;
		}
		
		mBoard.mInputState = RollBoard.INPUT_STATE.TOUCH_DRAG;
		NGUITools.MarkParentAsChanged(mGo);
	}

	/// <summary>
	/// Undoes OnDragDropStart: the collider goes back on, the board input returns to IDLE, and the
	/// tile returns to its previous parent if it is still under DragDropRoot. The board then
	/// settles the current root's position.
	/// </summary>
	void OnDragDropRelease( GameObject surface )
	{
		if (mCollider != null)
		{
			mCollider.enabled = true;
		}
		else if (mCollider2D != null)
		{
			mCollider2D.enabled = true;
		}
		mBoard.mInputState = RollBoard.INPUT_STATE.IDLE;
		if (mRootParent != null && isStaying)
		{
			mTrans.parent = mRootParent;
		}
		if (mBoard.mCurrentRoot != null) {
			mBoard.UpdateCurrentRootValidPosition();
		}
		
		NGUITools.MarkParentAsChanged( mGo );
		OnDragDropEnd();
	}
	
	/// <summary>
	/// The mIsDragging guard makes the release run once, even when OnDragEnd, OnDisable and a focus
	/// loss all fire.
	/// </summary>
	public void StopDragging( GameObject go = null )
	{
		if (mIsDragging)
		{
			mIsDragging = false;
			OnDragDropRelease(go);
		}
	}
	
	void OnDragDropEnd()
	{
		draggedItems.Remove(this);
	}
	
	/// <summary>
	/// Losing focus drops the tile as if it were released, so no drag stays open while the
	/// application has no focus.
	/// </summary>
	protected void OnApplicationFocus( bool focus )
	{
		if (!focus) StopDragging(null);
	}

	/// <summary>
	/// A click asks the board to rotate the tile. Locked tiles, tiles without P_ROTATE, and cleared
	/// or completed boards ignore it.
	/// </summary>
	void OnClick()
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) { return; }
		if (mBoard.GetStateIsClear || mBoard.GetStateIsComplete) { return; }
		if (!this.IsLocked && this.CanRotate) {
			mBoard.PlzRotate( this, false );
		}
	}

	/// <summary>
	/// Rebuilds every visual from state: the road texture from GetRoadSpriteName, the editor-only
	/// ball marker and overlay, the rotate marker and the valve. It resets the GameObject rotation
	/// to identity, which removes the tween angle that Rotate left. Nothing happens while the tile
	/// is inactive, so a tile set up while hidden keeps stale visuals until it is redrawn.
	/// </summary>
	void ApplySprite()
	{
		if (!gameObject.activeSelf) {
			return;
		}

		// An empty cell hides its texture and skips the rest, leaving the markers as ResetInternal
		// left them.
		if (mPath == Path.NONE) {
			this.mSprite.gameObject.SetActive( false );
			this.transform.localRotation = Quaternion.identity;
			return;
		}

		string spr = GetRoadSpriteName();

		this.transform.localRotation = Quaternion.identity;
		this.mSprite.fileUri = spr;
		this.mSprite.gameObject.SetActive( true );
		
		if (this.mBoard.editorBoard)
		{
			// In the editor, a double-ball home shows the ball marker at RollBall.BallStartPos for
			// its facing, scaled by 132 pixels.
			if (IsHome && mIsDoubleBall)
			{
				Vector2 newDir = RollBall.BallStartPos[(int)mDirInt];
				Vector2 posAdd = newDir * PixelSizeF;
				this.mBallset.transform.localPosition = (Vector3)posAdd;
				this.mBallset.gameObject.SetActive( true );
			}
			else
			{
				this.mBallset.gameObject.SetActive( false );
			}

			// The overlay texture is preset to the stirless image; ToggleStillSprite then hides it
			// or picks stirless or gateway.
			this.mStillSpr.fileUri = EditorSpr[3];
			this.ToggleStillSprite();
		}

		if ((this.mProp & P_ROTATE) == P_ROTATE)
		{
			this.mRotateSpr.gameObject.SetActive( true );
		}
		else
		{
			this.mRotateSpr.gameObject.SetActive( false );
		}

		// The rotate marker has two angles: 0 degrees when the facing's value modulo RIGHT's value
		// is 0, and 90 degrees otherwise.
		if (MOD(mDirInt, RollDirInt.RIGHT) == 0) {
			this.mRotateTrans.localEulerAngles = new Vector3(0f, 0f, 0f);
		} else {
			this.mRotateTrans.localEulerAngles = new Vector3(0f, 0f, 90f);
		}
		
		// Valves exist only on CROSS, BEND2 and BEND3; for any other shape the valve root is
		// hidden and its rotation reset.
		if (this.HaveCrossPath)
		{
			mValveTrans.gameObject.SetActive( true );
			this.ToggleValveSprite();
		}
		else
		{
			mValveTrans.gameObject.SetActive( false );
			mValveTrans.rotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// Stirless wins over gateway when both flags are set; with neither, the overlay is hidden and
	/// its texture left as it was.
	/// </summary>
	public void ToggleStillSprite()
	{
		bool stirless = this.GetIsStirless;
		bool gateWay = this.GetIsGateWay;

		this.mStillSpr.gameObject.SetActive( stirless || gateWay );
		if (stirless) {
			this.mStillSpr.fileUri = EditorSpr[3];
		} else if (gateWay) {
			this.mStillSpr.fileUri = EditorSpr[4];
		}
	}

	/// <summary>
	/// The editor always shows the vehicle slot, even for 0 (VehicleUri[0]). A play board shows it
	/// only for a positive number while the board input is idle; otherwise it hides the slot and
	/// resets the texture.
	/// </summary>
	public void ToggleVehicleSprite( int value )
	{
		if (this.mVehicleSpr != null)
		{	

			bool show = this.mBoard.editorBoard;
			if (show || ( value > 0 && this.mBoard.GetInputStateIsIdle )) {
				this.mVehicleSpr.gameObject.SetActive( true );
				this.mVehicleSpr.fileUri = VehicleUri[value];
			} else {
				this.mVehicleSpr.gameObject.SetActive( false );
				this.mVehicleSpr.fileUri = VehicleUri[0];
			}
		}
	}

	/// <summary>
	/// Shows the vacuity overlay using EditorSpr index 2.
	/// </summary>
	void ToggleVacuitySprite()
	{
		this.mStillSpr.fileUri = EditorSpr[2];
		this.mStillSpr.gameObject.SetActive( true );
	}

	/// <summary>
	/// Places the valve and turns its pole according to shape, facing and gate state. CROSS valves
	/// sit at the centre. BEND2 and BEND3 valves sit 28 and 20 pixels off centre, and the offset
	/// turns a quarter clockwise per facing: BEND2 TOP at (-28, -20) becomes (-20, 28) for RIGHT.
	/// Each case has open and gate angles a quarter turn apart, and the pole sprite name follows
	/// the lock flag.
	/// </summary>
	public void ToggleValveSprite()
	{
        Vector3 pos = new Vector3(0f, 0f, 0f);
        Quaternion rot = Quaternion.identity;
		if (mPath == RollTile.Path.CROSS)
		{
			if (this.mDirInt == RollDirInt.RIGHT)
			{
				pos = Vector3.zero;
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 135f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 45f);
				}
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				pos = Vector3.zero;
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 45f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, -45f);
				}
			}
			else if (this.mDirInt == RollDirInt.TOP)
			{
				pos = Vector3.zero;
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, -135f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 135f);
				}
			}
			else
			{
				pos = Vector3.zero;
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, -45f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, -135f);
				}
			}
		}
		else if (mPath == RollTile.Path.BEND2)
		{
			if (this.mDirInt == RollDirInt.TOP)
			{
				pos = new Vector3(-28f, -20f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 180f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 90f);
				}
			}
			else if (this.mDirInt == RollDirInt.RIGHT)
			{
				pos = new Vector3(-20f, 28f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 90f);
				} else {
					rot = Quaternion.identity;
				}
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				pos = new Vector3(28f, 20f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.identity;
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, -90f);
				}
			}
			else
			{
				pos = new Vector3(20f, -28f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, -90f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 180f);
				}
			}
		}
		else if (mPath == RollTile.Path.BEND3)
		{
			if (this.mDirInt == RollDirInt.TOP)
			{
				pos = new Vector3(20f, 28f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, -90f);
				} else {
					rot = Quaternion.identity;
				}
			}
			else if (this.mDirInt == RollDirInt.RIGHT)
			{
				pos = new Vector3(28f, -20f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 180f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, -90f);
				}
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				pos = new Vector3(-20f, -28f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.Euler(0.0f, 0.0f, 90f);
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 180f);
				}
			}
			else
			{
				pos = new Vector3(-28f, 20f, 0.0f);
				if (mIsValveGate) {
					rot = Quaternion.identity;
				} else {
					rot = Quaternion.Euler(0.0f, 0.0f, 90f);
				}
			}
		}

		// Only the pole rotates; the valve root keeps identity rotation and just moves.
		mValveTrans.localRotation = Quaternion.identity;
		mValveTrans.localPosition = pos;
		this.mValveSpr.transform.localRotation = rot;
		this.mValveSpr.spriteName = this.IsLocked ? VALVEUri[0] : VALVEUri[1];
	}

	/// <summary>
	/// Sets shape and facing straight from their integer values (the Path byte value and the
	/// RollDirInt value), not from Init's orientation codes, then redraws.
	/// </summary>
	public void SetExternalShape( int _path, int _rot )
	{
		mPath = (RollTile.Path)(byte)_path;
		mDirInt = (RollDirInt)_rot;
		this.ApplySprite();
	}

	/// <summary>
	/// Sets both the starting and the current health to _value, then redraws.
	/// </summary>
	public void SetExternalHealth( int _value )
	{
		mInitHealth = _value;
		mHealth = _value;
		this.ApplySprite();
	}

	public void ToggleBarrel()
	{
		Vector3 rot = Vector3.zero;
		if (this.mPath == RollTile.Path.STRAIGHT)
		{
			rot = new Vector3(0f, ROT_SPEED, 0f);
		}
		else if (this.mPath == RollTile.Path.BEND)
		{
			if (this.mDirInt == RollDirInt.RIGHT)
			{
				rot = new Vector3(18f, 28f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				rot = new Vector3(18f, -10f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.TOP)
			{
				rot = new Vector3(-18f, 28f, 0.0f);
			}
			else
			{
				rot = new Vector3(-18f, -10f, 0.0f);
			}
		}
	}

	public void ToggleCounter()
	{
		Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
		if (this.mPath == RollTile.Path.STRAIGHT)
		{
			pos = new Vector3(42f, 48f, 0.0f);
		}
		else if (this.mPath == RollTile.Path.BEND)
		{
			if (this.mDirInt == RollDirInt.RIGHT)
			{
				pos = new Vector3(-42f, -42f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				pos = new Vector3(-42f, 48f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.TOP)
			{
				pos = new Vector3(42f, -42f, 0.0f);
			}
			else
			{
				pos = new Vector3(42f, 48f, 0.0f);
			}
		}
		else if (this.mPath == RollTile.Path.HALF)
		{
			if (this.mDirInt == RollDirInt.RIGHT)
			{
				pos = new Vector3(-30f, 36f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.DOWN)
			{
				pos = new Vector3(-30f, 36f, 0.0f);
			}
			else if (this.mDirInt == RollDirInt.TOP)
			{
				pos = new Vector3(32f, -32f, 0.0f);
			}
			else
			{
				pos = new Vector3(32f, -32f, 0.0f);
			}
		}
	}
	
	/// <summary>
	/// Refreshes only the road texture from the current state, leaving markers, valve and rotation
	/// alone.
	/// </summary>
	public void ToggleRoadWaySprite()
	{
		string spr = GetRoadSpriteName();
		mSprite.fileUri = spr;
	}

	/// <summary>
	/// Builds "png/block-{colour}-{shape}". The colour is chosen in priority order: home "g",
	/// destination "r", locked "g", stirless on a play board "g", visited "g", otherwise "y". A
	/// home BEND facing RIGHT gives "png/block-g-right-upper".
	/// </summary>
	public string GetRoadSpriteName()
	{
		string color = string.Empty;
		if (IsHome) {
        	color = "g";
		} else if (IsDestination) {
        	color = "r";
		} else if (IsLocked) {
			color = "g";
		} else if (!mBoard.editorBoard && GetIsStirless) {
			color = "g";
		} else if (mVisited) {
        	color = "g";
		} else {
        	color = "y";
        }

		string shape = string.Empty;
		if (mPath == RollTile.Path.CROSS)
		{
			if (mDirInt == RollDirInt.RIGHT)
			{
				shape = "right-cross";
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				shape = "bottom-cross";
			}
			else if (mDirInt == RollDirInt.TOP)
			{
				shape = "upper-cross";
			}
			else
			{
				shape = "left-cross";
			}
		}
		else if (mPath == RollTile.Path.DUALBEND)
		{
			if (mDirInt == RollDirInt.LEFT || mDirInt == RollDirInt.RIGHT)
			{
				shape = "left-double";
			}
			else
			{
				shape = "right-double";
			}
		}
		else if (mPath == RollTile.Path.STRAIGHT)
		{
			if (mDirInt == RollDirInt.LEFT || mDirInt == RollDirInt.RIGHT)
			{
				shape = "horizontal";
			}
			else
			{
				shape = "vertical";
			}
		}
		else if (mPath == RollTile.Path.HALF)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				shape = "upper";
			}
			else if (mDirInt == RollDirInt.RIGHT)
			{
				shape = "right";
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				shape = "bottom";
			}
			else
			{
				shape = "left";
			}
		}
		else if (mPath == RollTile.Path.BEND)
		{
			if (mDirInt == RollDirInt.RIGHT)
			{
				shape = "right-upper";
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				shape = "right-bottom";
			}
			else if (mDirInt == RollDirInt.TOP)
			{
				shape = "left-upper";
			}
			else
			{
				shape = "left-bottom";
			}
		}
		else if (mPath == RollTile.Path.BEND2)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				shape = "upper-vertical";
			}
			else if (mDirInt == RollDirInt.RIGHT)
			{
				shape = "right-horizontal";
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				shape = "bottom-vertical";
			}
			else
			{
				shape = "left-horizontal";
			}
		}
		else if (mPath == RollTile.Path.BEND3)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				shape = "upper-horizontal";
			}
			else if (mDirInt == RollDirInt.RIGHT)
			{
				shape = "right-vertical";
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				shape = "bottom-horizontal";
			}
			else
			{
				shape = "left-vertical";
			}
		}
		else if (mPath == RollTile.Path.CROSSROAD)
		{
			shape = "crossroad";
		}
		else
		{
			shape = string.Empty;
		}

		// Shapes without a name (BLANK, VACUITY, NONE) give only the colour. A bare "png/block-r"
		// is then swapped for "png/block-y", so a destination without a shape is drawn yellow.
		string ret = (string.IsNullOrEmpty(shape)) ? string.Format( "png/block-{0}", color ).Trim() : string.Format( "png/block-{0}-{1}", color, shape ).Trim();
		if (ret.CompareTo("png/block-r") == 0) { return "png/block-y"; }
		return ret;
	}

	/// <summary>
	/// Returns the points of the route across the cell in tile units, where the cell spans -0.5 to
	/// 0.5. Each shape is written once for a canonical entry at (-0.5, 0), rotated by the facing
	/// from GetReachDirInt, and reversed when the entry side in the shape's frame is not LEFT. The
	/// points are copied out before the pooled list goes back.
	/// </summary>
	public Vector3[] GetPathArray( RollDirInt fromDir )
	{
		int offset = 0;
		RollDirInt primer = fromDir;
		RollDirInt calcDir = this.GetReachDirInt(primer);
		// Expresses the entry side relative to the shape's facing, the same step CanEnter and
		// GetExitDir perform.
		fromDir = RotateDir(primer, -((int)calcDir));

		SharedList<Vector3> buffer = SharedList<Vector3>.GetList();
		buffer.Clear();
		float radius = 0.5f;
		int count = 5;
        switch ( this.mPath )
		{
            case RollTile.Path.CROSSROAD:
            buffer.Add(new Vector3(-0.5f, 0f, 0f));
			buffer.Add(new Vector3(-0.25f, 0f, 0f));
			buffer.Add(new Vector3(0f, 0f, 0f));
			buffer.Add(new Vector3(0.5f, 0f, 0f));
			break;
		    case RollTile.Path.STRAIGHT:
		    buffer.Add(new Vector3(-0.5f, 0f, 0f));
			buffer.Add(new Vector3(-0.25f, 0f, 0f));
			buffer.Add(new Vector3(0f, 0f, 0f));
			buffer.Add(new Vector3(0.5f, 0f, 0f));
		    break;
		    case RollTile.Path.BEND:
		    // Quarter arc of radius 0.5 centred on (-0.5, -0.5), six points for count 5: i 0 gives
		    // (-0.5, 0) and i 5 gives (0, -0.5), so it joins two adjacent edges.
		    for( int i = 0; i <= count; i++ )
			{
				float s1 = 90f - 90f * ((float)i / (float)count);
				s1 *= Mathf.Deg2Rad;
				buffer.Add( new Vector3(Mathf.Cos(s1) * radius - radius, Mathf.Sin(s1) * radius - radius, 0f ));
			}
		    break;
		    case RollTile.Path.HALF:
			// HALF is a dead end: three points from the edge to 0.1 past the centre. For a home
			// tile the order runs from the centre outward.
			if (IsHome)
			{
				buffer.Add(new Vector3(0.1f, 0f, 0f));
				buffer.Add(new Vector3(0f, 0f, 0f));
				buffer.Add(new Vector3(-0.5f, 0f, 0f));
			}
			else
			{
				buffer.Add(new Vector3(-0.5f, 0f, 0f));
				buffer.Add(new Vector3(0f, 0f, 0f));
				buffer.Add(new Vector3(0.1f, 0f, 0f));
			}
		    break;
		    case RollTile.Path.CROSS:
		    for( int i = 0; i <= count; i++ )
			{
				float s1 = 90f - 90f * ((float)i / (float)count);
				s1 *= Mathf.Deg2Rad;
				buffer.Add( new Vector3(Mathf.Cos(s1) * radius - radius, Mathf.Sin(s1) * radius - radius, 0f ));
			}
		    break;
		    case RollTile.Path.DUALBEND:
			for( int i = 0; i <= count; i++ )
			{
				float s1 = 90f - 90f * ((float)i / (float)count);
				s1 *= Mathf.Deg2Rad;
				buffer.Add( new Vector3(Mathf.Cos(s1) * radius - radius, Mathf.Sin(s1) * radius - radius, 0f ));
			}
		    break;
		    case RollTile.Path.BEND2:
			// A valve gate gives BEND2 a straight line through the cell; without one it uses the
			// same arc as BEND. BEND3 below follows the same rule.
			if (!mIsValveGate)
			{
				for( int i = 0; i <= count; i++ )
				{
					float s1 = 90f - 90f * ((float)i / (float)count);
					s1 *= Mathf.Deg2Rad;
					buffer.Add( new Vector3(Mathf.Cos(s1) * radius - radius, Mathf.Sin(s1) * radius - radius, 0f ));
				}
			}
			else
			{
				buffer.Add(new Vector3(-0.5f, 0f, 0f));
				buffer.Add(new Vector3(-0.25f, 0f, 0f));
				buffer.Add(new Vector3(0f, 0f, 0f));
				buffer.Add(new Vector3(0.5f, 0f, 0f));
			}
		    break;
		    case RollTile.Path.BEND3:
			if (!mIsValveGate)
			{
				for( int i = 0; i <= count; i++ )
				{
					float s1 = 90f - 90f * ((float)i / (float)count);
					s1 *= Mathf.Deg2Rad;
					buffer.Add( new Vector3(Mathf.Cos(s1) * radius - radius, Mathf.Sin(s1) * radius - radius, 0f ));
				}
			}
			else
			{
				buffer.Add(new Vector3(-0.5f, 0f, 0f));
				buffer.Add(new Vector3(-0.25f, 0f, 0f));
				buffer.Add(new Vector3(0f, 0f, 0f));
				buffer.Add(new Vector3(0.5f, 0f, 0f));
			}
		    break;
		}

		// The rotation is the facing's integer value times -90 degrees (offset is 0 here), so a
		// value of 2 turns every point by -180 degrees.
		Quaternion qua = Quaternion.Euler(0f, 0f, ((int)(calcDir) + offset) * -90f);
		for (int i=0; i<buffer.Count; i++)
		{
			var v = buffer[i];
			buffer.buffer[i] = qua * buffer.buffer[i];
		}

		var ret = new Vector3[buffer.Count];
		System.Array.Copy( buffer.buffer, 0, ret, 0, buffer.Count );
		// The shared list returns to its pool only after the points are copied, so the returned
		// array does not depend on it.
		SharedList<Vector3>.PutList(buffer);

		// The canonical points start at the LEFT edge, so an entry from any other side walks them
		// backwards.
		if (fromDir != RollDirInt.LEFT) {
			System.Array.Reverse( ret );
		}
		return ret;
	}
	
	/// <summary>
	/// Tests whether a ball from fromDir can enter, after turning fromDir back by the facing so
	/// each shape has one fixed set of openings. STRAIGHT takes LEFT or RIGHT, BEND and CROSS take
	/// LEFT or DOWN, HALF takes only LEFT, and valve-gated BEND2 and BEND3 take LEFT or RIGHT.
	/// DUALBEND and CROSSROAD accept any side, while NONE, BLANK and VACUITY refuse.
	/// </summary>
	public bool CanEnter( RollDirInt fromDir )
	{
		RollDirInt calcDir = this.GetReachDirInt(fromDir);
		RollDirInt calcDir2 = RotateDir(fromDir, -((int)calcDir));
		
		bool ret = false;
		switch (mPath)
		{
		case RollTile.Path.STRAIGHT:
			ret = (calcDir2 == RollDirInt.RIGHT) || (calcDir2 == RollDirInt.LEFT);
			break;
		case RollTile.Path.BEND:
			ret = (calcDir2 == RollDirInt.LEFT) || (calcDir2 == RollDirInt.DOWN);
			break;
		case RollTile.Path.HALF:
			ret = (calcDir2 == RollDirInt.LEFT);
			break;
		case RollTile.Path.CROSS:
			ret = (calcDir2 == RollDirInt.LEFT) || (calcDir2 == RollDirInt.DOWN);
			break;
		case RollTile.Path.BEND2:
			if (mIsValveGate)
			{
				ret = (calcDir2 == RollDirInt.RIGHT) || (calcDir2 == RollDirInt.LEFT);
			}
			else
			{
				ret = (calcDir2 == RollDirInt.LEFT) || (calcDir2 == RollDirInt.DOWN);
			}
			break;
		case RollTile.Path.BEND3:
			if (mIsValveGate)
			{
				ret = (calcDir2 == RollDirInt.RIGHT) || (calcDir2 == RollDirInt.LEFT);
			}
			else
			{
				ret = (calcDir2 == RollDirInt.LEFT) || (calcDir2 == RollDirInt.DOWN);
			}
			break;
		case RollTile.Path.DUALBEND:
			ret = true;
			break;
		case RollTile.Path.CROSSROAD:
			ret = true;
			break;
		case RollTile.Path.BLANK:
			ret = false;
			break;
		}
		return ret;
	}

	/// <summary>
	/// Picks the neighbour along the dominant axis of offset, negated when inv is set. Positive y
	/// means up, so negative y gives Down. Ties and zero give null: (3, -1) gives Right and (2, 2)
	/// gives null.
	/// </summary>
	public static RollTile GetNeighborTile( RollTile firstTile, Vector3 offset, bool inv = false )
	{
		float x = offset.x * ((inv) ? -1 : 1);
		float y = offset.y * ((inv) ? -1 : 1);
		float ax = Mathf.Abs(x);
		float ay = Mathf.Abs(y);
		if (x < 0f && ax > ay)
		{
			return firstTile.Left;
		}
		else if (x > 0f && ax > ay)
		{
			return firstTile.Right;
		}
		else if (y < 0f && ay > ax)
		{
			return firstTile.Down;
		}
		else if (y > 0f && ay > ax)
		{
			return firstTile.Top;
		}
		return null;
	}

	/// <summary>
	/// Applies the same rule to last - first, the direction of the swipe.
	/// </summary>
	public static RollTile GetNeighborTile( RollTile firstTile, Vector3 first, Vector3 last, bool inv = false )
	{
		// swing direction.
		float x = (last.x - first.x) * ((inv) ? -1 : 1);
		float y = (last.y - first.y) * ((inv) ? -1 : 1);
		float ax = Mathf.Abs(x);
		float ay = Mathf.Abs(y);
		if (x < 0f && ax > ay)
		{
			return firstTile.Left;
		}
		else if (x > 0f && ax > ay)
		{
			return firstTile.Right;
		}
		else if (y < 0f && ay > ax)
		{
			return firstTile.Down;
		}
		else if (y > 0f && ay > ax)
		{
			return firstTile.Top;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the cell centre in pixels for a board size cells wide, with the origin at the board
	/// centre and rows growing downward. For size 5, cell (0, 0) gives (-2, 2) * 132 = (-264, 264).
	/// </summary>
	public static Vector3 GetPos( float x, float y, float size )
	{
		float xPos = x + 0.5f - size / 2.0f;
		float yPos = size - y - 0.5f - size / 2.0f;
		return new Vector3(xPos, yPos, 0) * PixelSizeF;
	}

	/// <summary>
	/// Inverse of GetPos, rounded to the nearest cell: with size 5, (-264, 264) gives (0, 0), and
	/// (-200, 250) rounds to the same cell.
	/// </summary>
	public static RollPoint WorldToPuzzle( Vector3 position, float size )
	{
		RollPoint ret = RollPoint.Empty;
		ret.x = (int)Mathf.Round((position.x / PixelSizeF) + (size / 2.0f) - 0.5f);
		ret.y = (int)Mathf.Round(-(position.y / PixelSizeF) + (size / 2.0f) - 0.5f);
		return ret;
	}

	public static Vector3 PuzzleToWorld( RollPoint point, float size )
	{
		return RollTile.GetPos(point.x, point.y, size);
	}
	
	/// <summary>
	/// Only HALF shapes get an offset: 0.268 of a tile (35.376 pixels) toward the side their facing
	/// names, so DOWN gives (0, -35.376). Other shapes return zero.
	/// </summary>
	public static Vector3 GetCounterPos( int pathType, int dir )
	{
		RollTile.Path path = (RollTile.Path)(byte)pathType;
		RollDirInt d = (RollDirInt)dir;
		Vector3 localOffset = Vector3.zero;
		if (path == RollTile.Path.HALF)
		{
			if (d == RollDirInt.DOWN)
			{
				localOffset.y = (-0.268f);
			}
			else if (d == RollDirInt.LEFT)
			{
				localOffset.x = (-0.268f);
			}
			else if (d == RollDirInt.RIGHT)
			{
				localOffset.x = (0.268f);
			}
			else
			{
				localOffset.y = (0.268f);
			}
			return localOffset * PixelSizeF;
		}
		return localOffset;
	}
	
	/// <summary>
	/// nType 3 to 6 give diagonal offsets of 0.168 tile (22.176 pixels on each axis), 7 to 10 give
	/// single-axis offsets of 0.126 tile (16.632 pixels), and any other value gives zero.
	/// </summary>
	public static Vector3 GetOverReachPos( int nType )
	{
		Vector3 offset = new Vector3(0f, 0f, 0f);
		if (nType == 3)
		{
			offset.x = (0.168f);
			offset.y = (0.168f);
		}
		else if (nType == 4)
		{
			offset.x = (0.168f);
			offset.y = (-0.168f);
		}
		else if (nType == 5)
		{
			offset.x = (-0.168f);
			offset.y = (-0.168f);
		}
		else if (nType == 6)
		{
			offset.x = (-0.168f);
			offset.y = (0.168f);
		}
		else if (nType == 7)
		{
			offset.y = (0.126f);
		}
		else if (nType == 8)
		{
			offset.x = (0.126f);
		}
		else if (nType == 9)
		{
			offset.y = (-0.126f);
		}
		else if (nType == 10)
		{
			offset.x = (-0.126f);
		}
		return offset * PixelSizeF;
	}

	public Vector2 GetVector2()
	{
		return new Vector2( x, y );
	}

	/// <summary>
	/// On a play board, re-reads this cell's star from RollRoadWay and recentres it; the editor
	/// keeps its own star state.
	/// </summary>
	public void GainIsHaveStar()
	{
		if (!mBoard.editorBoard) {
			this.HaveStar = RollRoadWay.IsHaveStar( this.GetIsIndex );
			if (this.IsHaveStar) {
				this.SuspensionStar();
			}
		}
	}

	/// <summary>
	/// On a play board, re-reads this cell's vehicle number from RollRoadWay; the editor keeps its
	/// own.
	/// </summary>
	public void GainIsHaveVehicle()
	{
		if (!mBoard.editorBoard) {
			this.HaveVehicle = RollRoadWay.GetIsVehicle( this.GetIsIndex );
		}
	}

	/// <summary>
	/// Centres the star sprite. For BEND tiles it also marks the slot for the current facing,
	/// indexing the four-entry array by the facing's integer value.
	/// </summary>
	public void SuspensionStar()
	{
		if (this.mPath == RollTile.Path.BEND)
		{
			this.mHaveStarPos[(int)mDirInt] = true;
			this.mStarTrans.localPosition = Vector3.zero;
		}
		else
		{
			this.mStarTrans.localPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Returns the facing used to bring an entry side into the shape's frame. It equals mDirInt
	/// except in these cases: a valve-gated CROSS maps LEFT to TOP, TOP to RIGHT, RIGHT to DOWN and
	/// DOWN to LEFT. A DUALBEND facing TOP or RIGHT switches to DOWN or LEFT for entries from one
	/// pair of sides. A valve-gated BEND3 steps one back, and a CROSSROAD uses LEFT for horizontal
	/// entries and TOP for vertical ones.
	/// </summary>
	RollDirInt GetReachDirInt( RollDirInt fromDir )
	{
		if (this.mPath == RollTile.Path.CROSS && mIsValveGate)
		{
			if (mDirInt == RollDirInt.LEFT)
			{
				return RollDirInt.TOP;
			}
			else if (mDirInt == RollDirInt.TOP) 
			{
				return RollDirInt.RIGHT;
			}
			else if (mDirInt == RollDirInt.RIGHT)
			{
				return RollDirInt.DOWN;
			}
			else if (mDirInt == RollDirInt.DOWN)
			{
				return RollDirInt.LEFT;
			}
		}
		else if (this.mPath == RollTile.Path.DUALBEND)
		{
			if (mDirInt == RollDirInt.TOP && (fromDir == RollDirInt.RIGHT || fromDir == RollDirInt.DOWN))
			{
				return RollDirInt.DOWN;
			}
			else if (mDirInt == RollDirInt.RIGHT && (fromDir == RollDirInt.LEFT || fromDir == RollDirInt.DOWN))
			{
				return RollDirInt.LEFT;
			}
		}
		else if (this.mPath == RollTile.Path.BEND2 && mIsValveGate)
		{
			return mDirInt;
		}
		else if (this.mPath == RollTile.Path.BEND3 && mIsValveGate)
		{
			return RotateDir(mDirInt, -1);
		}
		else if (this.mPath == RollTile.Path.CROSSROAD)
		{
			if (fromDir == RollDirInt.LEFT || fromDir == RollDirInt.RIGHT)
			{
				return RollDirInt.LEFT;
			}
			else
			{
				return RollDirInt.TOP;
			}
		}
		return mDirInt;
	}
	
	/// <summary>
	/// Turns the entry side into the shape's frame as CanEnter does, maps it to an exit there, then
	/// turns it forward by the same facing. STRAIGHT, CROSSROAD and valve-gated BEND2 and BEND3
	/// turn the entry two quarter steps, and BEND swaps LEFT and DOWN. HALF always gives LEFT
	/// before turning back. CROSS, DUALBEND and plain BEND2 and BEND3 use 3 minus the value, which
	/// swaps 0 with 3 and 1 with 2.
	/// </summary>
	public RollDirInt GetExitDir( RollDirInt fromDir )
	{
		RollDirInt calcDir = this.GetReachDirInt(fromDir);
		RollDirInt calcDir2 = RotateDir(fromDir, -((int)calcDir));
		
		switch (mPath)
		{
		case RollTile.Path.CROSSROAD:
			calcDir2 = RotateDir(calcDir2, 2);
			break;
		case RollTile.Path.STRAIGHT:
			calcDir2 = RotateDir(calcDir2, 2);
			break;
		case RollTile.Path.BEND:
			// In its own frame BEND opens only to LEFT and DOWN; any other entry is logged and
			// returned unchanged apart from the final turn back.
			if (calcDir2 == RollDirInt.LEFT)
			{
				calcDir2 = RollDirInt.DOWN;
			}
			else if (calcDir2 == RollDirInt.DOWN)
			{
				calcDir2 = RollDirInt.LEFT;
			}
			else
			{
				//error;
				FWDebugUtil.LogError( "GetExitDir Fail[" + this.mPath.ToString() + "] from:" + fromDir + " d2:" + calcDir2, new object[0] );
			}
			break;
		case RollTile.Path.HALF:
			calcDir2 = RollDirInt.LEFT;
			break;
		case RollTile.Path.CROSS:
			calcDir2 = (RollDirInt)(0x03 - (int)calcDir2);
			break;
		case RollTile.Path.DUALBEND:
			calcDir2 = (RollDirInt)(0x03 - (int)calcDir2);
			break;
		case RollTile.Path.BEND2:
			if (mIsValveGate)
			{
				calcDir2 = RotateDir(calcDir2, 2);
			}
			else
			{
				calcDir2 = (RollDirInt)(0x03 - (int)calcDir2);
			}
			break;
		case RollTile.Path.BEND3:
			if (mIsValveGate)
			{
				calcDir2 = RotateDir(calcDir2, 2);
			}
			else
			{
				calcDir2 = (RollDirInt)(0x03 - (int)calcDir2);
			}
			break;
		}
		return RotateDir(calcDir2, (int)calcDir);
	}
	
	/// <summary>
	/// Inverse of Init's switch: it turns path and facing into the block code, so HALF facing DOWN
	/// gives 9 and STRAIGHT facing RIGHT gives 2. VACUITY and any path not listed fall through to
	/// 11, the BLANK code.
	/// </summary>
	public int GetOrientation()
	{
		if (mPath == RollTile.Path.NONE)
		{
			return 0;
		}
		if (mPath == RollTile.Path.BLANK)
		{
			return 11;
		}
		if (mPath == RollTile.Path.CROSSROAD)
		{
			return 26;
		}
		if (mPath == RollTile.Path.STRAIGHT)
		{
			if (mDirInt == RollDirInt.LEFT || mDirInt == RollDirInt.RIGHT)
			{
				return 2;
			}
			return 1;
		}
		if (mPath == RollTile.Path.BEND)
		{
			if (mDirInt == RollDirInt.RIGHT)
			{
				return 3;
			}
			if (mDirInt == RollDirInt.DOWN)
			{
				return 4;
			}
			if (mDirInt == RollDirInt.LEFT)
			{
				return 5;
			}
			return 6;
		}
		if (mPath == RollTile.Path.HALF)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				return 7;
			}
			if (mDirInt == RollDirInt.RIGHT)
			{
				return 8;
			}
			if (mDirInt == RollDirInt.DOWN)
			{
				return 9;
			}
			return 10;
		}
		if (mPath == RollTile.Path.DUALBEND)
		{
			if (mDirInt == RollDirInt.LEFT || mDirInt == RollDirInt.RIGHT)
			{
				return 12;
			}
			return 13;
		}
		if (mPath == RollTile.Path.BEND2)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				return 18;
			}
			if (mDirInt == RollDirInt.RIGHT)
			{
				return 19;
			}
			if (mDirInt == RollDirInt.DOWN)
			{
				return 20;
			}
			return 21;
		}
		if (mPath == RollTile.Path.BEND3)
		{
			if (mDirInt == RollDirInt.TOP)
			{
				return 22;
			}
			if (mDirInt == RollDirInt.RIGHT)
			{
				return 23;
			}
			if (mDirInt == RollDirInt.DOWN)
			{
				return 24;
			}
			return 25;
		}
		switch (this.mPath)
		{
		case RollTile.Path.CROSS:
			if (this.mDirInt == RollDirInt.TOP)
			{
				return 14;
			}
			if (this.mDirInt == RollDirInt.RIGHT)
			{
				return 15;
			}
			if (this.mDirInt == RollDirInt.DOWN)
			{
				return 16;
			}
			return 17;
		}
		return 11;
	}
}
