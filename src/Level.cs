/*
 * Holds the level's ground and foreground tile bytes, a coarse bucket grid of hazard rectangles
 * and the enemy list, and answers the player's collision queries. Awake keeps one Level as Ptr and
 * destroys later duplicates. CreateGroundData must run before AddHazard or CheckHazards, because
 * it sizes the hazard grid. Tile reads outside the level return 0, which is treated as empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level : MonoBehaviour, LevelCollisionData
{
	public Player player;

	public int width;
	public int height;
	
	public int levelNumber = 1;
	
	private byte [,]mData;
	private byte [,]mForegroundData;
	
	private List<BaseEnemy> enemies = new List<BaseEnemy>();

	/// <summary>
	/// Bucket size in level units; gridSizeX and gridSizeY count buckets.
	/// </summary>
	private int gridWidth = 10;
	private int gridHeight = 10;
	private int gridSizeX = 0;
	private int gridSizeY = 0;
	
	private List<Rect> [,] hazardGrid;

	// Use this for initialization
	void Start() 
	{
		// Includes inactive child enemies.
		enemies = new List<BaseEnemy>(GetComponentsInChildren<BaseEnemy>(true));
	}
	
	// Update is called once per frame
	void Update() 
	{
	
	}

	void Awake()
	{
		if (Level.Ptr != null && Level.Ptr != this)
		{
			Object.Destroy(gameObject);
			return;
		}
		
		Level.Ptr = this; 
	}

	public static Level Ptr
	{
		get;
		private set;
	}
	
	public void AddHazard(Rect r)
	{
		// A rect is bucketed by its x,y corner only; for example, (25,7) goes to bucket (2,0).
		// Values between -10 and 0 truncate to bucket 0.
		int myX = (int)((r.x) / gridWidth);
		int myY= (int)((r.y) / gridHeight);
		
		// Rects whose corner falls outside the grid are dropped silently.
		if (myX < 0 || myY < 0 || myX >= gridSizeX || myY >= gridSizeY) return;
		
		hazardGrid[myX, myY].Add(r);
	}
	
	public bool CheckHazards(Vector2 position)
	{
		int myX = (int)((position.x) / gridWidth);
		int myY= (int)((position.y) / gridHeight);
		
		// rx and ry are the position's fraction within its bucket; near an edge the neighbouring
		// bucket is searched too, because a rect stored there can reach across.
		float rx = ((position.x) / gridWidth) - myX;
		float ry = ((position.y) / gridHeight) - myY;
		
		int checkFromX = 0;
		int checkToX = 0;
		int checkFromY = 0;
		int checkToY = 0;
		
		// For example, x = 18 gives bucket 1 with rx 0.8, so buckets 1 and 2 are checked; x = 12
		// gives rx 0.2, so buckets 0 and 1 are checked.
		if (rx >= 0.8f)
		{
			checkToX = 1;
		}
		else if (rx <= 0.2f)
		{
			checkFromX = -1;
		}
		
		if (ry >= 0.8f)
		{
			checkToY = 1;
		}
		else if (ry <= 0.2f)
		{
			checkFromY = -1;
		}
		
		// The hit test uses the player's rect, not the point; the point only picks the buckets.
		Rect playerRect = player.GetRect ();
		
		for (int i=(myX + checkFromX);i<=(myX + checkToX);i++)
		{
			for (int j=(myY + checkFromY);j<=(myY + checkToY);j++)
			{
				if (i < 0 || j < 0 || i >= gridSizeX || j >= gridSizeY) continue;
				
				List<Rect> list = hazardGrid[i, j];
				
				for (int k = 0; k < list.Count; ++k)
				{
					Rect r = list[k];
					float z = -1;
					
					if (playerRect.Overlaps (r))
					{
						return true;
					}
					
					// Rects that were checked but not hit are outlined in red in the Scene view.
					Debug.DrawLine (new Vector3 (r.x, r.y, z), new Vector3 (r.xMax, r.y, z), Color.red);
					Debug.DrawLine (new Vector3 (r.x, r.yMax, z), new Vector3 (r.xMax, r.yMax, z), Color.red);
					Debug.DrawLine (new Vector3 (r.x, r.y, z), new Vector3 (r.x, r.yMax, z), Color.red);
					Debug.DrawLine (new Vector3 (r.xMax, r.y, z), new Vector3 (r.xMax, r.yMax, z), Color.red);
				}
			}
		}
			
		return false;
	}
	
	public void CheckEnemies(bool yCheck)
	{
		Rect playerRect = player.GetRect();
		// Iterates backwards so that RemoveAt does not skip the next enemy.
		for (int i=enemies.Count-1; i>=0; i--)
		{
			if (playerRect.Overlaps(enemies[i].GetRect()))
			{
				Debug.Log("hit enemy");
				// A killable enemy met with yCheck true is killed and the player bounces; any
				// other contact kills the player, and the loop still checks the remaining enemies.
				if (yCheck && enemies[i].canKill)
				{
					enemies[i].Kill();
					enemies.RemoveAt(i);
					player.AutoJump();
				}
				else
				{
					player.Die(false);
				}
			}
		}
	}

	
	public void CreateGroundData( int w, int h )
	{
		width = w;
		height = h;
		mData = new byte[w,h];
		mForegroundData = new byte[w,h];
		
		// The cells are already zero, since new byte arrays start cleared.
		for( int x=0;x<width;x++ )
		{
			for( int y=0;y<height;y++ )
			{
				mData[x,y] = 0;
				mForegroundData[x,y] = 0;
			}
		}
		
		InitHazards();
	}

	void InitHazards()
	{
		// Rounds up so the last partial bucket exists; for example, width 25 gives 3 buckets.
		gridSizeX = Mathf.CeilToInt((float)width / gridWidth);
		gridSizeY = Mathf.CeilToInt((float)height / gridHeight);
		
		hazardGrid = new List<Rect>[gridSizeX, gridSizeY];
		
		for (int i=0; i<gridSizeX; i++)
		{
			for (int j=0; j<gridSizeY; j++)
			{
				hazardGrid[i, j] = new List<Rect>();
			}
		}
	}
	
	public Vector3 GetGroundPosition( Vector3 position )
	{
		int x = (int) position.x;
		// Scans downward through five cells starting one above the truncated y and returns the top
		// of the first solid cell. For example, y = 7.4 scans 8 through 4, and a solid cell at 6
		// yields y = 7. The position is returned unchanged if none is found.
		int y = (int) position.y + 1;
		
		for (int i=y; i>y-5; i--)
		{
			if (GetData(x, i) > 0)
			{
				return new Vector3(position.x, i + 1, position.z);
			}
		}
		
		return position;
	}
	
	/// <summary>
	/// GetGroundPosition's scan along direction: from one cell before the position through five cells.
	/// On direction's axis the position moves to the first solid cell's index (its lower or left edge),
	/// inside which a saw then sets itself against the open face.
	/// </summary>
	public Vector3 GetGroundPositionWithDirection( Vector3 position, Vector3 direction )
	{
		int dx = (int) direction.x;
		int dy = (int) direction.y;
		int x = (int) position.x - dx;
		int y = (int) position.y - dy;
		
		for (int i=0; i<5; i++, x+=dx, y+=dy)
		{
			if (GetData(x, y) > 0)
			{
				return new Vector3(dx != 0 ? x : position.x, dy != 0 ? y : position.y, position.z);
			}
		}
		
		return position;
	}
	
	public byte [,]GetGroundData()
	{
		// Returns the array itself, so writes through it change the level's data.
		return mData;
	}
	
	public byte [,]GetForegroundData()
	{
		return mForegroundData;
	}
	
	public byte GetData( int x, int y )
	{
		if( x < 0 || y < 0 || x >= width || y >= height ) 
		{
			// Out-of-range cells read as 0, so scans near the borders need no bounds checks.
			return 0;
		}
		
		return mData[x,y];
	}
	
	public byte GetForegroundData( int x, int y )
	{
		if( x < 0 || y < 0 || x >= width || y >= height ) 
		{
			return 0;
		}
		
		return mForegroundData[x,y];
	}
}
