/*
 * Defines the base class for map editor modes, the abstract interface those modes use, and the
 * controller that implements it. Constructing the controller registers it both as its own static
 * instance and as MapEditorInterface.Instance, so both accessors return null until one has been
 * constructed. The controller keeps the entity selection and pushes it to the properties view
 * after each SelectEntity call. It routes deletion and logic class creation through the undo
 * system and owns the active mode, destroying the previous mode whenever a new one is set.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace MapEditing
{
	/// <summary>A mode of the map editor, such as terrain editing. The viewport hands it input and rendering first.</summary>
	public class FunctionalityArea
	{
		protected virtual void OnDestroy() { }
		protected virtual bool OnKeyDown( KeyEvent e ) { return false; }
		protected virtual void OnRender( Camera camera ) { }
		protected virtual bool OnMouseDown( EMouseButtons button ) { return false; }
		protected virtual bool OnMouseUp( EMouseButtons button ) { return false; }
		protected virtual void OnTick( float delta ) { }
		protected virtual void OnRenderUI( GuiRenderer renderer ) { }

		/// <summary>
		/// These internal wrappers let the editor call the protected hooks, while subclasses only
		/// override them.
		/// </summary>
		internal void Destroy() { OnDestroy(); }
		internal bool DoKeyDown( KeyEvent e ) { return OnKeyDown( e ); }
		internal void DoRender( Camera camera ) { OnRender( camera ); }
		internal bool DoMouseDown( EMouseButtons button ) { return OnMouseDown( button ); }
		internal bool DoMouseUp( EMouseButtons button ) { return OnMouseUp( button ); }
		internal void DoTick( float delta ) { OnTick( delta ); }
		internal void DoRenderUI( GuiRenderer renderer ) { OnRenderUI( renderer ); }
	}

	/// <summary>The map editor as its modes see it; MapEditorController stands behind it.</summary>
	abstract class MapEditorInterface
	{
		public static MapEditorInterface Instance { get; protected set; }

		public abstract FunctionalityArea FunctionalityArea { get; set; }

		public abstract void SetMapModified();
	}

	class MapEditorController : MapEditorInterface
	{
		static MapEditorController instance;
		readonly List<Entity> selectedEntities = new List<Entity>();
		FunctionalityArea functionalityArea;

		public MapEditorController()
		{
			instance = this;
			MapEditorInterface.Instance = this;
		}

		/// <summary>
		/// The new modifier hides the inherited static Instance property with a method that returns
		/// the concrete type.
		/// </summary>
		public static new MapEditorController Instance()
		{
			return instance;
		}

		public List<Entity> SelectedEntities()
		{
			// Returns the live list rather than a copy; editing it directly skips the properties
			// view update.
			return selectedEntities;
		}

		/// <summary>Selects or deselects the entity; keepOthers leaves the rest of the selection as it is.</summary>
		public void SelectEntity( Entity entity, bool select, bool keepOthers )
		{
			if( !keepOthers )
				selectedEntities.Clear();
			// Removing before adding keeps an entity from appearing twice when it is selected
			// again.
			selectedEntities.Remove( entity );
			if( select )
				selectedEntities.Add( entity );
			ShowSelectionProperties();
		}

		public void ShowSelectionProperties()
		{
			// The view gets an array snapshot, so later selection changes need another call.
			MainWindowNamespace.EditorHost.Instance().PropertiesView().SelectedObjects = selectedEntities.ToArray();
		}

		public void DeleteSelectedEntities()
		{
			// An empty selection commits no undo step.
			if( selectedEntities.Count == 0 )
				return;
			// Passes a copy of the selection with false, whereas CreateLogicClass passes true for
			// the class it creates.
			UndoSystem.Instance.CommitAction( new EntityUndo.EntityCreateDeleteAction( selectedEntities.ToArray(), false ) );
		}

		/// <summary>Creates a logic class in the map's class manager as Logic > New Class does, undoable.</summary>
		public LogicClass CreateLogicClass( LogicClassType type, string className, Type entityClass )
		{
			LogicClass logicClass = (LogicClass)Entities.Instance.Create( type, LogicSystemManager.Instance.MapClassManager );
			logicClass.ClassName = className;
			// Only entity logic classes read entityClass, so other types never touch it.
			if( logicClass is LogicEntityClass )
				( (LogicEntityClass)logicClass ).EntityClassName = entityClass.Name;
			logicClass.PostCreate();
			MainWindowNamespace.EditorHost.Instance().EntitiesView().AddEntity( logicClass );
			// The undo step is committed only after the class exists and is listed in the entities
			// view.
			UndoSystem.Instance.CommitAction( new EntityUndo.EntityCreateDeleteAction( new Entity[] { logicClass }, true ) );
			SetMapModified();
			return logicClass;
		}

		public void AlignObjectsInRect( Rect rect )
		{
			App.MapDecorating.DecorativePlacement.UpdateItemsPositions( null, rect );
		}

		public override FunctionalityArea FunctionalityArea
		{
			get { return functionalityArea; }
			set
			{
				// The outgoing area is destroyed before it is replaced, even when the same area is
				// assigned again.
				if( functionalityArea != null )
					functionalityArea.Destroy();
				functionalityArea = value;
				MainWindowNamespace.EditorHost.Instance().Viewport.Invalidate();
			}
		}

		public override void SetMapModified()
		{
			// Passes false, while decorative undo swaps pass true.
			MainWindowNamespace.EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( false );
		}
	}
}
