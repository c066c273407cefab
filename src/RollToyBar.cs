using System;
using UnityEngine;

/// <summary>
/// The bar of spare roads ("toys") under the board: the player drags one onto a free cell.
/// Its toys are RollRoadWay.SOURCES picked by RollRoadWay.mGainRoadSel, one slot each.
/// </summary>
public class RollToyBar : MonoBehaviour
{
	/// <summary>
	/// What the bar was last dealt for.
	/// </summary>
	public class ToyHint
	{
		internal RollBoard mBoard;
	}

	public float space = 140f;
	public float scale = 0.7f;

	internal ToyHint mToyHint = new ToyHint();
	internal RollTile[] mToys = new RollTile[5];

	public static RollToyBar instance
	{
		get;
		private set;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void InitToy(RollBoard board)
	{
		instance = this;
		mToyHint.mBoard = board;
		for (int i = 0; i < mToys.Length; i++)
		{
			if (mToys[i] == null)
			{
				mToys[i] = RollTile.Create(gameObject).X_GetComponent<RollTile>();
				mToys[i].gameObject.SetActive(false);
			}
		}
	}

	// a new batch: the tutorial's roads still to place, else five at random
	public void SetTuto(RollBoard board)
	{
		var sel = RollRoadWay.mGainRoadSel;
		sel.Clear();
		var tuto = RollTutorial.mHistory;
		if (tuto != null)
		{
			for (int i = RollTutorial.mStep; i < tuto.Count && sel.Count < mToys.Length; i++)
			{
				var his = tuto[i];
				if (his.dir == "SHOVE")
				{
					RollRoadWay.AddRoad(his.sx, his.sy == 1);
					sel.Add(RollRoadWay.GetIsIndex(his.sx));
				}
			}
		}
		else
		{
			RollRoadWay.RandomRoadFill();
		}
		Deal(board);
	}

	// the tile dragged (a toy or a board tile) takes the size it has on the board
	public static void DragOut(RollTile tile)
	{
		tile.SwitchSize(Mathf.RoundToInt(RollBoard.TileSizeInt * RollTile.zoom));
	}

	public static RollData.BLOCK GetBLOCK(RollTile tile)
	{
		return RollRoadWay.SOURCES[tile.mToyIndex];
	}

	// a toy back to its slot; a placed one (tutorial) leaves the bar
	public void Retrieval(RollTile tile, bool isCorrect)
	{
		if (isCorrect)
		{
			Take(tile);
		}
		Deal(mToyHint.mBoard);
	}

	// a toy placed: the others move up and a new one comes last
	public void Turn(RollBoard board, RollTile tile)
	{
		Take(tile);
		RollRoadWay.RandomRoadFill();
		Deal(board);
	}

	public static void CoRestart()
	{
		RollRoadWay.mGainRoadSel.Clear();
		if (instance != null)
		{
			instance.Deal(instance.mToyHint.mBoard);
		}
	}

	void Take(RollTile tile)
	{
		var sel = RollRoadWay.mGainRoadSel;
		int slot = Array.IndexOf(mToys, tile);
		var keep = SharedList<int>.GetList();
		for (int i = 0; i < sel.Count; i++)
		{
			if (i != slot)
			{
				keep.Add(sel[i]);
			}
		}
		sel.Clear();
		for (int i = 0; i < keep.Count; i++)
		{
			sel.Add(keep[i]);
		}
		SharedList<int>.PutList(keep);
	}

	void Deal(RollBoard board)
	{
		mToyHint.mBoard = board;
		var sel = RollRoadWay.mGainRoadSel;
		for (int i = 0; i < mToys.Length; i++)
		{
			var toy = mToys[i];
			var trans = toy.transform;
			trans.parent = transform;
			trans.localPosition = new Vector3((i - (mToys.Length - 1) * 0.5f) * space, 0f, 0f);
			trans.localScale = Vector3.one * scale;
			bool show = i < sel.Count;
			toy.gameObject.SetActive(show);
			if (show)
			{
				toy.InitToy(board);
				toy.Init(board, 0, 0, RollRoadWay.SOURCES[sel[i]]);
				toy.mToyIndex = sel[i];
				toy.SwitchSize(RollBoard.TileSizeInt);
			}
		}
	}
}
