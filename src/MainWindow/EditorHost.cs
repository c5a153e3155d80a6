/*
 * Main editor window and its helpers. EditorHost builds the menus, gizmo tool strip, entity tree,
 * property grid and map viewport, and keeps a static reference to itself for other editor code. It
 * mirrors the undo system and gizmo mode in its menu items and buttons through events it unhooks
 * on dispose. Menu commands act on the single selected entity or open dialogs, then mark the map
 * modified, which adds the marker to the title and repaints the viewport. EntitiesTreeView keeps a
 * node per entity by parent, and EntityReferenceEditor is registered for every entity class so the
 * property grid picks entities through a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Engine.EntitySystem;
using Engine.EntitySystem.LogicSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;
using EditorBase;
using MapEditing;

namespace MainWindowNamespace
{
	/// <summary>The main window: entities view, properties view, viewport, menus and toolbar.</summary>
	class EditorHost : Form
	{
		/// <summary>
		/// Set in the constructor, so the most recently constructed window is the one returned.
		/// </summary>
		static EditorHost instance;
		readonly Stack<Form> navigationStack = new Stack<Form>();
		readonly EntitiesTreeView entitiesView = new EntitiesTreeView();
		readonly EntityPropertyGrid propertiesView = new EntityPropertyGrid();
		readonly MapViewportControl viewport = new MapViewportControl();
		ToolStripMenuItem undoItem, redoItem;
		ToolStripButton moveButton, rotateButton, scaleButton;
		/// <summary>
		/// Set by every change notification and shown as a suffix on the title.
		/// </summary>
		bool mapModified;

		public EditorHost()
		{
			instance = this;
			// Attaches the entity reference editor to every registered entity class, so any
			// property typed as one of them gets the picker button in the property grid.
			foreach( EntityTypes.ClassInfo info in EntityTypes.Instance.Classes )
				TypeDescriptor.AddAttributes( info.EntityClassType, new EditorAttribute( typeof( EntityReferenceEditor ), typeof( UITypeEditor ) ) );
			InitializeComponent();
			// Only root entities are added here, because AddEntity walks their children itself.
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
				if( entity.Parent == null )
					entitiesView.AddEntity( entity );
			entitiesView.ExpandAll();
			UpdateTitle();
			// Both are called once by hand so the items and buttons start in the right state
			// before any event fires.
			UpdateUndoItems( null, EventArgs.Empty );
			UpdateGizmoButtons( null, EventArgs.Empty );
			UndoSystem.Instance.ListModified += UpdateUndoItems;
			Gizmo.Instance.ModeChanged += UpdateGizmoButtons;
			// The undo system and gizmo are shared singletons. Without unhooking, they would keep
			// calling into a disposed window.
			Disposed += delegate
			{
				UndoSystem.Instance.ListModified -= UpdateUndoItems;
				Gizmo.Instance.ModeChanged -= UpdateGizmoButtons;
			};
		}

		public static EditorHost Instance()
		{
			return instance;
		}

		public EntitiesTreeView EntitiesView()
		{
			return entitiesView;
		}

		public EntityPropertyGrid PropertiesView()
		{
			return propertiesView;
		}

		public MapViewportControl Viewport
		{
			get { return viewport; }
		}

		public Stack<Form> GetNavigationStack()
		{
			return navigationStack;
		}

		public static bool IsEntityReferenceProperty( PropertyInfo property )
		{
			BrowsableAttribute[] attributes = (BrowsableAttribute[])property.GetCustomAttributes( typeof( BrowsableAttribute ), true );
			// A property with no Browsable attribute counts as browsable. Otherwise the first
			// attribute's flag decides.
			return attributes.Length == 0 || attributes[ 0 ].Browsable;
		}

		public void OnEntityIncluded( Entity entity )
		{
			InvalidateMapModifiedLightingUndoneIgnored( false );
		}

		public void OnEntityExcluded( Entity entity )
		{
			InvalidateMapModifiedLightingUndoneIgnored( false );
		}

		/// <summary>Marks the map modified and redraws the viewport.</summary>
		public void InvalidateMapModifiedLightingUndoneIgnored( bool lightingUndoneIgnored )
		{
			mapModified = true;
			UpdateTitle();
			viewport.Invalidate();
		}

		void UpdateTitle()
		{
			// The title is a fixed prefix and the map's file name, followed by a marker only while
			// the map is modified.
			Text = TextCodec.DecodeBase64Unicode("TQBhAHAAIABFAGQAaQB0AG8AcgAgAC0AIAA=") + System.IO.Path.GetFileName( Map.Instance.FilePath ) + ( mapModified ? TextCodec.DecodeBase64Unicode("KgA=") : "" );//"Map Editor - "//"*"
		}

		void UpdateUndoItems( object sender, EventArgs e )
		{
			undoItem.Enabled = UndoSystem.Instance.CanUndo;
			redoItem.Enabled = UndoSystem.Instance.CanRedo;
		}

		void UpdateGizmoButtons( object sender, EventArgs e )
		{
			moveButton.Checked = Gizmo.Instance.Mode == Gizmo.Modes.Translate;
			rotateButton.Checked = Gizmo.Instance.Mode == Gizmo.Modes.Rotate;
			scaleButton.Checked = Gizmo.Instance.Mode == Gizmo.Modes.Scale;
		}

		Entity GetSelected()
		{
			List<Entity> selected = MapEditorController.Instance().SelectedEntities();
			// Null when none or several entities are selected, so the class and action commands do
			// nothing then.
			return selected.Count == 1 ? selected[ 0 ] : null;
		}

		void Undo()
		{
			UndoSystem.Instance.Undo();
			InvalidateMapModifiedLightingUndoneIgnored( false );
		}

		void Redo()
		{
			UndoSystem.Instance.Redo();
			InvalidateMapModifiedLightingUndoneIgnored( false );
		}

		void NewLogicClass()
		{
			using( LogicClassDialogs.LogicClassDialog dialog = new LogicClassDialogs.LogicClassDialog( LogicSystemManager.Instance.MapClassManager ) )
			{
				if( dialog.ShowDialog( this ) == DialogResult.OK )
					MapEditorController.Instance().CreateLogicClass( dialog.GetSelectedClassType(), dialog.GetClassName(), dialog.GetSelectedEntityType() );
			}
		}

		void EditLogicClass()
		{
			LogicClass logicClass = GetSelected() as LogicClass;
			if( logicClass == null )
				return;
			using( LogicClassDialogs.LogicClassDialog dialog = new LogicClassDialogs.LogicClassDialog( logicClass ) )
			{
				if( dialog.ShowDialog( this ) != DialogResult.OK )
					return;
				logicClass.ClassName = dialog.GetClassName();
				// The node's text is refreshed by hand so the tree shows the new class name.
				entitiesView.GetNode( logicClass ).Text = logicClass.ToString();
				propertiesView.RefreshProperties();
				InvalidateMapModifiedLightingUndoneIgnored( false );
			}
		}

		void AddAction()
		{
			LogicDesignerMethod method = GetSelected() as LogicDesignerMethod;
			if( method == null )
				return;
			using( LogicActionEditor.ActionEditorForm form = new LogicActionEditor.ActionEditorForm( method, null, null ) )
			{
				// Cancel and a confirmed dialog that produced no action are both ignored.
				if( form.ShowDialog( this ) != DialogResult.OK || form.GetActionInstance() == null )
					return;
				entitiesView.AddEntity( form.GetActionInstance() );
				// The new action is shown in the tree first, then committed as one undo step.
				UndoSystem.Instance.CommitAction( new EntityUndo.EntityCreateDeleteAction( new Entity[] { form.GetActionInstance() }, true ) );
				InvalidateMapModifiedLightingUndoneIgnored( false );
			}
		}

		void EditTerrain()
		{
			// The selected terrain wins. Otherwise the first terrain still in the world is edited,
			// and with none the command does nothing.
			HeightmapTerrain terrain = GetSelected() as HeightmapTerrain ?? Entities.Instance.EntitiesCollection.OfType<HeightmapTerrain>().FirstOrDefault( t => !t.IsEditorExcludedFromWorld() );
			if( terrain != null )
				MapEditorInterface.Instance.FunctionalityArea = new MapEditor.HeightmapTerrainArea( terrain );
		}

		DecorativeObjectType ChooseDecorativeType( string caption )
		{
			object value = null;
			List<object> values = DecorativeObjectManager.Instance._GetUsingTypes().Cast<object>().ToList();
			// No types in use or a cancelled chooser both give null, and the callers then skip
			// their work.
			if( values.Count == 0 || !EditorControls.ValueSelectorDialog.Show( caption, values, ref value ) )
				return null;
			return (DecorativeObjectType)value;
		}

		void RandomizeMeshes()
		{
			DecorativeObjectType type = ChooseDecorativeType( TextCodec.DecodeBase64Unicode("UgBhAG4AZABvAG0AaQB6AGUAIABNAGUAcwBoAGUAcwA=") );//"Randomize Meshes"
			if( type != null )
				App.MapDecorating.DecorativePlacement.RandomizeTypeMeshes( type );
		}

		void RemoveItemsOfType()
		{
			DecorativeObjectType type = ChooseDecorativeType( TextCodec.DecodeBase64Unicode("UgBlAG0AbwB2AGUAIABJAHQAZQBtAHMAIABvAGYAIABUAHkAcABlAA==") );//"Remove Items of Type"
			if( type != null )
				App.MapDecorating.DecorativePlacement.RemoveItemsOfType( type );
		}

		void UpdateItemsPositions()
		{
			App.MapDecorating.DecorativePlacement.UpdateItemsPositions( null, Rect.Cleared );
		}

		static ToolStripMenuItem Item( string text, Action action, Keys keys = Keys.None )
		{
			// The menu item's click handler just invokes the given action.
			ToolStripMenuItem item = new ToolStripMenuItem( text, null, delegate { action(); } );
			item.ShortcutKeys = keys;
			return item;
		}

		ToolStripButton GizmoButton( string text, Gizmo.Modes mode )
		{
			// Clicks only set the mode. The buttons' checked state comes back through ModeChanged
			// and UpdateGizmoButtons.
			return new ToolStripButton( text, null, delegate { Gizmo.Instance.Mode = mode; } );
		}

		/// <summary>
		/// Undo and Redo get Ctrl+Z and Ctrl+Y. Controls are docked in reverse order of adding: the
		/// menu, added last, takes the top edge, the tool strip sits under it, and the split
		/// container fills the rest. Splitter distances are set on Load, once the form has its
		/// size.
		/// </summary>
		void InitializeComponent()
		{
			undoItem = Item( TextCodec.DecodeBase64Unicode("VQBuAGQAbwA="), Undo, Keys.Control | Keys.Z );//"Undo"
			redoItem = Item( TextCodec.DecodeBase64Unicode("UgBlAGQAbwA="), Redo, Keys.Control | Keys.Y );//"Redo"

			MenuStrip menu = new MenuStrip();
			menu.Items.Add( new ToolStripMenuItem( TextCodec.DecodeBase64Unicode("RQBkAGkAdAA="), null, undoItem, redoItem, new ToolStripSeparator(),//"Edit"
				Item( TextCodec.DecodeBase64Unicode("RABlAGwAZQB0AGUA"), MapEditorController.Instance().DeleteSelectedEntities ) ) );//"Delete"
			menu.Items.Add( new ToolStripMenuItem( TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAA=="), null, Item( TextCodec.DecodeBase64Unicode("TgBlAHcAIABDAGwAYQBzAHMA"), NewLogicClass ),//"Logic"//"New Class"
				Item( TextCodec.DecodeBase64Unicode("RQBkAGkAdAAgAEMAbABhAHMAcwA="), EditLogicClass ), Item( TextCodec.DecodeBase64Unicode("QQBkAGQAIABBAGMAdABpAG8AbgA="), AddAction ) ) );//"Edit Class"//"Add Action"
			menu.Items.Add( new ToolStripMenuItem( TextCodec.DecodeBase64Unicode("VABlAHIAcgBhAGkAbgA="), null, Item( TextCodec.DecodeBase64Unicode("RQBkAGkAdAAgAFQAZQByAHIAYQBpAG4A"), EditTerrain ) ) );//"Terrain"//"Edit Terrain"
			menu.Items.Add( new ToolStripMenuItem( TextCodec.DecodeBase64Unicode("RABlAGMAbwByAGEAdABpAHYAZQA="), null, Item( TextCodec.DecodeBase64Unicode("VQBwAGQAYQB0AGUAIABJAHQAZQBtAHMAIABQAG8AcwBpAHQAaQBvAG4AcwA="), UpdateItemsPositions ),//"Decorative"//"Update Items Positions"
				Item( TextCodec.DecodeBase64Unicode("UgBhAG4AZABvAG0AaQB6AGUAIABNAGUAcwBoAGUAcwA="), RandomizeMeshes ), Item( TextCodec.DecodeBase64Unicode("UgBlAG0AbwB2AGUAIABJAHQAZQBtAHMAIABvAGYAIABUAHkAcABlAA=="), RemoveItemsOfType ) ) );//"Randomize Meshes"//"Remove Items of Type"

			ToolStrip toolStrip = new ToolStrip();
			moveButton = GizmoButton( TextCodec.DecodeBase64Unicode("TQBvAHYAZQA="), Gizmo.Modes.Translate );
			rotateButton = GizmoButton( TextCodec.DecodeBase64Unicode("UgBvAHQAYQB0AGUA"), Gizmo.Modes.Rotate );
			scaleButton = GizmoButton( TextCodec.DecodeBase64Unicode("UwBjAGEAbABlAA=="), Gizmo.Modes.Scale );//"Scale"
			toolStrip.Items.AddRange( new ToolStripItem[] { moveButton, rotateButton, scaleButton } );

			entitiesView.Dock = DockStyle.Fill;
			entitiesView.HideSelection = false;
			entitiesView.AfterSelect += delegate( object sender, TreeViewEventArgs e )
			{
				MapEditorController.Instance().SelectEntity( (Entity)e.Node.Tag, true, false );
			};
			entitiesView.KeyDown += delegate( object sender, KeyEventArgs e )
			{
				if( e.KeyCode == Keys.Delete )
					MapEditorController.Instance().DeleteSelectedEntities();
			};
			propertiesView.Dock = DockStyle.Fill;
			propertiesView.PropertyValueChanged += delegate { InvalidateMapModifiedLightingUndoneIgnored( false ); };
			viewport.Dock = DockStyle.Fill;

			SplitContainer left = new SplitContainer();
			left.Orientation = Orientation.Horizontal;
			left.Dock = DockStyle.Fill;
			left.Panel1.Controls.Add( entitiesView );
			left.Panel2.Controls.Add( propertiesView );
			SplitContainer main = new SplitContainer();
			main.Dock = DockStyle.Fill;
			main.Panel1.Controls.Add( left );
			main.Panel2.Controls.Add( viewport );

			ClientSize = new Size( 1200, 800 );
			Load += delegate
			{
				main.SplitterDistance = 320;
				left.SplitterDistance = 380;
			};
			Controls.Add( main );
			Controls.Add( toolStrip );
			Controls.Add( menu );
			MainMenuStrip = menu;
			StartPosition = FormStartPosition.CenterScreen;
		}
	}

	/// <summary>The tree of every entity in the world, by parent.</summary>
	class EntitiesTreeView : TreeView
	{
		/// <summary>
		/// Holds one node per entity added so far. Children use it to find their parent's node, and
		/// RemoveEntity uses it to find the node to drop.
		/// </summary>
		readonly Dictionary<Entity, TreeNode> nodes = new Dictionary<Entity, TreeNode>();

		public void AddEntity( Entity entity )
		{
			TreeNode parentNode;
			// For a root entity this looks up the entity itself; a miss puts the node at the
			// tree's top level.
			nodes.TryGetValue( entity.Parent ?? entity, out parentNode );
			TreeNodeCollection collection = parentNode != null ? parentNode.Nodes : Nodes;
			// The position is the count of earlier siblings already in the tree, so order follows
			// the parent's children even when some are left out. With children A, B, C and only A
			// shown, C goes to index 1. Math.Min keeps the index inside the collection.
			int index = 0;
			if( entity.Parent != null )
				foreach( Entity sibling in entity.Parent.Children.TakeWhile( e => e != entity ) )
					if( nodes.ContainsKey( sibling ) )
						index++;
			TreeNode node = new TreeNode( entity.ToString() );
			node.Tag = entity;
			nodes[ entity ] = node;
			collection.Insert( Math.Min( index, collection.Count ), node );
			// Children excluded from the world get no nodes.
			foreach( Entity child in entity.Children )
				if( !child.IsEditorExcludedFromWorld() )
					AddEntity( child );
		}

		public void RemoveEntity( Entity entity )
		{
			TreeNode node;
			if( !nodes.TryGetValue( entity, out node ) )
				return;
			// Children go first so their dictionary entries are dropped too; removing only this
			// node would leave them mapped.
			foreach( Entity child in entity.Children )
				RemoveEntity( child );
			nodes.Remove( entity );
			node.Remove();
		}

		public TreeNode GetNode( Entity entity )
		{
			TreeNode node;
			nodes.TryGetValue( entity, out node );
			// Null when the entity has no node.
			return node;
		}
	}

	class EntityPropertyGrid : PropertyGrid
	{
		public void RefreshProperties()
		{
			Refresh();
		}
	}

	/// <summary>The "..." of an entity-typed property: chooses the entity with EntityPickerForm.</summary>
	class EntityReferenceEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			using( EntityPicker.EntityPickerForm form = new EntityPicker.EntityPickerForm( context.Instance as Entity, context.PropertyDescriptor.PropertyType, true, value as Entity ) )
			{
				Entity chosen = null;
				// The selection is read while the form closes, before it is disposed.
				form.FormClosing += delegate { chosen = form.GetSelectedEntity(); };
				if( form.ShowDialog() == DialogResult.OK )
					return chosen;
			}
			// On cancel the property keeps its previous value.
			return value;
		}
	}
}
