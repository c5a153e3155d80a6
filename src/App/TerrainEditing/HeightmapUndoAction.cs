/*
 * Records terrain edits for undo. One action holds heightmap cells and the other holds the mask
 * values of a single paint layer, each keyed by grid index. Callers Add the value a cell had
 * before it was first changed. Undo and redo both run the same swap, which writes the stored
 * values back and keeps the ones it replaced, so the action flips between the two states on every
 * call. After a swap only the bounding rectangle of the touched cells is refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;

namespace App.TerrainEditing
{
	public class HeightmapUndoAction : UndoSystem.Action
	{
		readonly HeightmapTerrain terrain;
		//old heights until undone, then the new ones
		readonly Dictionary<Vec2i, float> values = new Dictionary<Vec2i, float>();
		Recti rectangle = Recti.Cleared;

		public HeightmapUndoAction( HeightmapTerrain terrain )
		{
			this.terrain = terrain;
		}

		public void Add( Vec2i cell, float oldHeight )
		{
			// Only the first old height of a cell is kept, so a stroke that passes over a cell
			// several times still restores the value from before the stroke.
			if( values.ContainsKey( cell ) )
				return;
			values[ cell ] = oldHeight;
			// Grows the bounding box from Cleared. For example, cells (2,3) and (5,1) give the
			// rectangle (2,1)-(5,3).
			rectangle.Add( new Recti( cell, cell ) );
		}

		void Swap()
		{
			// The keys are copied first because the loop writes into the same dictionary it would
			// otherwise be enumerating.
			foreach( Vec2i cell in values.Keys.ToArray() )
			{
				float current = terrain.GetHeightCoefficient( cell );
				terrain.SetHeightCoefficient( cell, values[ cell ] );
				values[ cell ] = current;
			}
			// Geometry and collision are rebuilt over the whole bounding rectangle, which can
			// include untouched cells lying between edited ones.
			terrain.UpdateVerticesGeometryBuffers( rectangle, true, true );
			terrain.UpdateCollision( rectangle );
		}

		protected override void DoUndo()
		{
			Swap();
		}

		protected override void DoRedo()
		{
			Swap();
		}

		protected override void Destroy()
		{
		}
	}

	public class PaintEdit : UndoSystem.Action
	{
		readonly HeightmapTerrain terrain;
		readonly HeightmapTerrain.Layer layer;
		//old mask values until undone, then the new ones
		readonly Dictionary<Vec2i, float> values = new Dictionary<Vec2i, float>();
		Recti rectangle = Recti.Cleared;

		public PaintEdit( HeightmapTerrain terrain, HeightmapTerrain.Layer layer )
		{
			this.terrain = terrain;
			this.layer = layer;
		}

		public HeightmapTerrain.Layer GetLayer()
		{
			return layer;
		}

		public void Add( Vec2i maskIndex, float oldValue )
		{
			// Same first-value-wins rule as for heights: a repeated index keeps the value from
			// before the stroke.
			if( values.ContainsKey( maskIndex ) )
				return;
			values[ maskIndex ] = oldValue;
			rectangle.Add( new Recti( maskIndex, maskIndex ) );
		}

		void Swap()
		{
			foreach( Vec2i index in values.Keys.ToArray() )
			{
				float current = layer.GetMaskValue( index );
				layer.SetMaskValue( index, values[ index ] );
				values[ index ] = current;
			}
			// Only the paint layers under the touched rectangle are refreshed.
			terrain.UpdatePaintLayers( rectangle );
		}

		protected override void DoUndo()
		{
			Swap();
		}

		protected override void DoRedo()
		{
			Swap();
		}

		protected override void Destroy()
		{
		}
	}
}
