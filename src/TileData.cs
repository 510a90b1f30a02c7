/*
 * Stores a 3D grid in one flat array, ordered by y level, then z row, then x.
 */
using System;

using UnityEngine;
[Serializable]
public class TileData<T>
{
	public T[] data;
	public int xSize, ySize, zSize;

	public int xzSize => xSize * zSize;

	public TileData(int xSize, int ySize, int zSize)
	{
		this.xSize = xSize;
		this.ySize = ySize;
		this.zSize = zSize;

		data = new T[xSize * ySize * zSize];
	}

	/// <summary>
	/// Example: xSize 20 and zSize 20 put cell (3,1,2) at 400 + 40 + 3 = 443; an out-of-range
	/// coordinate can land in another cell instead of throwing.
	/// </summary>
	public T this[int x, int y, int z]
	{
		get
		{
			return data[xSize * zSize * y + xSize * z + x];
		}
		set
		{
			data[xSize * zSize * y + xSize * z + x] = value;
		}
	}
}
