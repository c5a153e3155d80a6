// Engine stand-in: not the game engine. Undo history and small utilities the editor calls.
using System;
using System.Collections.Generic;

namespace Engine.Utils
{
	public class UndoSystem
	{
		public abstract class Action
		{
			protected internal abstract void DoUndo();
			protected internal abstract void DoRedo();
			protected internal abstract void Destroy();
		}

		static readonly UndoSystem instance = new UndoSystem();
		readonly List<Action> undoList = new List<Action>();
		readonly List<Action> redoList = new List<Action>();

		public static UndoSystem Instance { get { return instance; } }

		public event EventHandler ListModified;

		public bool CanUndo { get { return undoList.Count != 0; } }
		public bool CanRedo { get { return redoList.Count != 0; } }

		/// <summary>Adds an action that is already done; the actions that could be redone are dropped.</summary>
		public void CommitAction( Action action )
		{
			foreach( Action dropped in redoList )
				dropped.Destroy();
			redoList.Clear();
			undoList.Add( action );
			OnListModified();
		}

		public void Undo()
		{
			if( !CanUndo )
				return;
			Action action = undoList[ undoList.Count - 1 ];
			undoList.RemoveAt( undoList.Count - 1 );
			action.DoUndo();
			redoList.Add( action );
			OnListModified();
		}

		public void Redo()
		{
			if( !CanRedo )
				return;
			Action action = redoList[ redoList.Count - 1 ];
			redoList.RemoveAt( redoList.Count - 1 );
			action.DoRedo();
			undoList.Add( action );
			OnListModified();
		}

		/// <summary>Drops the whole history, destroying every action.</summary>
		public void Clear()
		{
			foreach( Action action in undoList )
				action.Destroy();
			foreach( Action action in redoList )
				action.Destroy();
			undoList.Clear();
			redoList.Clear();
			OnListModified();
		}

		void OnListModified()
		{
			if( ListModified != null )
				ListModified( this, EventArgs.Empty );
		}
	}

	public static class ListUtils
	{
		public static void SelectionSort<T>( IList<T> list, Comparison<T> comparison )
		{
			for( int i = 0; i < list.Count - 1; i++ )
			{
				int min = i;
				for( int j = i + 1; j < list.Count; j++ )
					if( comparison( list[ j ], list[ min ] ) < 0 )
						min = j;
				if( min != i )
				{
					T t = list[ i ];
					list[ i ] = list[ min ];
					list[ min ] = t;
				}
			}
		}
	}

	public static class StringUtils
	{
		public static bool IsCorrectIdentifierName( string name )
		{
			if( string.IsNullOrEmpty( name ) || char.IsDigit( name[ 0 ] ) )
				return false;
			foreach( char c in name )
				if( !char.IsLetterOrDigit( c ) && c != '_' )
					return false;
			return true;
		}
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class ConfigAttribute : Attribute
	{
		public ConfigAttribute( string section, string name )
		{
			Section = section;
			Name = name;
		}

		public string Section { get; private set; }
		public string Name { get; private set; }
	}

	/// <summary>Hands out empty lists and takes them back for reuse.</summary>
	public class ListAllocator<T>
	{
		readonly Stack<List<T>> free = new Stack<List<T>>();

		public List<T> Alloc()
		{
			return free.Count != 0 ? free.Pop() : new List<T>();
		}

		public void Free( List<T> list )
		{
			list.Clear();
			free.Push( list );
		}
	}
}
